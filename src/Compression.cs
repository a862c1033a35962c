using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// Deflate then Base64, giving text that Decompress turns back into the same string.
/// </summary>
public static class Compression
{
    public static string Compress(string uncompressedString)
    {
        byte[] compressedBytes;

        using (var uncompressedStream = new MemoryStream(Encoding.UTF8.GetBytes(uncompressedString)))
        {
            using (var compressedStream = new MemoryStream())
            {
                // setting the leaveOpen parameter to true to ensure that compressedStream will not be closed when compressorStream is disposed
                // this allows compressorStream to close and flush its buffers to compressedStream and guarantee that all the data has been written
                using (var compressorStream = new DeflateStream(compressedStream, CompressionLevel.Fastest, true))
                {
                    uncompressedStream.CopyTo(compressorStream);
                }

                compressedBytes = compressedStream.ToArray();
            }
        }
        return Convert.ToBase64String(compressedBytes);
    }

    public static string Decompress(string compressedString)
    {
        byte[] decompressedBytes;

        // The decompressor owns this stream and closes it when disposed.
        var compressedStream = new MemoryStream(Convert.FromBase64String(compressedString));

        using (var decompressorStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
        {
            using (var decompressedStream = new MemoryStream())
            {
                decompressorStream.CopyTo(decompressedStream);
                decompressedBytes = decompressedStream.ToArray();
            }
        }
        // Input must be valid Base64 of Deflate data; otherwise FromBase64String or the stream
        // read throws.
        return Encoding.UTF8.GetString(decompressedBytes);
    }
}
