/*
 * Encrypts and decrypts strings with TripleDES keyed by a passphrase, producing and accepting
 * Base64 text. The one-argument overloads use a shared key read from the Key app setting. The
 * write-only Key property can replace that key for all later calls.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;

namespace DaldaVio
{
    public class SSTCryptographer
    {
        /// <summary>
        /// Read once when the class is first used; it is null if the setting is missing.
        /// </summary>
        private static string _key = ConfigurationManager.AppSettings["Key"];

        public static string Key
        {
            set { _key = value; }
        }

        public static string Encrypt(string strToEncrypt)
        {
            return Encrypt(strToEncrypt, _key);
        }

        public static string Decrypt(string strEncrypted)
        {
            return Decrypt(strEncrypted, _key);
        }

        /// <summary>
        /// The MD5 hash of the key's ASCII bytes gives a 16-byte TripleDES key, and non-ASCII
        /// characters become '?'. The mode is ECB with the default PKCS7 padding. Example: "hello"
        /// is 5 UTF-8 bytes, padded to one 8-byte block, which gives 12 Base64 characters.
        /// </summary>
        public static string Encrypt(string strToEncrypt, string strKey)
        {
            TripleDESCryptoServiceProvider objDESCrypto = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
            byte[] byteHash, byteBuff;
            byteHash = objHashMD5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(strKey));
            objHashMD5 = null;
            objDESCrypto.Key = byteHash;
            objDESCrypto.Mode = CipherMode.ECB;
            byteBuff = Encoding.UTF8.GetBytes(strToEncrypt);
            return Convert.ToBase64String(objDESCrypto.CreateEncryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
        }

        //Method to decrypt the encrypted string using the key.
        public static string Decrypt(string strEncrypted, string strKey)
        {
            // Decryption needs the same key string that encrypted the text. A different key or
            // altered text normally fails on padding with a CryptographicException, and non-Base64
            // input throws FormatException.
            TripleDESCryptoServiceProvider objDESCrypto = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
            byte[] byteHash, byteBuff;
            byteHash = objHashMD5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(strKey));
            objHashMD5 = null;
            objDESCrypto.Key = byteHash;
            objDESCrypto.Mode = CipherMode.ECB;
            byteBuff = Convert.FromBase64String(strEncrypted);
            string strDecrypted = Encoding.UTF8.GetString(objDESCrypto.CreateDecryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
            objDESCrypto = null;
            return strDecrypted;
        }
    }
}
