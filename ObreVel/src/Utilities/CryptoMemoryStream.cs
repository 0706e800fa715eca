/*
 * Static helpers that encrypt or decrypt whole streams with the platform's default symmetric
 * algorithm, returning false when any step inside their try fails. The password overloads derive
 * key and IV from the password and the fixed SaltPlaceholder bytes; the other DecryptStream takes
 * key and IV directly. Each encrypt and decrypt method empties the output stream first and writes
 * through a CryptoStream layered on it.
 */
using System.IO;
using System.Security.Cryptography;

using ObreVel.Managers;

namespace ObreVel.Utilities
{
    public static class CryptoMemoryStream
    {
        private static readonly byte[] SaltPlaceholder = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

        public static void CopyStream(Stream source, Stream target)
        {
            byte[] buffer = new byte[4096];
            int readLength = 0;
            while ((readLength = source.Read(buffer, 0, 4096)) > 0)
            {
                target.Write(buffer, 0, readLength);
            }

            // Only seekable targets are rewound; a CryptoStream target cannot seek, so encryption
            // leaves the output where writing ended.
            if (target.CanSeek)
                target.Position = 0;
        }

        public static bool EncryptStream(Stream inStream, Stream outStream, string Password)
        {
            outStream.SetLength(0);

            // The same password and salt yield the same bytes: the first 16 become the key and the
            // next 16 the IV, so DecryptStream with this password reverses EncryptStream.
            PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(Password, SaltPlaceholder);

            SymmetricAlgorithm cipher = SymmetricAlgorithm.Create();
            cipher.Key = deriveBytes.GetBytes(16);
            cipher.IV = deriveBytes.GetBytes(16);

            try
            {
                CryptoStream crStream = new CryptoStream(outStream, cipher.CreateEncryptor(), CryptoStreamMode.Write);

                CopyStream(inStream, crStream);
                // FlushFinalBlock writes the last padded block without closing crStream, which
                // would also close outStream.
                crStream.FlushFinalBlock();

                return true;
            }
            catch { }

            return false;
        }        

        public static bool DecryptStream(Stream inStream, Stream outStream, byte[] rijnKey, byte[] rijnIV)
        {
            // The output is truncated first, so on failure it may hold partial data while the
            // method returns false.
            outStream.SetLength(0);

            SymmetricAlgorithm cipher = SymmetricAlgorithm.Create();

            try
            {
                CryptoStream crStream = new CryptoStream(outStream, cipher.CreateDecryptor(rijnKey, rijnIV), CryptoStreamMode.Write);
                // The whole input is read in one call sized by Length, so inStream must report its
                // length.
                byte[] data = new byte[inStream.Length];
                int readLength = inStream.Read(data, 0, (int)inStream.Length);
                crStream.Write(data, 0, readLength);

                crStream.FlushFinalBlock();
                return true;
            }
            catch { }

            return false;
        }

        public static bool DecryptStream(Stream inStream, Stream outStream, string Password)
        {
            outStream.SetLength(0);

            PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(Password, SaltPlaceholder);

            SymmetricAlgorithm cipher = SymmetricAlgorithm.Create();
            cipher.Key = deriveBytes.GetBytes(16);
            cipher.IV = deriveBytes.GetBytes(16);

            try
            {
                CryptoStream crStream = new CryptoStream(outStream, cipher.CreateDecryptor(), CryptoStreamMode.Write);
                byte[] data = new byte[inStream.Length];
                int readLength = inStream.Read(data, 0, (int)inStream.Length);
                crStream.Write(data, 0, readLength);

                crStream.FlushFinalBlock();
                return true;

            }
            catch { }
            return false;
        }

    }
}
