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
        private static Byte[] Transform(ICryptoTransform transform, Byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();
            return ms.ToArray();
        }

        [Theory]
        [InlineData("hello")]
        [InlineData("abcdefgh")]
        public void EncryptThenDecrypt_GivesBackText(string text)
        {
            Byte[] data = Encoding.UTF8.GetBytes(text);

            Byte[] encrypted = Transform(new KaisaEncryptTransform(), data);
            Byte[] decrypted = Transform(new KaisaDecryptTransform(), encrypted);

            Assert.NotEqual(data, encrypted);
            Assert.Equal(text, Encoding.UTF8.GetString(decrypted));
        }
    }
}
