/*
 * NUnit tests check that text survives a gzip round trip and that gzip detection rejects plain
 * bytes, and that CSV reading returns both a table and row lists with empty fields kept.
 */
using System.IO;
using System.Text;
using NUnit.Framework;
using Utils;
using Utils.FileReaders;

namespace Game.Tests
{
    public class UtilitiesTests
    {
        [Test]
        public void GZipUtil_ZipsAndUnzipsAndRecognisesGzip()
        {
            var zipped = GZipUtil.Zip("ships and modules");

            Assert.IsTrue(GZipUtil.IsGZipped(zipped));
            Assert.AreEqual("ships and modules", GZipUtil.Unzip(zipped));
            // The same text as raw UTF-8 bytes must not count as gzip.
            Assert.IsFalse(GZipUtil.IsGZipped(Encoding.UTF8.GetBytes("ships and modules")));
        }

        [Test]
        public void CsvReader_ReadsRowsAndFields_KeepingEmptyFields()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "id,name,cost", "Dart,,1000", "Hawk,Corvette,8000" });

                var table = CsvReader.ReadFile(file);
                // Three lines of three fields, header included at row 0, give a 3-by-3 table.
                Assert.AreEqual(new[] { 3, 3 }, new[] { table.GetLength(0), table.GetLength(1) });
                Assert.AreEqual("", table[1, 1]);
                Assert.AreEqual("8000", table[2, 2]);

                var rows = CsvReader.ReadFileAsLists(file);
                Assert.AreEqual(3, rows.Count);
                CollectionAssert.AreEqual(new[] { "Dart", "", "1000" }, rows[1]);
            }
            finally
            {
                // Runs even when an assertion fails, so the temp file is always removed.
                File.Delete(file);
            }
        }
    }
}
