/*
 * Compresses strings to gzip bytes and back, using UTF-8 on both sides. Both directions share a
 * CopyTo loop that moves data through a 4096-byte buffer until Read returns 0. IsGZipped checks
 * the two leading bytes against First and Second.
 */
using System.IO;
using System.Text;
using BestHTTP.Decompression.Zlib;
using JetBrains.Annotations;

namespace Utils {
  public static class GZipUtil {

    private const byte First = 0x1f;
    private const byte Second = 0x8b;

    public static void CopyTo(Stream src, Stream dest) {
      byte[] bytes = new byte[4096];
      int cnt;
      while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
        dest.Write(bytes, 0, cnt);
      }
    }

    [UsedImplicitly]
    public static byte[] Zip(string str, CompressionLevel level = CompressionLevel.Default) {
      using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(str))) {
        using (MemoryStream output = new MemoryStream()) {
          // The gzip stream is disposed before output.ToArray so its buffered data and trailer
          // reach output; MemoryStream.ToArray still works after the stream is closed.
          using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, level)) {
            CopyTo(input, gzip);
          }

          return output.ToArray();
        }
      }
    }

    public static string Unzip(byte[] bytes) {
      using (MemoryStream compressedStream = new MemoryStream(bytes)) {
        using (MemoryStream output = new MemoryStream()) {
          using (GZipStream gzip = new GZipStream(compressedStream, CompressionMode.Decompress)) {
            CopyTo(gzip, output);
          }

          // The bytes are decoded as UTF-8, matching the encoding Zip uses.
          return Encoding.UTF8.GetString(output.ToArray());
        }
      }
    }

    public static bool IsGZipped(byte[] bytes) {
      // Null, and arrays of two bytes or fewer, report false, so even a two-byte match is not
      // treated as gzip.
      if (bytes == null || bytes.Length <= 2) return false;
      return bytes[0] == First && bytes[1] == Second;
    }
  }
}
