/*
 * The compressed output: a byte buffer written from the front, with a bit buffer that holds the
 * bits not yet making up a whole byte (deflate packs bits from the least significant end).
 */
namespace Unity.IO.Compression
{
    internal class OutputBuffer
    {
        private byte[] byteBuffer;
        private int pos;
        private uint bitBuf;
        private int bitCount;

        internal void UpdateBuffer(byte[] output)
        {
            byteBuffer = output;
            pos = 0;
        }

        internal int BytesWritten { get { return pos; } }

        internal int FreeBytes { get { return byteBuffer.Length - pos; } }

        internal int BitsInBuffer { get { return bitCount; } }

        internal void WriteUInt16(ushort value)
        {
            byteBuffer[pos++] = (byte)value;
            byteBuffer[pos++] = (byte)(value >> 8);
        }

        internal void WriteBits(int n, uint bits)
        {
            bitBuf |= bits << bitCount;
            bitCount += n;
            while (bitCount >= 8) {
                byteBuffer[pos++] = (byte)bitBuf;
                bitBuf >>= 8;
                bitCount -= 8;
            }
        }

        internal void FlushBits()
        {
            while (bitCount > 0) {
                byteBuffer[pos++] = (byte)bitBuf;
                bitBuf >>= 8;
                bitCount = bitCount > 8 ? bitCount - 8 : 0;
            }
            bitBuf = 0;
        }

        internal void WriteBytes(byte[] bytes, int offset, int count)
        {
            FlushBits();
            System.Buffer.BlockCopy(bytes, offset, byteBuffer, pos, count);
            pos += count;
        }
    }
}
