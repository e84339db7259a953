/*
 * Undoes the byte shift of KaisaEncryptTransform by lowering each byte by one, with 0 wrapping to
 * 255, and then drops trailing fill bytes that match the last byte's value. TransformFinalBlock
 * runs TransformBlock into an output of the input's size and trims that output to the length
 * TransformBlock reports.
 */
using System;
using System.Security.Cryptography;

namespace 加密大宝包.BLL
{
    public class KaisaDecryptTransform : ICryptoTransform
    {
        public Boolean CanReuseTransform
        {
            get { return true; }
        }

        public Boolean CanTransformMultipleBlocks
        {
            get { return true; }
        }

        public Int32 InputBlockSize
        {
            get { return 8; }
        }

        public Int32 OutputBlockSize
        {
            get { return 8; }
        }

        private Byte DecryptTransform(byte inByte)
        {
            int i = inByte;
            i--;
            return (byte)((i != -1) ? i : 255);
        }


        /// <summary>
        /// Returns true only when count is below the 8-byte block size and the last count bytes all
        /// equal count; a count of 0 passes trivially, and counts of 8 or more never pass.
        /// </summary>
        private Boolean IsPadding(Byte[] orgCopy, Int32 count)
        {
            Boolean isPadding = true;
            if (count < InputBlockSize)
            {
                Int32 j = orgCopy.Length - 1;
                for (int i = 0; i < count; i++)
                {
                    if (orgCopy[j] != count)
                    {
                        isPadding = false;
                        break;
                    }
                    j--;
                }
            }
            else
            {
                isPadding = false;
            }
            return isPadding;
        }

        public Int32 TransformBlock(Byte[] inputBuffer, Int32 inputOffset,
            Int32 inputCount, Byte[] outputBuffer, Int32 outputOffset)
        {
            Int32 count = inputCount;
            Byte[] orgCopy = new Byte[inputCount];
            Array.Copy(inputBuffer, inputOffset, orgCopy, 0, inputCount);
            for (Int32 i = 0; i < count; i++)
            {
                orgCopy[i] = this.DecryptTransform(orgCopy[i]);
            }

            // Example: a decoded block ending 5,3,3,3 has padCount 3, and its last three bytes are
            // all 3, so three bytes are dropped and the call returns inputCount minus 3. This
            // check runs on every TransformBlock call, not only the final one.
            int padCount = orgCopy[orgCopy.Length - 1];

            if (this.IsPadding(orgCopy, padCount))
            {
                count -= padCount;
            }

            Array.Copy(orgCopy, 0, outputBuffer, outputOffset, count);
            return count;
        }

        public Byte[] TransformFinalBlock(Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount)
        {
            if (inputCount == 0)
                return new Byte[0];

            Byte[] output = new Byte[inputCount];
            Array.Resize(ref output, this.TransformBlock(inputBuffer, inputOffset, inputCount, output, 0));
            return output;
        }

        public void Dispose()
        {
            try
            {
                GC.SuppressFinalize(this);
            }
            catch
            {
            }
        }

    }
}
