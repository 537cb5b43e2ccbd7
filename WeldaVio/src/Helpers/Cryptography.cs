using System;
using System.IO;
using System.Security.Cryptography;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// AES in CBC mode with the library's default PKCS7 padding. Strings are written and read as
    /// UTF-8.
    /// </summary>
    public class Cryptography
    {
        /// <summary>
        /// Returns the hash as 32 lowercase hex digits. For example, bytes 0xAB 0x0F become "ab0f".
        /// </summary>
        public static string MD5(byte[] input)
        {
            // Use input string to calculate MD5 hash
            var md5 = System.Security.Cryptography.MD5.Create();
            var hashBytes = md5.ComputeHash(input);

            // Convert the byte array to hexadecimal string
            return BitConverter.ToString(hashBytes).Replace("-", String.Empty).ToLower();
        }

        /// <summary>
        /// Key must be 16, 24 or 32 bytes and iv 16 bytes, or the setters throw. Output is the
        /// UTF-8 byte count rounded up to the next multiple of 16: 5 bytes give 16, exactly 16 give
        /// 32. Null or empty text throws ArgumentNullException.
        /// </summary>
        public static byte[] EncryptString(string plainText, byte[] key, byte[] iv)
        {
            // Check arguments
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (key == null || key.Length == 0)
                throw new ArgumentNullException("key");
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException("iv");

            byte[] encrypted;

            // Create an Aes object
            // with the specified key and IV. 
            using (var rijAlg = Aes.Create())
            {
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Key = key;
                rijAlg.IV = iv;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption. 
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the writer has been disposed. Disposing it closes the
                        // CryptoStream, which writes the final padded block; reading earlier would
                        // lose that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }


            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// Reverses EncryptString when given the same key and iv. A wrong key or iv usually fails
        /// the padding check with CryptographicException. Empty input throws ArgumentNullException.
        /// </summary>
        public static string DecryptBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            // Check arguments
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (key == null || key.Length == 0)
                throw new ArgumentNullException("key");
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (var rijAlg = Aes.Create())
            {
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Key = key;
                rijAlg.IV = iv;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption. 
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
    }
}
