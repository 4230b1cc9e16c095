/*
 * Tests the Encryption block cipher helpers with one fixed key and IV. It covers string and byte
 * round trips, how text is filled out to whole 16-byte blocks, and how the string decryptor
 * handles empty, badly padded and non-hex input. Each case encrypts first and passes the result to
 * Decrypt with the same key, IV and padding mode, so both sides must agree on every setting.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using H;
using Xunit;

namespace CommonCS.Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// Shared by every test, 16 bytes each; tests that need a different key change a clone,
        /// never these static arrays.
        /// </summary>
        static readonly byte[] abKey = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        static readonly byte[] abIV = { 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };

        [Fact]
        public void PasswordRoundTripWithTheSameKeyOnly()
        {
            string sEncrypted = Encryption.RijndaelEncryptStringToString("ftp-secret", abKey, abIV, PaddingMode.None);
            // Ten characters without padding fill one 16-byte block, and the string form writes
            // each byte as two hex digits, so 16 × 2 = 32.
            Assert.Equal(32, sEncrypted.Length);
            Assert.Equal("ftp-secret", Encryption.Decrypt(sEncrypted, abKey, abIV, PaddingMode.None));

            // Changing one byte of a copy must give different text rather than an exception,
            // because PaddingMode.None has no padding check that could fail.
            byte[] abWrongKey = (byte[])abKey.Clone();
            abWrongKey[0] = 99;
            Assert.NotEqual("ftp-secret", Encryption.Decrypt(sEncrypted, abWrongKey, abIV, PaddingMode.None));
        }

        [Fact]
        public void BytesRoundTripWithPadding()
        {
            byte[] abOrig = Encoding.ASCII.GetBytes("seventeen bytes!!");
            byte[] abEncrypted = Encryption.RijndaelEncrypt(abOrig, abKey, abIV, PaddingMode.PKCS7);
            // Seventeen bytes under PKCS7 need a second block: 17 rounds up to 32, and Decrypt
            // strips the 15 padding bytes again.
            Assert.Equal(32, abEncrypted.Length);
            Assert.Equal(abOrig, Encryption.Decrypt(abEncrypted, abKey, abIV, PaddingMode.PKCS7));
        }

        [Fact]
        public void StringIsZeroFilledToTheNextWholeBlock()
        {
            // Empty text gives no bytes at all, while 20 characters grow to 32, the next multiple
            // of 16.
            Assert.Empty(Encryption.RijndaelEncryptString("", abKey, abIV, PaddingMode.None));
            Assert.Equal(32, Encryption.RijndaelEncryptString(new string('a', 20), abKey, abIV, PaddingMode.None).Length);
            // A whole block of text still gets a block of zeros after it.
            byte[] abEncrypted = Encryption.RijndaelEncryptString(new string('a', 16), abKey, abIV, PaddingMode.None);
            Assert.Equal(32, abEncrypted.Length);
            byte[] abPlain = Encryption.Decrypt(abEncrypted, abKey, abIV, PaddingMode.None);
            // The second block must decrypt to 16 zero bytes, which are the fill added after text
            // that fits its blocks exactly.
            Assert.Equal(new byte[16], new ArraySegment<byte>(abPlain, 16, 16));
        }

        [Fact]
        public void StringDecryptErrorsAndNonAscii()
        {
            // A null plain text and an empty cipher text both map to an empty string instead of
            // throwing.
            Assert.Equal(string.Empty, Encryption.RijndaelEncryptStringToString(null, abKey, abIV, PaddingMode.None));
            Assert.Equal(string.Empty, Encryption.Decrypt("", abKey, abIV, PaddingMode.None));
            // Characters outside ASCII come back as '?'.
            string sEncrypted = Encryption.RijndaelEncryptStringToString("pässword", abKey, abIV, PaddingMode.None);
            Assert.Equal("p?ssword", Encryption.Decrypt(sEncrypted, abKey, abIV, PaddingMode.None));
            // A padding check that fails is swallowed and gives an empty string.
            Assert.Equal(string.Empty, Encryption.Decrypt(sEncrypted, abKey, abIV, PaddingMode.PKCS7));
            // Text that is not hex throws to the caller.
            Assert.Throws<FormatException>(() => Encryption.Decrypt("zz", abKey, abIV, PaddingMode.None));
        }
    }
}
