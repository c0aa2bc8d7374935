/*
 * Internal block kinds numbered 0 to 2, and public Decompress (0) or Compress (1) modes.
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        Uncompressed = 0,
        Static,
        Dynamic
    }

    public enum CompressionMode
    {
        Decompress = 0,
        Compress
    }
}
