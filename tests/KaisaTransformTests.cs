/*
 * Runs the Kaisa encrypt and decrypt transforms both through a CryptoStream fed in two writes and
 * through a single TransformFinalBlock call, and checks that the text comes back.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using 加密大宝包.BLL;

namespace Security.Tests
{
    public class KaisaTransformTests
    {
        private static Byte[] Transform(ICryptoTransform transform, Byte[] data, int split)
        {
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
            // The split point sets the two writes. For hello with split 5 the second write has
            // zero bytes, while split 3 breaks the text in the middle.
            cs.Write(data, 0, split);
            cs.Write(data, split, data.Length - split);
            // FlushFinalBlock sends the buffered rest through TransformFinalBlock, so both the
            // streamed and the final-block paths of the transform run.
            cs.FlushFinalBlock();
            return ms.ToArray();
        }

        [Theory]
        [InlineData("hello", 5)]
        [InlineData("abcdefgh", 8)]
        [InlineData("a text written in two pieces", 3)]
        public void EncryptThenDecrypt_GivesBackText(string text, int split)
        {
            Byte[] data = Encoding.UTF8.GetBytes(text);

            Byte[] encrypted = Transform(new KaisaEncryptTransform(), data, split);
            Byte[] decrypted = Transform(new KaisaDecryptTransform(), encrypted, split);

            // The encrypted bytes must differ from the input, so a transform that returns its
            // input unchanged cannot pass.
            Assert.NotEqual(data, encrypted);
            Assert.Equal(text, Encoding.UTF8.GetString(decrypted));
        }

        [Fact]
        public void WholeFinalBlock_GivesBackText()
        {
            Byte[] data = Encoding.UTF8.GetBytes("longer than one block");

            Byte[] encrypted = new KaisaEncryptTransform().TransformFinalBlock(data, 0, data.Length);

            Assert.Equal(data, new KaisaDecryptTransform().TransformFinalBlock(encrypted, 0, encrypted.Length));
        }
    }
}
