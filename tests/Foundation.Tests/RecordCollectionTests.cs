/*
 * Exercises the file-backed record collections, a generic one holding strings and a raw one
 * holding byte arrays. Each test opens a collection at a unique temp-path prefix, uses it,
 * disposes it and then removes its files with the static Delete. The first test shows that Append
 * returns indices in append order, that Count and reads already see unflushed appends, and that a
 * read-only reopen sees the flushed data but throws on Append. The second shows that a single
 * record may hold at most ushort.MaxValue bytes.
 */
using SolviTro.Core.Infraestructure.Persistance;
using System;
using System.IO;
using Xunit;

namespace Foundation.Tests
{
    public class RecordCollectionTests
    {
        [Fact]
        public void RecordsAreAppendedReadReplacedCountedAndDeleted()
        {
            // The GUID keeps runs from sharing files. The prefix is a file-name stem rather than a
            // folder, which is why the check after Delete globs on it.
            var prefix = Path.Combine(Path.GetTempPath(), "records-" + Guid.NewGuid().ToString("N"));
            using (var records = new RecordCollection<string>(prefix, readOnly: false))
            {
                Assert.Equal(0, records.Append("first"));
                Assert.Equal(1, records.Append("second"));
                // Appended records are counted and read back before any flush.
                Assert.Equal(2, records.Count);
                Assert.Equal("first", records[0]);
                Assert.Equal("second", records[1]);

                records[0] = "replaced";
                records.Flush();
                Assert.Equal("replaced", records[0]);
                Assert.Equal(2, records.Count);
            }

            // Reopened read-only, the files still hold the records and refuse appends.
            using (var records = new RecordCollection<string>(prefix, readOnly: true))
            {
                Assert.Equal(new[] { "replaced", "second" }, new[] { records[0], records[1] });
                Assert.Throws<InvalidOperationException>(() => records.Append("third"));
            }

            RecordCollection<string>.Delete(prefix);
            // After Delete, no file whose name starts with the prefix is left in the temp folder.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(prefix), Path.GetFileName(prefix) + "*"));
        }

        [Fact]
        public void RecordsOverTheLengthLimitAreRefused()
        {
            var prefix = Path.Combine(Path.GetTempPath(), "records-" + Guid.NewGuid().ToString("N"));
            using (var records = new RawRecordCollection(prefix, readOnly: false))
            {
                // 65,536 bytes is one over the limit and is refused, while 65,535 bytes is
                // accepted and read back at full length.
                Assert.Throws<InvalidOperationException>(() => records.Append(new byte[ushort.MaxValue + 1]));
                records.Append(new byte[ushort.MaxValue]);
                records.Flush();
                Assert.Equal(ushort.MaxValue, records[0].Length);
                // Only the refused append could have made a second record, so index 1 does not
                // exist.
                Assert.Throws<IndexOutOfRangeException>(() => records[1]);
            }
            RawRecordCollection.Delete(prefix);
        }
    }
}
