/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, carrying ciphertext as
 * Base64 text and plaintext as UTF-8. It also turns a string into a readable in-memory stream. The
 * caller supplies the same key and IV in both directions; neither is derived or stored here.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace lordaLix.RT.Library
{
    public class CryptoHelper
    {
        public static string Sym_Decryption(string Data_ToDecrypt, byte[] key, byte[] iv)
        {
            byte[] bytes = null;

            try
            {
                // With a null key or IV nothing is transformed, bytes stays null, and the final
                // UTF-8 conversion throws ArgumentNullException.
                if (key != null && iv != null)
                {
                    var textBytes = Convert.FromBase64String(Data_ToDecrypt);

                    AesCryptoServiceProvider myAES = new AesCryptoServiceProvider();
                    myAES.BlockSize = 128;
                    myAES.KeySize = 256;
                    // The IV must be 16 bytes to match the 128-bit block, and the key must have a
                    // length AES accepts, or these setters throw.
                    myAES.IV = iv;
                    myAES.Key = key;
                    myAES.Padding = PaddingMode.PKCS7;
                    myAES.Mode = CipherMode.CBC;

                    ICryptoTransform Decryptor = myAES.CreateDecryptor(myAES.Key, myAES.IV);
                    // A wrong key or IV, or corrupted input, usually shows up here as a padding
                    // CryptographicException, which is logged and rethrown.
                    bytes = Decryptor.TransformFinalBlock(textBytes, 0, textBytes.Length);
                    Decryptor.Dispose();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[DSCryptoHelper.Sym_Decryption] Exception ", ex);
                throw ex;
            }

            // Decrypted bytes are read as UTF-8, matching the encoding used for encryption.
            return Encoding.UTF8.GetString(bytes);
        }

        public static string Sym_Encryption(string Data_ToEncrypt, byte[] key, byte[] iv)
        {
            byte[] bytes = null;

            try
            {
                if (key != null && iv != null)
                {
                    // Text is encoded as UTF-8, so characters outside ASCII survive the round trip.
                    var textBytes = Encoding.UTF8.GetBytes(Data_ToEncrypt);

                    AesCryptoServiceProvider myAES = new AesCryptoServiceProvider();
                    myAES.BlockSize = 128;
                    myAES.KeySize = 256;
                    myAES.IV = iv;
                    myAES.Key = key;
                    myAES.Padding = PaddingMode.PKCS7;
                    myAES.Mode = CipherMode.CBC;

                    ICryptoTransform ToEncryptor = myAES.CreateEncryptor(myAES.Key, myAES.IV);
                    bytes = ToEncryptor.TransformFinalBlock(textBytes, 0, textBytes.Length);
                    ToEncryptor.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Convert.ToBase64String(bytes);
        }

        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            // Flush pushes the buffered text into the stream, and the position is rewound so
            // readers start at the first byte. The writer is not disposed because that would also
            // close the returned stream.
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
