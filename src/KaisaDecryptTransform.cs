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
            int i = (int)inByte;
            i--;
            return (byte)((i != -1) ? i : 255);
        }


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
            Int32 count = inputOffset + inputCount;
            Byte[] orgCopy = new Byte[inputCount];
            Array.Copy(inputBuffer, inputOffset, orgCopy, 0, inputCount);
            while (inputOffset < count)
            {
                orgCopy[inputOffset] = this.DecryptTransform(inputBuffer[inputOffset]);
                ++inputOffset;
            }

            int padCount = (int)orgCopy[orgCopy.Length - 1];

            if (this.IsPadding(orgCopy, padCount))
            {
                count -= padCount;
            }

            Array.Copy(orgCopy, 0, outputBuffer, outputOffset, count);
            return count;
        }

        public Byte[] TransformFinalBlock(Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount)
        {
            return new Byte[0];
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
