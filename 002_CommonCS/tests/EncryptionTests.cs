using System.Security.Cryptography;
using H;
using Xunit;

namespace CommonCS.Tests
{
    public class EncryptionTests
    {
        static readonly byte[] abKey = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        static readonly byte[] abIV = { 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };

        [Fact]
        public void PasswordRoundTripWithTheSameKeyOnly()
        {
            string sEncrypted = Encryption.RijndaelEncryptStringToString("ftp-secret", abKey, abIV, PaddingMode.None);
            Assert.Equal(32, sEncrypted.Length);
            Assert.Equal("ftp-secret", Encryption.Decrypt(sEncrypted, abKey, abIV, PaddingMode.None));

            byte[] abWrongKey = (byte[])abKey.Clone();
            abWrongKey[0] = 99;
            Assert.NotEqual("ftp-secret", Encryption.Decrypt(sEncrypted, abWrongKey, abIV, PaddingMode.None));
        }
    }
}
