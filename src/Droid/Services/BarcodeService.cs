/*
 * Encodes text as a QR matrix with ZXing and writes it out as a PNG by hand. The pixels are raw
 * greyscale rows, zlib-compressed into one IDAT chunk and framed by the signature, IHDR and IEND,
 * each chunk with its CRC-32. ConvertImageStream returns the bytes in memory; SaveQRAsImage writes
 * a fixed 600×600 image to a timestamped file.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ChatPointX.Services;
using ZXing;
using ZXing.QrCode;

namespace ChatPointX.Droid.Services
{
    /// <summary>QR codes of a text as PNG images (black modules on white, 8-bit grey).</summary>
    public class BarcodeService : IBarcodeService
    {
        private const int SavedSize = 600;

        public Stream ConvertImageStream(string text, int width, int height) => new MemoryStream(QrPng(text, width, height));

        /// <summary>Saves the image in the app's files folder (ChatPoint/QR) and returns its path, or "false".</summary>
        public Task<string> SaveQRAsImage(string text)
        {
            try
            {
                var folder = Path.Combine(Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint", "QR");
                Directory.CreateDirectory(folder);
                // Milliseconds in the name keep two saves in the same second apart.
                var path = Path.Combine(folder, $"QR_{DateTime.Now:yyyyMMdd_HHmmssfff}.png");
                File.WriteAllBytes(path, QrPng(text, SavedSize, SavedSize));
                return Task.FromResult(path);
            }
            catch (Exception)
            {
                // Any failure, from creating the folder to encoding, comes back as the string
                // "false" rather than an exception.
                return Task.FromResult("false");
            }
        }

        private static byte[] QrPng(string text, int width, int height)
        {
            // The matrix may differ from the requested size, so everything below uses its own
            // Width and Height.
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, width, height,
                new Dictionary<EncodeHintType, object> { [EncodeHintType.CHARACTER_SET] = "UTF-8" });

            // Each row: filter type 0, then one byte a pixel.
            var rows = new byte[(matrix.Width + 1) * matrix.Height];
            // Row y starts at y·(Width+1), and its first byte stays 0, the None filter. A set
            // module becomes 0 (black) and any other 255; a 600-wide matrix takes 601 bytes a row.
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    rows[y * (matrix.Width + 1) + 1 + x] = matrix[x, y] ? (byte)0 : (byte)255;

            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, matrix.Width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), matrix.Height);
            header[8] = 8; // bits a sample; colour type, compression, filter and interlace stay 0 (grey)

            var pixels = new MemoryStream();
            // leaveOpen keeps pixels readable after disposing, which flushes the compressed data
            // into it.
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true)) zlib.Write(rows);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            // The CRC covers the type and data but not the length.
            var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(typeAndData);
            BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(typeAndData));
            png.Write(number);
        }

        /// <summary>
        /// The standard CRC-32 table for the reflected polynomial 0xEDB88320, as PNG uses.
        /// </summary>
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        private static uint Crc32(byte[] bytes)
        {
            // CRC-32 starts from all ones and inverts the result at the end.
            var c = 0xFFFFFFFF;
            foreach (var b in bytes) c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFF;
        }
    }
}
