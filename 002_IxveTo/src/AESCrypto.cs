/*
 * Encrypts a string with AES in CBC mode with PKCS7 padding under one fixed static key, and
 * reverses that encryption. EncryptJson puts a fresh random 16-byte IV in front of the ciphertext
 * and Base64-encodes the whole buffer. DecryptToJson expects exactly that layout and splits the
 * first 16 bytes off as the IV. Decryption errors are logged and returned as null instead of being
 * thrown.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;

public static class AESCrypto
{
    private static readonly string KeyString = "0123456789abcdef0123456789abcdef";
    /// <summary>
    /// The 32-character ASCII string encodes to 32 bytes, so Aes runs with a 256-bit key.
    /// </summary>
    private static readonly byte[] KeyBytes = Encoding.UTF8.GetBytes(KeyString);

    public static string EncryptJson(string plainText)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = KeyBytes;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            // A new IV on each call makes the same text encrypt differently every time; decryption
            // recovers the IV from the payload prefix.
            aesAlg.GenerateIV();
            byte[] iv = aesAlg.IV;

            using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, iv))
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                // The IV is written before the CryptoStream is attached, so it stays unencrypted
                // as the first 16 bytes.
                msEncrypt.Write(iv, 0, iv.Length);
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                }
                // The buffer is read only after the writer and crypto stream are disposed, because
                // disposing flushes the final padded block; MemoryStream.ToArray still works on a
                // closed stream.
                return Convert.ToBase64String(msEncrypt.ToArray());
            }
        }
    }

    public static string DecryptToJson(string base64Text)
    {
        try
        {
            byte[] fullCipher = Convert.FromBase64String(base64Text);
            
            // Anything under 17 bytes cannot hold both the 16-byte IV and any ciphertext; lengths
            // of 17 to 31 pass here but fail in decryption and reach the catch below.
            if (fullCipher.Length < 17)
            {
                throw new Exception("Invalid AES payload length");
            }

            byte[] iv = new byte[16];
            Array.Copy(fullCipher, 0, iv, 0, 16);
            byte[] cipherText = new byte[fullCipher.Length - 16];
            Array.Copy(fullCipher, 16, cipherText, 0, cipherText.Length);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = KeyBytes;
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }
        catch (Exception ex)
        {
            // Bad Base64, a short payload and bad padding all return null, so callers must check
            // for null.
            Debug.LogError("[AESCrypto] Decryption Failed: " + ex.Message);
            return null;
        }
    }

    
}
