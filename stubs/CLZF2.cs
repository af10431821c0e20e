// Replacement for CLZF2 (LZF compression): it hands on to .NET's own Deflate.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
    public static byte[] Compress(byte[] inputBytes)
    {
        using var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionLevel.Fastest)) deflate.Write(inputBytes);
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] inputBytes)
    {
        using var output = new MemoryStream();
        using (var deflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress)) deflate.CopyTo(output);
        return output.ToArray();
    }
}
