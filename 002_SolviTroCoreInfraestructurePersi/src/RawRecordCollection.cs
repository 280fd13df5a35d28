using SolviTro.Core.Infraestructure.Persistance;
using System;
using System.Threading;

namespace SolviTro.Core.Infraestructure.Persistance
{
    /// <summary>
    /// Pairs one reader with an optional writer over the same files. A read-only collection has no
    /// writer, so Append, Flush and setting a record throw InvalidOperationException.
    /// </summary>
    public class RawRecordCollection : IDisposable
    {
        private readonly FileNames fileNames;
        private readonly RawRecordReader reader;
        private readonly RawRecordWriter writer;
        private int disposedValue;

        public RawRecordCollection(string fileNamePrefix, bool readOnly)
        {
            this.fileNames = new FileNames(fileNamePrefix);
            // The reader is opened first and shares write access, which lets the writer below open
            // the same files.
            this.reader = new RawRecordReader(fileNames);
            if (!readOnly)
            {
                try
                {
                    this.writer = new RawRecordWriter(fileNames);
                }
                catch
                {
                    this.reader.Dispose();
                    throw;
                }
            }
        }

        public int Count => this.reader.Count;

        public int DataLength => this.reader.DataLength;

        public byte[] this[int index]
        {
            get => this.reader[index];
            set
            {
                (this.writer ?? throw new InvalidOperationException("Collection is read only.")).Set(index, value);
                this.Flush();
            }
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        public static void Delete(string fileName)
        {
            // Takes the same prefix the constructor takes.
            new FileNames(fileName).Delete();
        }

        /// <summary>
        /// Appends one record at the end of the collection.
        /// </summary>
        /// <returns>Index of the added record.</returns>
        public int Append(byte[] data)
        {
            var r = (this.writer ?? throw new InvalidOperationException("Collection is read only.")).Append(data);
            // The written bytes reach the files, and the reader's cached Count and DataLength are
            // dropped, after every append, so the new record is counted and readable at once.
            this.Flush();

            return r;
        }

        /// <summary>
        /// Flushes all data written to disk.
        /// </summary>
        public void Flush()
        {
            (this.writer ?? throw new InvalidOperationException("Collection is read only.")).Flush();
            this.reader.Invalidate();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref this.disposedValue, 1) == 0)            
            {
                if (disposing)
                {
                    this.reader?.Dispose();
                    this.writer?.Dispose();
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
