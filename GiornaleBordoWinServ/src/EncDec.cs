/*
 * Rijndael encryption helpers: the Key/IV overloads do the work through a CryptoStream over a
 * MemoryStream or a file, and the password overloads first derive a 32-byte key and a 16-byte IV
 * with PasswordDeriveBytes, using the same salt bytes everywhere. Data decrypts only with the same
 * password and the matching overload, because the key derivation and the string encoding must line
 * up on both sides.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GiornaleBordoWinServ
{
    public class EncDec
    {
        // encryption data with AES
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create();
            // A 32-byte key gives 256-bit Rijndael, and the IV must be 16 bytes to match the
            // default 128-bit block.
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Close flushes the final padded block into ms, so reading ms before this would lose
            // that block.
            cs.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Encrypt data with AES
        /// </summary>
        /// <param name="clearText"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static string Encrypt(string clearText, string Password)
        {
            // Unicode is UTF-16, two bytes per character; for example "ab" gives 4 bytes, padded
            // to one 16-byte block, which Base64 turns into 24 characters.
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            // The key must be requested before the IV: the IV is the 16 derived bytes that follow
            // the first 32, so swapping the two calls breaks decryption of existing data.
            return Convert.ToBase64String(
               Encrypt(clearBytes,
                       pdb.GetBytes(32), pdb.GetBytes(16)));
        }
        public static byte[] Encrypt(byte[] clearData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }
        // Decryption
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Close removes the padding from the last block, and a wrong password or damaged input
            // can throw a CryptographicException here.
            cs.Close();
            return ms.ToArray();
        }
        public static string Decrypt(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            byte[] decryptedData = Decrypt(cipherBytes,
                                           pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }
        public static byte[] Decrypt(byte[] cipherData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        public static void Decrypt(string fileIn, string fileOut, string Password)
        {
            FileStream fsCrypt = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });

            System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create();
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);
            CryptoStream cs = new CryptoStream(fsOut, alg.CreateDecryptor(), CryptoStreamMode.Write);

            int buffersiz = 4096;
            byte[] buffer = new byte[buffersiz];
            int readBytes;
            do
            {
                // The last Read returns 0; that zero-length write is harmless and ends the loop.
                readBytes = fsCrypt.Read(buffer, 0, buffersiz);
                cs.Write(buffer, 0, readBytes);
            } while (readBytes != 0);
            // Closing the CryptoStream also closes fsOut beneath it.
            cs.Close();
            fsCrypt.Close();
        }
    }
}
