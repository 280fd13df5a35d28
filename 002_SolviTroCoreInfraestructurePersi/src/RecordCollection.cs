/*
 * Stores objects of type T as JSON records on top of RawRecordCollection. It serializes with
 * Newtonsoft.Json to UTF-8 bytes on write and turns them back into objects on read. Count,
 * DataLength, Flush, Delete and the read-only behaviour all come from the raw collection.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading;

namespace SolviTro.Core.Infraestructure.Persistance
{
    public class RecordCollection<T> : IDisposable
    {
        private readonly RawRecordCollection baseCollection;
        private int disposedValue;

        public RecordCollection(string fileNamePrefix, bool readOnly)
        {
            this.baseCollection = new RawRecordCollection(fileNamePrefix, readOnly);
        }

        public int Count => this.baseCollection.Count;

        public int DataLength => this.baseCollection.DataLength;

        public T this[int index]
        {
            // Each get deserializes a fresh T, so changes to the returned object are not stored
            // until it is assigned back through the setter.
            get => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(this.baseCollection[index]));
            // The UTF-8 JSON must fit in 65535 bytes or the writer throws. The raw setter flushes
            // after writing.
            set => this.baseCollection[index] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        public static void Delete(string fileName) => RawRecordCollection.Delete(fileName);

        /// <summary>
        /// Appends one record at the end of the collection.
        /// </summary>
        /// <returns>Index of the added record.</returns>
        public int Append(T data) => this.baseCollection.Append(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));

        /// <summary>
        /// Flushes all data written to disk.
        /// </summary>
        public void Flush() => this.baseCollection.Flush();

        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref this.disposedValue, 1) == 0)
            {
                if (disposing)
                {
                    this.baseCollection?.Dispose();
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
