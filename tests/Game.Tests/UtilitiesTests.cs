using System.Text;
using NUnit.Framework;
using Utils;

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
            Assert.IsFalse(GZipUtil.IsGZipped(Encoding.UTF8.GetBytes("ships and modules")));
        }
    }
}
