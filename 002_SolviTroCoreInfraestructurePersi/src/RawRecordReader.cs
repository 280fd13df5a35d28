/*
 * Reads length-prefixed records from a data file, using an index file of 4-byte offsets with one
 * offset per record. GetRecord calls Seek to find the record's offset in the index and move the
 * data stream there, then reads a UInt16 length and that many bytes. Count and DataLength are
 * cached from the file lengths until Invalidate clears them, so Invalidate must run after a writer
 * extends the same files before the new records show.
 */
using System;
using System.IO;
using System.Threading;

namespace SolviTro.Core.Infraestructure.Persistance
{
    internal class RawRecordReader : IDisposable
    {
        private readonly BinaryReader dataReader;
        private readonly BinaryReader indexReader;
        private int? _recordCount;
        private int? _dataLength;
        private int currentRecord;
        private int disposedValue;

        internal RawRecordReader(FileNames fileNames)
        {
            // Both files are opened read-only but shared for read and write, so a writer can hold
            // them open alongside this reader. OpenOrCreate makes a missing file an empty one.
            this.dataReader = new BinaryReader(new FileStream(fileNames.dataFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite));
            this.indexReader = new BinaryReader(new FileStream(fileNames.indexFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite));
        }

        /// <summary>
        /// Number of records.
        /// </summary>
        public int Count => this._recordCount ??= (int)(this.indexReader.BaseStream.Length / 4);

        public int DataLength => this._dataLength ??= (int)this.dataReader.BaseStream.Length;

        public byte[] this[int index] => this.GetRecord(index);

        /// <summary>
        /// Call after the files grow or change. Count is the index length / 4 (a 10-byte index
        /// gives 2), and it, DataLength and the bytes the streams buffered stay until this runs.
        /// </summary>
        internal void Invalidate()
        {
            this._recordCount = null;
            this._dataLength = null;
            this.dataReader.BaseStream.Flush();
            this.indexReader.BaseStream.Flush();
        }

        private byte[] GetRecord(int index)
        {
            // Seek and the two reads must act as one step because they move shared stream
            // positions. Monitor locks are reentrant, so the nested lock in Seek does not block.
            lock (this.indexReader)
            {
                this.Seek(index);
                var l = this.dataReader.ReadUInt16();
                var r = this.dataReader.ReadBytes(l);
                this.currentRecord++;

                return r;
            }
        }

        private void Seek(int index)
        {
            // Indexes at or past the cached Count are rejected before the index stream is read.
            if (index >= this.Count)
            {
                throw new IndexOutOfRangeException();
            }

            lock (this.indexReader)
            {
                // Record index's offset is the Int32 at index * 4, e.g. bytes 12 to 15 for record
                // 3.
                this.indexReader.BaseStream.Seek(index * 4, SeekOrigin.Begin);
                var dataPosition = this.indexReader.ReadInt32();
                this.dataReader.BaseStream.Seek(dataPosition, SeekOrigin.Begin);
                this.currentRecord = index;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref this.disposedValue, 1) == 0)
            {
                if (disposing)
                {
                    this.dataReader?.Dispose();
                    this.indexReader?.Dispose();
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
