/*
 * Encrypts and decrypts strings with a Rijndael key derived from a password, and turns the
 * ciphertext into printable text. StringEncrypt hashes the assembly name joined to the caller's
 * key with SHA-256, encrypts the UTF-16 bytes of the text under a fresh random IV, prepends the
 * 16-byte IV and passes the result to BytesToASCII. StringDecrypt reverses each step with
 * ASCIIToBytes and ReadFully. The WithCheck pair wraps these with a fixed marker at the start of
 * the plaintext, so a wrong key or damaged input comes back as an empty string.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Saver
{
    public static class StringEncrypter
    {
        /// <summary>
        /// Mixed into every key before hashing, so the same password gives different keys in
        /// assemblies with different names.
        /// </summary>
        private static readonly string KeyPrefix = typeof(StringEncrypter).Assembly.GetName().Name;
        private static readonly string EncodedPrefix = "{StringEncrypter.v1}:";

        public static string StringEncryptWithCheck(string plainText, string Key)
        {
            // Rejecting text that already starts with the marker keeps StringDecryptWithCheck from
            // stripping a marker that belonged to the caller's data.
            if (plainText.StartsWith(EncodedPrefix))
			{
                throw new ArgumentException(string.Format("Encrypted text cannot beging with the reserved phrase \"{0}\".", EncodedPrefix));
			}

            return StringEncrypt(EncodedPrefix + plainText, Key);
        }


        /// <summary>
        /// Returns the empty string both when decryption fails and when the decrypted text lacks
        /// the marker, so callers cannot tell a wrong key from damaged input.
        /// </summary>
        public static string StringDecryptWithCheck(string AsciiEncryptedText, string Key)
        {
            string Prefixed = StringDecrypt(AsciiEncryptedText, Key);
            if (Prefixed.StartsWith(EncodedPrefix))
            {
                Prefixed = Prefixed.Remove(0, EncodedPrefix.Length);
            }
            else
            {
                Prefixed = string.Empty;
            }

            return Prefixed;
        }


        public static string StringEncrypt(string plainText, string Key)
        {
            Key = KeyPrefix + Key;
 
            var RMCrypto = new RijndaelManaged();
            byte[] ToBeHashed = Encoding.UTF8.GetBytes(Key);
            var HashInst = new SHA256Managed();
            // SHA-256 yields 32 bytes, so the Rijndael instance runs with a 256-bit key; its
            // default 128-bit block gives the 16-byte IV that the fixed offsets below depend on.
            RMCrypto.Key = HashInst.ComputeHash(ToBeHashed);
            RMCrypto.GenerateIV();
            ICryptoTransform encryptor = RMCrypto.CreateEncryptor(RMCrypto.Key, RMCrypto.IV);

            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
            byte[] PlainBytes = Encoding.Unicode.GetBytes(plainText);
            csEncrypt.Write(PlainBytes, 0, PlainBytes.Length);
            csEncrypt.FlushFinalBlock();

            byte[] EncryptedBytes = msEncrypt.ToArray();
            byte[] IVandEncryptedBytes = new byte[EncryptedBytes.Length + 16];
            RMCrypto.IV.CopyTo(IVandEncryptedBytes, 0);
            EncryptedBytes.CopyTo(IVandEncryptedBytes, 16);


            try
            {
                RMCrypto.Dispose();
            }
            catch { ; }

            try
            {
                HashInst.Dispose();
            }
            catch { ; }

            try
            {
                msEncrypt.Dispose();
            }
            catch { ; }

            try
            {
                csEncrypt.Dispose();
            }
            catch { ; }

            try
            {
                encryptor.Dispose();
            }
            catch { ; }

            return BytesToASCII(IVandEncryptedBytes);
        }


        public static string StringDecrypt(string AsciiEncryptedText, string Key)
        {
            if (string.IsNullOrEmpty(AsciiEncryptedText)) return "";
            Key = KeyPrefix + Key;

            // Any failure is caught below and yields the empty string. This includes input shorter
            // than the 16-byte IV, which makes the array size negative, bad padding from a wrong
            // key, and an unparsable encoding.
            try
            {
                byte[] EncBytesRAW = ASCIIToBytes(AsciiEncryptedText);

                var RMCrypto = new RijndaelManaged();

                byte[] IV = new byte[16];
                byte[] Encoded = new byte[EncBytesRAW.Length - 16];

                Array.Copy(EncBytesRAW, 0, IV, 0, 16);
                Array.Copy(EncBytesRAW, 16, Encoded, 0, Encoded.Length);

                byte[] ToBeHashed = Encoding.UTF8.GetBytes(Key);
                var HashInst = new SHA256Managed();
                RMCrypto.Key = HashInst.ComputeHash(ToBeHashed);

                ICryptoTransform decryptor = RMCrypto.CreateDecryptor(RMCrypto.Key, IV);

                //Cration of memory stream from the bytes.
                var msDecrypt = new MemoryStream(Encoded);
                var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

                // The ciphertext length is a sufficient starting size because PKCS7 padding, the
                // default, makes the plaintext shorter than it.
                byte[] ResOfBytes = ReadFully(csDecrypt, Encoded.Length);

                try
                {
                    decryptor.Dispose();
                }
                catch { ; }
                try
                {
                    RMCrypto.Dispose();
                }
                catch { ; }
                try
                {
                    HashInst.Dispose();
                }
                catch { ; }
                try
                {
                    msDecrypt.Dispose();
                }
                catch { ; }
                try
                {
                    csDecrypt.Dispose();
                }
                catch { ; }



                return Encoding.Unicode.GetString(ResOfBytes);
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// Reads a stream to its end into an array trimmed to the bytes actually read. When the
        /// buffer fills, one extra byte is probed; if the stream goes on, the buffer doubles and
        /// that byte is kept. Example: with initialLength 16 and 20 bytes available, it reads 16,
        /// probes the 17th, grows to 32, reads 3 more, then returns a 20-byte copy.
        /// </summary>
        private static byte[] ReadFully(Stream stream, int initialLength)
        {
            try
            {
                // If we've been passed an unhelpful initial length, just
                // use 32K.
                if (initialLength < 1)
                {
                    initialLength = 32768;
                }

                byte[] buffer = new byte[initialLength];
                int read = 0;

                int chunk;
                while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += chunk;

                    // If we've reached the end of our buffer, check to see if there's
                    // any more information
                    if (read == buffer.Length)
                    {
                        int nextByte = stream.ReadByte();

                        // End of stream? If so, we're done
                        if (nextByte == -1)
                        {
                            return buffer;
                        }

                        // Nope. Resize the buffer, put in the byte we've just
                        // read, and continue
                        byte[] newBuffer = new byte[buffer.Length * 2];
                        Array.Copy(buffer, newBuffer, buffer.Length);
                        newBuffer[read] = (byte)nextByte;
                        buffer = newBuffer;
                        read++;
                    }
                }
                // Buffer is now too big. Shrink it.
                byte[] ret = new byte[read];
                Array.Copy(buffer, ret, read);
                return ret;
            }
            catch (Exception ex)
            {
                // Any read failure, including a CryptographicException from bad padding, is
                // rethrown as a plain Exception whose message holds the original's text.
                throw new Exception("Error in Read Fully. " + ex.ToString());
            }

        }


        /// <summary>
        /// Writes each byte as three decimal digits. It then replaces every occurrence of the
        /// decimal text 97–122 with the matching lowercase letter, and afterwards 65–90 with the
        /// matching uppercase letter, across the whole digit string. Example: bytes {97, 5} give
        /// "097005", and "97" becomes "a", producing "0a005".
        /// </summary>
        private static string BytesToASCII(byte[] bIn)
        {
            try
            {
                var sb = new StringBuilder();
                foreach (var b in bIn) 
                {
                    sb.Append(b.ToString().PadLeft(3, '0')); 
                }

                string ret = sb.ToString();
                
                for (int i = 97; i <= 122; i++) { ret = ret.Replace(i.ToString(), ((char)i).ToString()); }
                for (int i = 65; i <= 90;  i++) { ret = ret.Replace(i.ToString(), ((char)i).ToString()); }

                return ret;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in BytesToASCII. " + ex.ToString());
            }
        }




        /// <summary>
        /// Undoes BytesToASCII by turning letters back into their decimal codes, uppercase first
        /// and lowercase second, then parsing every three digits as one byte. Example: "0a005"
        /// becomes "097005", giving bytes {97, 5}. A digit count not divisible by three makes
        /// Substring throw, which surfaces as an Exception caught by StringDecrypt.
        /// </summary>
        private static byte[] ASCIIToBytes(string sIn)
        {

            try
            {
                for (int i = 90; i >= 65;  i--) { sIn = sIn.Replace(((char)i).ToString(), i.ToString()); }
                for (int i = 122; i >= 97; i--) { sIn = sIn.Replace(((char)i).ToString(), i.ToString()); }

                int inLen = sIn.Length;

                var ret = new List<byte>();
                for (int i = 0; i < inLen; i += 3)
                {
                    ret.Add(byte.Parse(sIn.Substring(i, 3)));
                }

                return ret.ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error in ASCIIToBytes. " + ex.ToString());
            }

        }

    }
}
