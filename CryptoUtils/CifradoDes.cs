/*
 * Encrypts a byte array with 128-bit Rijndael in CBC mode with PKCS7 padding and returns the
 * ciphertext as Base64. The input is first turned into Base64 text, and the UTF-8 bytes of that
 * text are what get encrypted. The same 16 bytes, built from the hex text of the supplied key,
 * serve as both key and IV.
 */
using System;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;
using System.Security.Cryptography;

namespace CryptoUtils
{
    public class CifradoDes
    {
        public string Encrypt(byte[] bytesToEncrypt, byte[] key)
        {
            var keyHex = Hex.Encode(key);
            var txtOriginal = Convert.ToBase64String(bytesToEncrypt);
            var rijndaelCipher = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128
            };
            // Holds the first 16 ASCII hex characters of the key, so only its first 8 bytes count;
            // a 4-byte key gives 8 characters and the last 8 bytes stay zero.
            var passwordBytes = new byte[16];
            var passwordBytesTemp = keyHex.Length;
            if (passwordBytesTemp > passwordBytes.Length)
            {
                passwordBytesTemp = passwordBytes.Length;
            }
            Array.Copy(keyHex, passwordBytes, passwordBytesTemp);
            rijndaelCipher.Key = passwordBytes;
            rijndaelCipher.IV = passwordBytes;
            var transform = rijndaelCipher.CreateEncryptor();
            var bytesEncriptar = Encoding.UTF8.GetBytes(txtOriginal);
            return Convert.ToBase64String(transform.TransformFinalBlock(bytesEncriptar, 0, bytesEncriptar.Length));
        }
    }
}
