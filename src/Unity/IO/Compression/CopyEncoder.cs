/*
 * Writes a deflate stored block: three header bits, padding to a byte boundary, the 16-bit length
 * and its complement, then raw input bytes, advancing the input past them.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Unity.IO.Compression
{
    internal class CopyEncoder
    {
        private const int PaddingSize = 5;
        private const int MaxUncompressedBlockSize = 65536;

        public CopyEncoder()
        {
        }
        /// <summary>
        /// NOTE: This method might write dummy bytes to "aligned" the output.
        /// So after using this method to write the last block, the caller should
        /// stop using the OutputBuffer object and just call WriteLong, WriteShort directly
        /// 
        /// </summary>
        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int bytesToWrite = 0;
            if (input != null)
            {
                // With 100 free bytes, 2 pending bits and 500 input bytes, 100 - 5 - 2 = 93 bytes
                // are written.
                bytesToWrite = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);

                // Caps a block at 65531 bytes so the length fits the 16-bit LEN field.
                if (bytesToWrite > MaxUncompressedBlockSize - PaddingSize)
                {
                    // we need to do this to make sure we won't overflow
                    // the buffer
                    bytesToWrite = MaxUncompressedBlockSize - PaddingSize;
                }
            }

            if (isFinal)
            {
                // Value 1 in three bits sets the final flag with block type 00, stored.
                output.WriteBits(3, 1);
            }
            else
            {
                output.WriteBits(3, 0);
            }

            output.FlushBits();
            WriteLenNLen((ushort)bytesToWrite, output);

            if (input != null && bytesToWrite > 0)
            {                
                output.WriteBytes(input.Buffer, input.StartIndex, bytesToWrite);
                input.ConsumeBytes(bytesToWrite);
            }
        }

        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            // For len 5 the complement is 0xFFFA; null input gives length 0 and 0xFFFF.
            ushort complement = (ushort)~len;
            output.WriteUInt16(complement);
        }
    }
}
