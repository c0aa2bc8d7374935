/*
 * The bytes still to be compressed: a window of a buffer from StartIndex, Count bytes long.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace Unity.IO.Compression
{
    internal class DeflateInput
    {
        public byte[] Buffer { get; set; }
        public int Count { get; set; }
        public int StartIndex { get; set; }

        internal void ConsumeBytes(int n)
        {
            StartIndex += n;
            Count -= n;
        }
    }
}
