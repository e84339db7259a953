/*
 * Implements the RC6 block cipher as an ICryptoTransform, using 32-bit words, 20 rounds and
 * 16-byte blocks. The constructor turns the key bytes into ASCII characters and runs setup to fill
 * the round-key table S, which EncryptBuffer and DecryptBuffer read for every block. The Type
 * field picks the direction: "enc" encrypts and any other value decrypts. TransformFinalBlock pads
 * plaintext up to a 16-byte multiple with bytes equal to the pad length, and the decrypt path of
 * TransformBlock strips such a tail unless Padding is None.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace 加密大宝包.BLL
{
    public class RC6Transform : ICryptoTransform
    {
        private const int w = 32;//字长
        private const int b = 16;//输入的块儿大小

        private const int r = 20;//循环20次(加解密的循环次数)   
        private const uint P32 = 0xB7E15163;//常数
        private const uint Q32 = 0x9E3779B9;//常数
        /// <summary>
        /// bytes is the word size in bytes and c the number of key words mixed by setup. R24 is the
        /// 44 round keys, 2*(20+2). lgw is log2 of w (2^5 = 32) and is the fixed rotation in each
        /// round.
        /// </summary>
        private const int bytes = 4;
        private const int c = 4;
        private const int R24 = 2 * (r + 2);
        private const int lgw = 5;

        /// <summary>
        /// Round-key table, filled once by setup. It has 256 entries, but only the first R24 = 44
        /// are written and read.
        /// </summary>
        private uint[] S;
        private int keyLen;

        /// <summary>
        /// Exactly "enc" selects encryption; null or any other string takes the decryption path.
        /// </summary>
        public string Type;

        public PaddingMode Padding;//解密时为None表示数据没有被padding

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="key">输入的密钥</param>
        public RC6Transform(byte[] key)
        {
            S = new uint[w * 8];
            // keyLen (32) sizes setup's word array L, but only L[0..3] take part in the mixing.
            keyLen = w;
            char[] k = this.key(key);
            setup(k, keyLen);
        }

        /// <summary>
        /// ICryptoTransform的重写属性,由于Rc6可以多重加密,此处返回true
        /// </summary>
        public bool CanReuseTransform
        {
            get { return true; }
        }

        /// <summary>
        /// ICryptoTransform的重写属性，返回是否可以一次加解密多个块儿
        /// </summary>
        public bool CanTransformMultipleBlocks
        {
            get { return true; }
        }

        /// <summary>
        /// ICryptoTransform的重写属性，返回输入块儿的大小
        /// </summary>
        public int InputBlockSize
        {
            get { return b; }
        }

        /// <summary>
        /// ICryptoTransform的重写属性，返回输出块儿的大小
        /// </summary>
        public int OutputBlockSize
        {
            get { return b; }
        }

        /// <summary>
        /// ICryptoTransform的重写方法，用于一次进行若干个块儿的加密,如果支持多输入块儿加密，调用者通过此方法进行加密
        /// 如果不支持多块儿加密，可以忽略此方法，通过TransformFinalBlock进行加密
        /// </summary>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            int count;
            byte[] inputCopy;

            //通过Type判断是进行加密还是解密
            if (Type == "enc")
            {
                count = inputCount;
                inputCopy = new byte[count];
                // Works on a copy of exactly inputCount bytes. Any trailing bytes short of a whole
                // 16-byte block are copied back unchanged.
                Array.Copy(inputBuffer, inputOffset, inputCopy, 0, count);
                inputCopy = EncryptBuffer(inputCopy);
                Array.Copy(inputCopy, 0, outputBuffer, outputOffset, count);
                return count;

            }
            else
            {
                int end = inputCount;
                int paddingLength;
                byte[] orgCopy = new byte[inputCount];
                Array.Copy(inputBuffer, inputOffset, orgCopy, 0, inputCount);

                orgCopy = DecryptBuffer(orgCopy);

                // Every decrypting call, not only the final one, strips a tail that
                // GetPaddingLength recognises.
                paddingLength = Padding == PaddingMode.None ? 0 : GetPaddingLength(orgCopy);

                end = end - paddingLength;

                Array.Copy(orgCopy, 0, outputBuffer, outputOffset, end);
                return end;
            }
        }

        /// <summary>
        /// 判断解密后数据是否被padding.
        /// </summary>
        /// <param name="orgCopy">解密数据</param>
        /// <returns>如果被padding则返回Padding部分的长度，否则返回0；加密时的padding短于一个块儿</returns>
        private int GetPaddingLength(byte[] orgCopy)
        {
            // Example: a block ending 03 03 03 returns 3. A last byte of 0 or of 16 or more
            // returns 0, and so does any mismatching byte in the tail, so nothing is stripped.
            int count = orgCopy[orgCopy.Length - 1];
            if (count < b && count <= orgCopy.Length)
            {
                int i = orgCopy.Length - 1;
                for (int j = 0; j < count; j++)
                {
                    if (orgCopy[i] != count)
                    {
                        return 0;
                    }
                    i--;
                }
            }
            else
            {
                return 0;
            }
            return count;
        }
        /// <summary>
        /// ICryptoTransform的重写方法，必须进行实现,如果支持多输入块儿加密，可以忽略此方法，通过TransformBlock进行加密
        /// </summary>
        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // Empty input yields an empty array, so no all-padding block is produced.
            if (inputCount == 0) { return new byte[0]; }
            if (Type != "enc")//解密时解密最后的数据并去掉padding
            {
                byte[] output = new byte[inputCount];
                // Reuses TransformBlock, then shrinks the array to the length it reports after
                // removing padding.
                Array.Resize(ref output, TransformBlock(inputBuffer, inputOffset, inputCount, output, 0));
                return output;
            }
            byte[] inputCopy = new byte[inputCount];
            Array.Copy(inputBuffer, inputOffset, inputCopy, 0, inputCount);
            inputCopy = padding(inputCopy, InputBlockSize, inputCount);
            inputCopy = EncryptBuffer(inputCopy);
            return inputCopy;
        }

        /// <summary>
        /// 返回添加Padding后的byte数组
        /// </summary>
        /// <param name="inputBuffer"> 未padding前的数据</param>
        /// <param name="BlockSize">块儿大小</param>
        /// <param name="inputCount">InputBuffer中有效数据的长度</param>
        /// <returns>返回Padding后的byte数组;</returns>
        private byte[] padding(byte[] inputBuffer, int BlockSize, int inputCount)
        {
            // Example: 20 bytes get (16 - 20 % 16) % 16 = 12 bytes of 0x0C, giving 32. The outer %
            // 16 gives aligned input zero padding instead of an extra block.
            int paddingSize = (BlockSize - inputCount % BlockSize) % BlockSize;
            byte[] res = new byte[inputCount + paddingSize];
            for (int i = 0; i < inputCount; i++)
            {
                res[i] = inputBuffer[i];
            }

            for (int i = inputCount; i < res.Length; i++)
            {
                res[i] = (byte)paddingSize;
            }
            return res;
        }

        public void Dispose()
        {
            try
            {

                // Disposal only suppresses finalization, and any exception it raises is swallowed.
                GC.SuppressFinalize(this);
            }
            catch { }

        }

        /// <summary>
        /// 左循环移位.
        /// </summary>
        /// <param name="x"> Uint32类型数据 </param>
        /// <param name="y"> 循环步数</param>
        /// <returns> 移位后的x </returns>
        private uint ROTL(uint x, uint y)
        {
            // C# masks a uint shift count to 5 bits, so for a rotation of 0 the right shift by 32
            // acts as 0 and x | x returns x. Example: ROTL(0x80000001, 1) = 0x00000003.
            return (x << ((int)y & (w - 1))) | (x >> (w - ((int)y & (w - 1))));
        }
        /// <summary>
        /// 右循环移位.
        /// </summary>
        /// <param name="x"> Uint32类型数据 </param>
        /// <param name="y"> 循环步数</param>
        /// <returns> 移位后的x </returns>
        private uint ROTR(uint x, uint y)
        {
            return (x >> ((int)y & (w - 1))) | (x << (w - ((int)y & (w - 1))));
        }

        /// <summary>
        /// 将byte[]密钥转换为char[]
        /// </summary>
        /// <param name="key"> byte[]类型的密钥 </param>
        /// <returns> char[]类型的密钥 </returns>
        public char[] key(byte[] key)
        {
            // Bytes are decoded as UTF-8 and re-encoded as ASCII, so characters outside ASCII
            // become the encoder's fallback character. Pad bytes from Rc6Cryptor.Key (values up to
            // 32) pass through unchanged.
            byte[] temp = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.ASCII, key);
            char[] chars = new char[System.Text.Encoding.ASCII.GetCharCount(temp, 0, temp.Length)];
            System.Text.Encoding.ASCII.GetChars(temp, 0, temp.Length, chars, 0);
            return chars;
        }

        /// <summary>
        /// 扩展密钥
        /// </summary>
        /// <param name="K"> 输入的密钥 </param>
        /// <param name="b"> 密钥的长度 </param>
        public void setup(char[] K, int b)
        {
            int i, j, I, v;
            uint[] L = new uint[b];
            L[b - 1] = 0;
            // Packs K[0..14] low byte first into L[0..3], so L[0] = K0 | K1<<8 | K2<<16 | K3<<24
            // and L[3] holds only K12..K14. Characters past index 14 are not read, and missing
            // ones count as 0.
            for (i = 14; i >= 0; i--)
                L[i / 4] = (L[i / 4] << 8) + (i < K.Length ? K[i] : '\0');//将byte[]里相邻4组byte组合成一个uint，密钥不足的部分按0
            S[0] = P32;
            // S[0] = P32, and each next entry adds Q32 with 32-bit wraparound, filling S[0..43].
            for (i = 1; i <= R24 - 1; i++)
                S[i] = S[i - 1] + Q32;//根据预定义的常数生成完整的S[]
            uint A, B;
            A = B = 0;
            i = j = 0;
            // Runs 3 * max(44, 4) = 132 mixing steps, cycling i over the 44 round keys and j over
            // the 4 key words.
            v = R24;
            if (c > v) v = c;
            v *= 3;
            for (I = 1; I <= v; I++)
            {
                A = S[i] = ROTL(S[i] + A + B, 3);
                B = L[j] = ROTL(L[j] + A + B, A + B);
                i = (i + 1) % R24;
                j = (j + 1) % c;
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="buffer"> 待加密的明文</param>
        /// <returns> 返回密文 </returns>
        public byte[] EncryptBuffer(byte[] buffer)
        {
            // index < Length - 15 means index + 16 <= Length, so only whole blocks are encrypted,
            // in place. In a 20-byte buffer, bytes 16..19 are left as they are.
            int v = buffer.Length - 15;
            for (int index = 0; index < v; index += b)
            {
                // BitConverter reads and writes the words in the machine's byte order.
                uint A = BitConverter.ToUInt32(buffer, index);
                uint B = BitConverter.ToUInt32(buffer, index + bytes);

                uint C = BitConverter.ToUInt32(buffer, index + 2 * bytes);
                uint D = BitConverter.ToUInt32(buffer, index + 3 * bytes);

                // Whitening uses S[0] and S[1], the 20 rounds use S[2..41], and the final step
                // uses S[42] and S[43].
                B += S[0];
                D += S[1];
                for (int i = 2; i <= 2 * r; i += 2)
                {
                    uint t = ROTL((B * (2 * B + 1)), lgw);
                    uint u = ROTL((D * (2 * D + 1)), lgw);
                    A = ROTL(A ^ t, u) + S[i];
                    C = ROTL(C ^ u, t) + S[i + 1];
                    // After each round the registers shift so that (A,B,C,D) becomes (B,C,D,old
                    // A).
                    uint temp = A;
                    A = B;
                    B = C;
                    C = D;
                    D = temp;
                }
                A = A + S[2 * r + 2];
                C = C + S[2 * r + 3];
                BitConverter.GetBytes(A).CopyTo(buffer, index);
                BitConverter.GetBytes(B).CopyTo(buffer, index + bytes);
                BitConverter.GetBytes(C).CopyTo(buffer, index + 2 * bytes);
                BitConverter.GetBytes(D).CopyTo(buffer, index + 3 * bytes);
            }
            return buffer;
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="buffer">传入密文</param>
        /// <returns>返回明文</returns>
        public byte[] DecryptBuffer(byte[] buffer)
        {
            int upper = buffer.Length - 15;
            for (int index = 0; index < upper; index += b)
            {
                uint A = BitConverter.ToUInt32(buffer, index);
                uint B = BitConverter.ToUInt32(buffer, index + bytes);
                uint C = BitConverter.ToUInt32(buffer, index + 2 * bytes);
                uint D = BitConverter.ToUInt32(buffer, index + 3 * bytes);
                // Undoes encryption in reverse: the final additions first, then rounds from i = 40
                // down to 2, then the whitening of B and D.
                C = C - S[2 * r + 3];
                A = A - S[2 * r + 2];
                for (int i = 2 * r; i >= 2; i -= 2)
                {
                    // Reverses the register shift first, so t and u are recomputed from the same B
                    // and D values encryption used.
                    uint temp = D;
                    D = C;
                    C = B;
                    B = A;
                    A = temp;
                    uint t = ROTL(D * (2 * D + 1), lgw);
                    uint u = ROTL(B * (2 * B + 1), lgw);
                    C = ROTR(C - S[i + 1], u) ^ t;
                    A = ROTR(A - S[i], t) ^ u;
                }
                D = D - S[1];
                B = B - S[0];

                BitConverter.GetBytes(A).CopyTo(buffer, index);
                BitConverter.GetBytes(B).CopyTo(buffer, index + bytes);
                BitConverter.GetBytes(C).CopyTo(buffer, index + 2 * bytes);
                BitConverter.GetBytes(D).CopyTo(buffer, index + 3 * bytes);
            }
            return buffer;
        }

    }
}
