// Stand-in of the marketplace web server: the image host, /Image/..., answering a blank
// placeholder picture made in code.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace quavelix.Server.Api
{
    /// <summary>
    /// Answers every /Image/{guid}/{date}/false/{isVideo}[/{width}/{height}]/{title}.jpeg with a
    /// light grey PNG of the asked size (320x240 when no size is asked, at most 2048 a side).
    /// </summary>
    public static class ImageEndpoint
    {
        public const int DefaultWidth = 320;
        public const int DefaultHeight = 240;
        private const int MaxSide = 2048;

        private static readonly ConcurrentDictionary<(int, int), byte[]> Cache = new ConcurrentDictionary<(int, int), byte[]>();

        public static Task HandleAsync(HttpContext http, string path)
        {
            var (width, height) = SizeOf(path);
            var png = Cache.GetOrAdd((width, height), size => Png(size.Item1, size.Item2));
            http.Response.StatusCode = StatusCodes.Status200OK;
            http.Response.ContentType = "image/png";
            http.Response.ContentLength = png.Length;
            return http.Response.Body.WriteAsync(png, 0, png.Length);
        }

        /// <summary>
        /// The width and height segments (the fifth and sixth) when the path has them.
        /// </summary>
        public static (int Width, int Height) SizeOf(string path)
        {
            var parts = (path ?? "").Trim('/').Split('/');
            if (parts.Length >= 7
                && int.TryParse(parts[4], NumberStyles.None, CultureInfo.InvariantCulture, out var width)
                && int.TryParse(parts[5], NumberStyles.None, CultureInfo.InvariantCulture, out var height)
                && width > 0 && height > 0)
                return (Math.Min(width, MaxSide), Math.Min(height, MaxSide));
            return (DefaultWidth, DefaultHeight);
        }

        /// <summary>
        /// An 8-bit greyscale PNG of one shade.
        /// </summary>
        public static byte[] Png(int width, int height, byte shade = 0xEE)
        {
            var raw = new byte[(width + 1) * height];
            for (var y = 0; y < height; y++)
            {
                // Each row starts with its filter type, 0 (none).
                raw[y * (width + 1)] = 0;
                for (var x = 1; x <= width; x++)
                    raw[y * (width + 1) + x] = shade;
            }

            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, leaveOpen: true))
                    zlib.Write(raw, 0, raw.Length);
                compressed = buffer.ToArray();
            }

            using var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; // bit depth
            header[9] = 0; // greyscale
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed);
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            stream.Write(length, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            var crc = Crc32(Crc32(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteInt(crcBytes, 0, unchecked((int)crc));
            stream.Write(crcBytes, 0, 4);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static readonly uint[] CrcTable = BuildCrcTable();

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        private static uint Crc32(uint crc, byte[] data)
        {
            foreach (var b in data)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
