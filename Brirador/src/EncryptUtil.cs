/*
 * Encrypts and decrypts strings with AES-CBC and PKCS7 padding, carrying the ciphertext as Base64.
 * Given the same key and IV strings, each method undoes the other.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Brirador
{
    class EncryptUtil
    {
        public static string EncryptAES(string text, string key, string iv)
        {
            try
            {
                byte[] bytesBuff = Encoding.UTF8.GetBytes(text);
                
                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                // The key is taken as UTF-8 bytes and must be 16, 24 or 32 bytes long, and the IV
                // must be 16. Non-ASCII characters add bytes, and a wrong length throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                var crypto = aes.CreateEncryptor();
                byte[] secure = crypto.TransformFinalBlock(bytesBuff, 0, bytesBuff.Length);

                // Padding rounds up to whole 16-byte blocks, so a 20-byte text becomes 32 bytes,
                // or 44 Base64 characters.
                return Convert.ToBase64String(secure);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}", ex.Message);
            }

            return "";
        }

        public static string DecryptAES(string text, string key, string iv)
        {
            try
            {
                byte[] bytesBuff = Convert.FromBase64String(text);

                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                var decrypto = aes.CreateDecryptor();
                byte[] plain = decrypto.TransformFinalBlock(bytesBuff, 0, bytesBuff.Length);

                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}", ex.Message);
            }

            // Invalid Base64, null input or a wrong key returns empty, which looks the same as
            // decrypting an encrypted empty string.
            return "";
        }
    }

   
}
