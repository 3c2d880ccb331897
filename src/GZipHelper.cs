/*
 * Converts strings to and from a compact text form. Zip takes the UTF-8 bytes, gzips them and
 * Base64-encodes the result, and UnZip undoes these steps in reverse order. Null or empty input
 * gives an empty string both ways.
 */
namespace Galrotro
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    public static class GZipHelper
    {
        public static string Zip(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }

            var buffer = Encoding.UTF8.GetBytes(data);
            using (var memoryStream = new MemoryStream())
            {
                // With leaveOpen set to true, memoryStream stays usable after the gzip stream is
                // disposed. That disposal writes the gzip trailer, so it must come before ToArray,
                // or the output is cut short.
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                {
                    gZipStream.Write(buffer, 0, buffer.Length);
                }

                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static string UnZip(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }

            // Nothing here catches errors, so invalid Base64 or data that is not gzip throws to
            // the caller.
            using (var gZipStream = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress))
            {
                const int size = 65536;
                var buffer = new byte[size];
                using (var memoryStream = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        // Reads in 64 KB chunks until Read returns 0, which marks the end of the
                        // decompressed data.
                        count = gZipStream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memoryStream.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);

                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
        }
    }
}
