/*
 * Converts strings to and from SecureString and encrypts them in two ways. EncryptString and
 * DecryptString use Windows DPAPI bound to the current user with a fixed entropy and store the
 * result as Base64. EncryptStringAes and DecryptStringAes derive an AES key from a shared secret
 * with PBKDF2, salted with the same entropy bytes. They emit Base64 of a 4-byte IV length, the IV,
 * then the ciphertext, and decryption reads that layout back in the same order.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace RENNOTIX.Tools.Base
{
    public static class StringUtils
    {
        public static SecureString ToSecureString(this string value)
        {
            if(value == null)
                throw new ArgumentNullException("value");

            var result = new SecureString();

            foreach (var ch in value) 
                result.AppendChar(ch);

            return result;
        }

        public static string FromSecureString(this SecureString value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            var valuePtr = IntPtr.Zero;

            try
            {
                // The text is copied into unmanaged memory and read into a managed string, and the
                // buffer is zeroed before it is freed in finally.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);

                return Marshal.PtrToStringUni(valuePtr);
            }
            finally 
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Serves both as the DPAPI entropy and as the PBKDF2 salt, so changing it makes every
        /// existing encrypted value unreadable.
        /// </summary>
        private static readonly byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        public static string EncryptString(this SecureString input)
        {
            if(input == null)
                return null;

            var cleartext = Encoding.Unicode.GetBytes(input.FromSecureString());
            // Only the same Windows user can Unprotect this; other users get a
            // CryptographicException.
            var encrypteddata = ProtectedData.Protect(cleartext, entropy, DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(encrypteddata);
        }

        public static SecureString DecryptString(this string encryptedData)
        {
            if (encryptedData == null)
                return null;

            // An empty input gives an empty SecureString without calling Base64 decoding or DPAPI.
            if(string.IsNullOrEmpty(encryptedData))
                return new SecureString();

            var encryptedbytes = Convert.FromBase64String(encryptedData);
            var cleartext = ProtectedData.Unprotect(encryptedbytes, entropy, DataProtectionScope.CurrentUser);

            return Encoding.Unicode.GetString(cleartext).ToSecureString();
        }

        public static string EncryptStringAes(string plainText, string sharedSecret)
        {
            // An empty plain text is rejected too, with ArgumentNullException.
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");

            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            RijndaelManaged outerManaged = null;
            try
            {
                var derivedPassword = new Rfc2898DeriveBytes(sharedSecret, entropy);

                var managed = new RijndaelManaged();
                outerManaged = managed;
                // KeySize is in bits, so the default 256 takes 32 bytes from PBKDF2. The IV is not
                // derived; RijndaelManaged generates a random one, which is why it is written in
                // front of the ciphertext.
                managed.Key = derivedPassword.GetBytes(managed.KeySize/8);

                var encryptor = managed.CreateEncryptor(managed.Key, managed.IV);
                using(var memoryStream = new MemoryStream())
                {
                    // The length prefix is BitConverter's 4 bytes holding 16 for the default
                    // 128-bit block, and ReadByteArray reads it back.
                    memoryStream.Write(BitConverter.GetBytes(managed.IV.Length), 0, 4);
                    memoryStream.Write(managed.IV, 0, managed.IV.Length);
                    using(var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using(StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }
                    }

                    // Disposing the writer closes the CryptoStream, which flushes the final padded
                    // block; ToArray still works on the closed MemoryStream.
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            finally
            {
                // Clear releases the key material even when encryption throws.
                if (outerManaged != null)
                    outerManaged.Clear();
            }
        }

        public static string DecryptStringAes(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");

            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            RijndaelManaged outerManaged = null;
            string str;
            try
            {
                var derivedPassword = new Rfc2898DeriveBytes(sharedSecret, entropy);
                using(var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    var managed = new RijndaelManaged();
                    outerManaged = managed;
                    managed.Key = derivedPassword.GetBytes(managed.KeySize/8);
                    // Reading the IV advances the stream to the first ciphertext byte, which is
                    // where the CryptoStream starts.
                    managed.IV = ReadByteArray(memoryStream);
                    var decryptor = managed.CreateDecryptor(managed.Key, managed.IV);
                    using(var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var streamReader = new StreamReader(cryptoStream))
                        {
                            str = streamReader.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                if (outerManaged != null) 
                    outerManaged.Clear();
            }

            return str;
        }

        private static byte[] ReadByteArray(Stream s)
        {
            var rawLength = new byte[4];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
                throw new SystemException("Stream did not contain properly formatted byte array");
            // A prefix of 16 allocates 16 bytes; a stream shorter than the prefix or than the
            // announced length raises SystemException.
            var buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
                throw new SystemException("Did not read byte array properly");
            return buffer;
        }
    }
}
