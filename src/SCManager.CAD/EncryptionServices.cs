/*
 * Encrypts text with AES under a key supplied by the caller and decrypts it again; what
 * EncryptString returns is exactly what DecryptString expects. The IV travels in front of the
 * cipher inside the Base64 string, so only the key has to be shared.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace braraVia.SCManager.CAD {
    public interface IEncryptionServices {
        string EncryptString(string plainText, byte[] key);
        string DecryptString(string cipherText, byte[] key);
    }

    // AES (key of 16, 24 or 32 bytes); the text is UTF-8, the result Base64 of a fresh IV followed by the cipher.
    public class EncryptionServices : IEncryptionServices {
        public string EncryptString(string plainText, byte[] key) {
            using (Aes aes = Aes.Create()) {
                // A key that is not 16, 24 or 32 bytes long makes this setter throw.
                aes.Key = key;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream()) {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                        // Example: 'abc' is 3 bytes and is padded to one 16-byte block; together
                        // with the 16-byte IV that makes 32 bytes, or 44 Base64 characters.
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(data, 0, data.Length);
                    }

                    // The return comes after the CryptoStream's using ends, because disposing it
                    // writes the final padded block. ToArray still works even though that disposal
                    // also closes ms.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string DecryptString(string cipherText, byte[] key) {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create()) {
                aes.Key = key;
                // BlockSize is 128 bits, so the first 16 bytes are the IV; input shorter than that
                // makes Array.Copy throw.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor()) {
                    byte[] plain = dec.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
