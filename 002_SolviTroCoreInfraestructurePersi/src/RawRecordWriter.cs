/*
 * Writes length-prefixed records to the data file and their start offsets to the index file, in
 * the layout RawRecordReader reads. Append adds both at the ends. Set adds the new bytes at the
 * end of the data file and repoints one index slot, leaving the old bytes in the file with nothing
 * pointing to them. Writes wait in the writers' buffers until Flush or Dispose.
 */
using System;
using System.IO;
using System.Threading;

namespace SolviTro.Core.Infraestructure.Persistance
{
    internal class RawRecordWriter : IDisposable
    {
        private readonly BinaryWriter dataWriter;
        private readonly BinaryWriter indexWriter;
        private int disposedValue;

        internal RawRecordWriter(FileNames fileNames)
        {
            this.dataWriter = new BinaryWriter(new FileStream(fileNames.dataFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read));
            this.indexWriter = new BinaryWriter(new FileStream(fileNames.indexFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read));
        }

        /// <summary>
        /// Appends one record at the end of the collection.
        /// </summary>
        /// <returns>Index of the added record.</returns>        
        public Int32 Append(Byte[] data)
        {
            // The length prefix is a UInt16, so 65535 bytes is the largest record.
            if (data.Length > UInt16.MaxValue)
            {
                throw new InvalidOperationException("Record too big.");
            }

            this.indexWriter.Seek(0, SeekOrigin.End);
            this.dataWriter.Seek(0, SeekOrigin.End);

            var dataPosition = (int)this.dataWriter.BaseStream.Position;
            // When the int sum wraps past Int32.MaxValue, as 2147483000 + 1000 does, it falls
            // below dataPosition and the append is refused.
            if (dataPosition + data.Length < dataPosition)
            {
                throw new InvalidOperationException("File too big.");
            }

            // The new index is the number of slots before this write. On empty files r is 0 and
            // the offset is 0. After a 3-byte record, the next Append gets r 1 and offset 5, which
            // is the 2-byte prefix plus 3 bytes.
            var r = (int)(this.indexWriter.BaseStream.Position / 4);
            this.indexWriter.Write(dataPosition);

            this.dataWriter.Write((UInt16)data.Length);
            this.dataWriter.Write(data);
            return r;

        }

        public void Set(Int32 index, Byte[] data)
        {
            if (data.Length > UInt16.MaxValue)
            {
                throw new InvalidOperationException("Record too big.");
            }

            this.dataWriter.Seek(0, SeekOrigin.End);

            var dataPosition = (int)this.dataWriter.BaseStream.Position;
            if (dataPosition + data.Length < dataPosition)
            {
                throw new InvalidOperationException("File too big.");
            }


            // Each index slot is 4 bytes, so record index's offset sits at index * 4 and is
            // overwritten in place.
            this.indexWriter.Seek(index * 4, SeekOrigin.Begin);
            this.indexWriter.Write(dataPosition);

            this.dataWriter.Write((UInt16)data.Length);
            this.dataWriter.Write(data);


        }

        /// <summary>
        /// Flushes all data written to disk.
        /// </summary>
        public void Flush()
        {
            this.dataWriter?.Flush();
            this.indexWriter?.Flush();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref this.disposedValue, 1) == 0)
            {
                if (disposing)
                {
                    // Pending bytes are flushed before the streams close, so disposing does not
                    // lose buffered records.
                    this.Flush();
                    this.dataWriter?.Dispose();
                    this.indexWriter?.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes the object, flushing all writes to disk.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
