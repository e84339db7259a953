/*
 * Shifts each byte up by one, with 255 wrapping to 0, in 8-byte units. TransformBlock maps bytes
 * straight across and reports the same count. TransformFinalBlock first fills the tail up to a
 * multiple of 8 and then shifts the filled array.
 */
using System;
using System.Security.Cryptography;

namespace 加密大宝包.BLL
{
    public class KaisaEncryptTransform : ICryptoTransform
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

        private byte EncryptTransform(byte inByte)
        {
            int i = inByte;
            i++;
            return (byte)((i != 256) ? i : 0);
                       
        }

        public Int32 TransformBlock(Byte[] inputBuffer, Int32 inputOffset,
            Int32 inputCount, Byte[] outputBuffer, Int32 outputOffset)
        {
            // count is an end index in inputBuffer, not a length, and the loop advances both
            // offsets in step.
            Int32 count = inputOffset + inputCount;
            while (inputOffset < count)
            {
                outputBuffer[outputOffset] = this.EncryptTransform(inputBuffer[inputOffset]);
                ++inputOffset;
                ++outputOffset;
            }
            return inputCount;
        }

        private Byte[] padding(int inputBlockSize, int inputCount, Byte[] inputBuffer)
        {
            // Example: 13 bytes get 3 fill bytes of value 3, giving a 16-byte result; a length
            // already a multiple of 8 gets no fill, because the outer % turns 8 into 0.
            Byte[] temp = new Byte[inputCount + (inputBlockSize - inputCount % inputBlockSize) % inputBlockSize];
            int paddingSize = temp.Length - inputCount;
            for (int i = 0; i < inputCount; i++)
            {
                temp[i] = inputBuffer[i];
            }
            for (int i = inputCount; i < temp.Length; i++)
            {
                temp[i] = (byte)(paddingSize);
            }
            return temp;
        }

        public Byte[] TransformFinalBlock(Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount)
        {
            if (inputCount == 0)
                return new Byte[0];

            Byte[] inputCopy = new Byte[inputCount];
            Array.Copy(inputBuffer, inputOffset, inputCopy, 0, inputCount);
            byte[] finalCopy = this.padding(InputBlockSize, inputCount, inputCopy);
            // Fill bytes are shifted along with the data, so KaisaDecryptTransform must shift back
            // before it can read the fill value.
            for (Int32 i = 0; i < finalCopy.Length; i++)
            {
                finalCopy[i] = this.EncryptTransform(finalCopy[i]);
            }

            return finalCopy;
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
