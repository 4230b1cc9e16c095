using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;

using System.IO;

using System.Timers;
using System.Windows.Threading;
using HtmlAgilityPack;
using System.Security.Cryptography;
using System.Drawing.Imaging;

namespace H
{
    /// <summary>
    /// Rijndael helpers. Key and IV must be sizes RijndaelManaged accepts, and the string overloads
    /// carry only ASCII text.
    /// </summary>
    public class Encryption
    {
        #region RIJNDAEL Encryption

        /// <summary>
        /// This function encrypts the byte array passed in and returns the encrypted bytes
        /// </summary>
        public static byte[] RijndaelEncrypt(byte[] abOrig, byte[] abKey, byte[] abIV, PaddingMode pm)
        {
            // On any exception a message box is shown and whatever reached the memory stream is
            // returned, possibly an empty array.
            MemoryStream memStreamEncryptedData = new MemoryStream();
            try
            {
                // Create a new Rijndael object.
                RijndaelManaged RijndaelAlg = new RijndaelManaged();
                // Padding mode.
                RijndaelAlg.Padding = pm;
                // Create an encryptor using the encryption key and initialization vector (IV).
                ICryptoTransform Encryptor = RijndaelAlg.CreateEncryptor(abKey, abIV);
                // Create the stream used for encryption. 
                CryptoStream csEncrypted = new CryptoStream(memStreamEncryptedData, Encryptor, CryptoStreamMode.Write);
                // Write bytes to the encryption stream.
                csEncrypted.Write(abOrig, 0, abOrig.Length);
                // Close the encryption stream.
                csEncrypted.Close();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.Message + " in RijndaelEncrypt()");
            }
            // ToArray still works after the stream is closed. Only closing the CryptoStream
            // flushes the final block into it.
            return memStreamEncryptedData.ToArray();
        }
        // End RijndaelEncrypt.

        public static byte[] RijndaelEncryptString(string s, byte[] abKey, byte[] abIV, PaddingMode pm)
        {
            byte[] array = new byte[0];
            if (!string.IsNullOrEmpty(s))
            {
                // Rounds up to the next multiple of the IV length and always adds room. With a
                // 16-byte IV, 20 characters give 32 bytes and 32 characters give 48. The unused
                // tail stays zero.
                int nLength = (s.Length / abIV.Length + 1) * abIV.Length;
                byte[] abOrig = new byte[nLength];

                // ASCII gives one byte per character, so the text always fits. Characters outside
                // ASCII become '?'.
                System.Text.Encoding.ASCII.GetBytes(s).CopyTo(abOrig, 0);



                array = RijndaelEncrypt(abOrig, abKey, abIV, pm);
            }
            return array;

        }

        public static string RijndaelEncryptStringToString(string s, byte[] abKey, byte[] abIV, PaddingMode pm)
        {
            string sEncryptedString = string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                int nLength = (s.Length / abIV.Length + 1) * abIV.Length;
                byte[] abOrig = new byte[nLength];

                System.Text.Encoding.ASCII.GetBytes(s).CopyTo(abOrig, 0);

                byte[] abEncrypted = RijndaelEncrypt(abOrig, abKey, abIV, pm);
                // Uppercase hex, two characters per byte, which is the form the string Decrypt
                // overload parses.
                sEncryptedString = BitConverter.ToString(abEncrypted).Replace("-", "");
            }
            return sEncryptedString;
        }


        /// <summary>
        /// This function directly take encrypted array 
        /// </summary>
        /// <param name="abOrig"></param>
        /// <param name="abKey"></param>
        /// <param name="abIV"></param>
        /// <param name="pm"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] abOrig, byte[] abKey, byte[] abIV, PaddingMode pm)
        {
            MemoryStream memStreamDecryptedData = new MemoryStream();
            try
            {
                // Create a new Rijndael object.
                RijndaelManaged RijndaelAlg = new RijndaelManaged();
                RijndaelAlg.Padding = pm;
                // Create a decryptor using the encryption key and initialization vector (IV).
                ICryptoTransform Decryptor = RijndaelAlg.CreateDecryptor(abKey, abIV);
                // Create the streams used for decryption. 
                CryptoStream csDecrypted = new CryptoStream(memStreamDecryptedData, Decryptor, CryptoStreamMode.Write);
                // Write bytes to the decryption stream.
                csDecrypted.Write(abOrig, 0, abOrig.Length);
                // Close the decryption stream.
                csDecrypted.Close();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.Message + " in Decrypt()");
            }
            return memStreamDecryptedData.ToArray();
        }

        public static string Decrypt(string sOriginal, byte[] abKey, byte[] abIV, PaddingMode pm)
        {
            string s = string.Empty;
            if (!string.IsNullOrEmpty(sOriginal))
            {
                // Expects an even-length hex string. Parsing is outside the try, so malformed
                // input throws to the caller.
                byte[] abOrig = new byte[sOriginal.Length / 2];
                for (int i = 0; i < sOriginal.Length; i += 2)
                {
                    abOrig[i / 2] = byte.Parse(sOriginal.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                }
                MemoryStream memStreamDecryptedData = new MemoryStream();
                try
                {
                    // Create a new Rijndael object.
                    RijndaelManaged RijndaelAlg = new RijndaelManaged();
                    RijndaelAlg.Padding = pm;
                    // Create a decryptor using the encryption key and initialization vector (IV).
                    ICryptoTransform Decryptor = RijndaelAlg.CreateDecryptor(abKey, abIV);
                    // Create the streams used for decryption. 
                    CryptoStream csDecrypted = new CryptoStream(memStreamDecryptedData, Decryptor, CryptoStreamMode.Write);
                    // Write bytes to the decryption stream.
                    csDecrypted.Write(abOrig, 0, abOrig.Length);
                    // Close the decryption stream.
                    csDecrypted.Close();
                    // Removes the zero bytes used to fill the block on encryption, and any zero
                    // characters inside the text as well.
                    s = System.Text.Encoding.ASCII.GetString(memStreamDecryptedData.ToArray()).Replace("\0", "");
                }
                catch (Exception)
                {
                }

            }
            // Returns an empty string on any decryption failure, without the message box the byte
            // overload shows.
            return s;
        }
        #endregion RIJNDAEL Encryption


    }
  
    /// <summary>
    /// One bool held by reference, so a caller and a decoder share the same flag.
    /// </summary>
    public class boolClass
    {
        public bool bValue;
    }

    public class General
    {
        /// <summary>
        /// Type names match case-sensitively. An unknown name returns null, and a value that does
        /// not parse throws. Numbers and dates use the current culture.
        /// </summary>
        public static object DynamicParse(string sValue, string sODMDataType)
        {
            object o = null;

            switch (sODMDataType)
            {
                case "boolean":
                    o = bool.Parse(sValue);
                    break;
                case "date":
                case "datetime":
                case "time":
                    o = DateTime.Parse(sValue);
                    break;
                case "double":
                    o = double.Parse(sValue);
                    break;
                case "float":
                    o = float.Parse(sValue);
                    break;
                case "integer":
                    o = int.Parse(sValue);
                    break;
                case "text":
                    o = sValue;
                    break;
                default:
                    break;
            }
            return o;
        }
    }
}
