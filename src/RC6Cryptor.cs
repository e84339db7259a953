/*
 * Wraps RC6Transform in the SymmetricAlgorithm API so it can drive a CryptoStream. Setting Key
 * pads the bytes to a multiple of 32 and stores them. CreateEncryptor and CreateDecryptor then
 * build a new transform from the given key bytes and tag it "enc" or "dec". No IV is kept: the
 * getter yields a throwaway one-byte array, and the setter accepts only null, empty or one-byte
 * values.
 */
using System;
using System.Security.Cryptography;



namespace 加密大宝包.BLL
{
    /// <summary>
    /// SymmetricAlgorithm的一个子类,用于创建RC6Cryptor.
    /// </summary>
    public class Rc6Cryptor : SymmetricAlgorithm
    {
        /// <summary>
        /// 此方法重写SymmetricAlgorithm 中此方法，用于创建解密器
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // rgbIV is ignored; the transform builds its round keys from rgbKey alone. Padding is
            // copied so the decrypt path knows whether to strip trailing pad bytes, and
            // PaddingMode.None turns stripping off.
            RC6Transform transform = new RC6Transform(rgbKey);
            transform.Type = "dec";
            transform.Padding = Padding;
            return transform;
        }

        /// <summary>
        /// 此方法重写SymmetricAlgorithm 中此方法，用于创建加密器
        /// </summary>
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Padding is not passed on here, because the encrypt path never reads it and
            // TransformFinalBlock pads in every case.
            RC6Transform transform = new RC6Transform(rgbKey);
            transform.Type = "enc";
            return transform;
        }

        /// <summary>
        /// 此方法重写SymmetricAlgorithm 中此方法。
        /// 由于本加密算法不使用计数器，所以屏蔽其操作。
        /// </summary>
        public override void GenerateIV()
        {
            //不使用计数器模式。
        }


        /// <summary>
        /// 重写SymmetricAlgorithm属性，用于设置密钥，密钥长度按32字节补足。        
        /// </summary>        
        public override byte[] Key
        {
            get
            {
                // Returns KeyValue as stored, so it stays null until Key is set, since GenerateKey
                // never fills it.
                return KeyValue;
            }
            set
            {
                // Example: a 5-byte key gets 27 bytes of value 27 appended, giving 32 bytes. A key
                // of 32 or 64 bytes is stored unchanged.
                byte[] key = padding(value, 32);
                KeyValue = key;
            }
        }


        /// <summary>
        /// 重写SymmetricAlgorithm属性，用于设定加密偏移量。
        /// </summary>        
        public override byte[] IV
        {
            get
            {
                // Returns a new one-byte array on each call, so CreateEncryptor() and
                // CreateDecryptor() without arguments have an IV to pass along; the transforms
                // ignore it.
                return new byte[1];
            }

            set
            {
                // Null, empty and one-byte values are accepted and discarded.
                if (value != null && value.Length > 1)
                {
                    throw new CryptographicException("RC6 doesn't use an Initialization Vector.");
                }
            }
        }

        /// <summary>
        /// 如果密钥长度不是设定长度的整数倍，用补足的长度值补足
        /// </summary>
        /// <param name="inputBuffer">密钥</param>
        /// <param name="BlockSize">设定的块儿大小</param>
        /// <returns></returns>
        private byte[] padding(byte[] inputBuffer, int BlockSize)
        {
            // The pad length is written as a single byte, so it must fit in 0..255.
            if (BlockSize > 255)
            {
                throw new CryptographicException("The blocksize can not be greater than 255");
            }

            int padLength = 0;
            // An empty key gets a whole block of padding: 32 bytes, each equal to 32.
            if (inputBuffer.Length == 0)
            {
                padLength = BlockSize;
            }
            else
            {
                if (inputBuffer.Length % BlockSize == 0)
                {
                    return inputBuffer;
                }
                else
                {
                    padLength = BlockSize - inputBuffer.Length % BlockSize;
                }
            }
            byte[] res = new byte[inputBuffer.Length + padLength];
            for (int i = 0; i < inputBuffer.Length; i++)
            {
                res[i] = inputBuffer[i];
            }


            for (int i = inputBuffer.Length; i < res.Length; i++)
            {
                res[i] = (byte)padLength;
            }
            return res;
        }

        /// <summary>
        ///重写SymmetricAlgorithm中方法，本算法不生成随机Key.
        /// </summary>
        public override void GenerateKey()
        {
        }

        /// <summary>
        /// 返回Rc6Cryptor对象
        /// </summary>
        /// <returns></returns>
        public static new Rc6Cryptor Create()
        {
            // Hides SymmetricAlgorithm.Create so callers get this type directly.
            return new Rc6Cryptor();
        }
    }
}
