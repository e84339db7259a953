/*
 * Exercises the FileCryptor classes through real files in a temporary folder that each test
 * instance creates and Dispose deletes. The Get helper records LogEventHander texts, which carry
 * the error messages, in logs. It records InfoEventHander texts, which carry the path of each file
 * handled, in infos. The tests then check the output files, their header, the file names and those
 * recorded texts. The last two tests cover Rc6StringCryptor and the Rc6Cryptor symmetric algorithm
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using 加密大宝包.BLL;

namespace Security.Tests
{
    public class FileCryptorTests : IDisposable
    {
        private readonly string dir;
        private readonly List<string> logs = new List<string>();
        private readonly List<string> infos = new List<string>();

        public FileCryptorTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own uniquely named
            // folder and cannot see another test's files.
            dir = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private FileCryptor Get(bool afterDelete, string algorithm, string pwd)
        {
            FileCryptor cryptor = FactoryFileCrytor.Get(afterDelete, algorithm, pwd, null);
            cryptor.LogEventHander += (s, e) => logs.Add(e.infoText);
            cryptor.InfoEventHander += (s, e) => infos.Add(e.infoText);
            return cryptor;
        }

        private string Write(string name, Byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void Rc6_EncryptWritesHeader_DecryptRestoresFile()
        {
            Byte[] data = Encoding.UTF8.GetBytes("hello 加密大宝包, some text to encrypt");
            string source = Write("a.txt", data);
            FileCryptor cryptor = Get(false, "rc6", "secret");

            cryptor.Encrypt(source);
            string enc = Path.Combine(dir, "a.enc");
            // The encrypted file begins with a 256-byte header read here as UTF-8. It holds six
            // hex digits for the password, the source extension without its dot, and a fixed
            // filename field when EncryptName is off.
            string header = Encoding.UTF8.GetString(File.ReadAllBytes(enc), 0, 256);
            Assert.Matches(@"^\{start userpwd:[0-9a-fA-F]{6},fileType:txt,filename:yzhyzhhaha end\}", header);
            Assert.True(File.Exists(source));

            // Deleting the source proves that Decrypt rebuilds it from the header, with a.enc plus
            // fileType txt giving a.txt again.
            File.Delete(source);
            cryptor.Decrypt(enc);
            Assert.Equal(data, File.ReadAllBytes(source));
            Assert.Empty(logs);
            // The order is the source path from Encrypt, then the .enc path from Decrypt.
            Assert.Equal(new[] { source, enc }, infos);
        }

        [Theory]
        [InlineData("rc4")]
        [InlineData("rc6")]
        public void RoundTripOfFileLargerThanOneChunk(string algorithm)
        {
            Byte[] data = new Byte[600000];
            // The fixed seed makes the 600000 bytes the same on every run.
            new Random(7).NextBytes(data);
            data[511999] = 1;
            string source = Write("big.bin", data);
            FileCryptor cryptor = Get(false, algorithm, "secret");

            cryptor.Encrypt(source);
            string enc = Path.Combine(dir, "big.enc");
            // Skip(256) drops the header, so only the encrypted body is compared with the plain
            // data.
            Assert.NotEqual(data, File.ReadAllBytes(enc).Skip(256).ToArray());

            File.Delete(source);
            cryptor.Decrypt(enc);
            Assert.Equal(data, File.ReadAllBytes(source));
        }

        [Fact]
        public void EncryptName_HidesNameAndDecryptRestoresIt()
        {
            Byte[] data = Encoding.UTF8.GetBytes("named file");
            string source = Write("report.doc", data);
            FileCryptor cryptor = Get(false, "rc6", "secret");
            cryptor.EncryptName = true;

            cryptor.Encrypt(source);
            File.Delete(source);
            // With EncryptName on, the new name cannot be known beforehand, so the only file left
            // in the folder is taken.
            string enc = Directory.GetFiles(dir).Single();
            Assert.Equal(".enc", Path.GetExtension(enc));
            Assert.Equal(6, Path.GetFileNameWithoutExtension(enc).Length);
            Assert.NotEqual("report", Path.GetFileNameWithoutExtension(enc));

            // The .enc name no longer carries report.doc, so Decrypt must take the original name
            // from the file itself.
            cryptor.Decrypt(enc);
            Assert.Equal(data, File.ReadAllBytes(source));
        }

        [Fact]
        public void FileWithoutExtension_RoundTrip()
        {
            // The dot in the folder name checks that the extension is read from the file name
            // only. README becomes README.enc, and decryption recreates it with no extension.
            Directory.CreateDirectory(Path.Combine(dir, "my.dir"));
            Byte[] data = Encoding.UTF8.GetBytes("no extension");
            string source = Write(Path.Combine("my.dir", "README"), data);
            FileCryptor cryptor = Get(false, "rc6", "secret");

            cryptor.Encrypt(source);
            File.Delete(source);
            cryptor.Decrypt(source + ".enc");

            Assert.Equal(data, File.ReadAllBytes(source));
        }

        [Fact]
        public void FileInCurrentFolder_RoundTrip()
        {
            string name = "relative" + Guid.NewGuid().ToString("N");
            Byte[] data = Encoding.UTF8.GetBytes("relative path");
            // A bare name resolves against the current directory, and finally removes both files
            // even if an assertion fails.
            File.WriteAllBytes(name + ".txt", data);
            FileCryptor cryptor = Get(false, "rc6", "secret");
            try
            {
                cryptor.Encrypt(name + ".txt");
                File.Delete(name + ".txt");
                cryptor.Decrypt(name + ".enc");

                Assert.Equal(data, File.ReadAllBytes(name + ".txt"));
            }
            finally
            {
                File.Delete(name + ".txt");
                File.Delete(name + ".enc");
            }
        }

        [Fact]
        public void AfterDelete_RemovesSource()
        {
            string source = Write("gone.txt", Encoding.UTF8.GetBytes("delete me"));

            // With afterDelete set to true, the source is removed once a.enc has been written.
            Get(true, "rc6", "secret").Encrypt(source);

            Assert.False(File.Exists(source));
            Assert.True(File.Exists(Path.Combine(dir, "gone.enc")));
        }

        [Fact]
        public void Errors_AreLoggedAndNoFileIsWritten()
        {
            string source = Write("a.txt", Encoding.UTF8.GetBytes("secret text"));
            // This cryptor comes straight from the factory, so its events are not recorded.
            FactoryFileCrytor.Get(false, "rc6", "right", null).Encrypt(source);
            File.Delete(source);
            string enc = Path.Combine(dir, "a.enc");

            // A wrong password writes no file. It still raises one log ending in the password
            // message and one info event with the .enc path.
            Get(false, "rc6", "wrong").Decrypt(enc);
            Assert.False(File.Exists(source));
            Assert.EndsWith("密码错误。文件没有解密。", logs.Single());
            Assert.Equal(enc, infos.Single());

            logs.Clear();
            infos.Clear();
            string missing = Path.Combine(dir, "missing.txt");
            // A source that does not exist logs an open failure and reports its path, and no .enc
            // is written, so a.enc stays alone.
            Get(false, "rc6", "right").Encrypt(missing);
            Assert.Contains("打开文件失败", logs.Single());
            Assert.Equal(missing, infos.Single());
            Assert.Single(Directory.GetFiles(dir));

            Byte[] encrypted = File.ReadAllBytes(enc);
            // Encrypting a.enc would write a.enc again. This logs the open failure in logs[1], and
            // the assertion below shows a.enc is unchanged byte for byte.
            Get(false, "rc6", "right").Encrypt(enc);
            FileCryptor named = Get(false, "rc6", "right");
            named.EncryptName = true;
            // Seventy 文 characters with EncryptName on give the file-name-too-long log in logs[2].
            // No output appears, so the folder holds just a.enc and this file.
            named.Encrypt(Write(new string('文', 70) + ".txt", encrypted));
            Assert.Contains("打开文件失败", logs[1]);
            Assert.Contains("文件名太长", logs[2]);
            Assert.Equal(encrypted, File.ReadAllBytes(enc));
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void Get_UnknownAlgorithm_GivesNull()
        {
            Assert.Null(FactoryFileCrytor.Get(false, "aes", "secret", null));
        }

        [Fact]
        public void GetAllFileName_ListsNestedFiles()
        {
            string nested = Path.Combine(dir, "sub", "deeper");
            Directory.CreateDirectory(nested);
            string top = Write("top.txt", new Byte[1]);
            string deep = Path.Combine(nested, "deep.txt");
            File.WriteAllBytes(deep, new Byte[1]);

            ArrayList files = new GetFileByFolder().GetAllFileName(dir);

            // Both lists are sorted first, since the listing order is not fixed; the nested file
            // shows that subfolders are searched.
            Assert.Equal(new[] { top, deep }.OrderBy(f => f), files.Cast<string>().OrderBy(f => f));
        }

        /// <summary>
        /// The cases mix Chinese and ASCII text, use a Chinese password, and end one text in a run
        /// of spaces that any trimming of padding would lose.
        /// </summary>
        [Theory]
        [InlineData("secret", "你好，加密大宝包 hello")]
        [InlineData("一二三四五六七八九十", "你好")]
        [InlineData("secret", "abcdefghijklmnop                                ")]
        public void Rc6StringCryptor_RoundTrip(string pwd, string text)
        {
            Rc6StringCryptor cryptor = new Rc6StringCryptor(pwd);

            string encrypted = cryptor.Encrypt(text);

            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, cryptor.Decrypt(encrypted));
        }

        [Fact]
        public void Rc6Cryptor_DecryptsWritesInPiecesAndWholeFinalBlock()
        {
            SymmetricAlgorithm rc6 = Rc6Cryptor.Create();
            // The key is the six UTF-8 bytes of the password.
            rc6.Key = Encoding.UTF8.GetBytes("secret");
            Byte[] data = Encoding.UTF8.GetBytes("a message longer than two blocks of sixteen");

            Byte[] encrypted = rc6.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, rc6.CreateDecryptor(), CryptoStreamMode.Write);
            // Writing 5 bytes and then the rest forces CryptoStream to hold a partial block
            // between writes. Its result must match one whole TransformFinalBlock call.
            cs.Write(encrypted, 0, 5);
            cs.Write(encrypted, 5, encrypted.Length - 5);
            cs.FlushFinalBlock();

            Assert.Equal(data, ms.ToArray());
            Assert.Equal(data, rc6.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length));
        }
    }
}
