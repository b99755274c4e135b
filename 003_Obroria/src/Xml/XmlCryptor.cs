/*
 * Stores an XDocument as its text, Deflate-compressed and then Rijndael-encrypted with a key and
 * IV decoded from static Base64 strings. Decrypt reverses these steps. Each Encrypt overload
 * stacks StreamWriter, DeflateStream, CryptoStream and the target stream, so disposal runs from
 * the writer outward. This flushes the compressor before the crypto stream writes its final padded
 * block. Disposing the CryptoStream also closes the stream passed to the Stream overload. Both
 * directions must use the same Key and Iv, or reading fails.
 */
using System;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;

namespace Obroria.Xml
{
    /// <summary>
    /// Encrypts and decrypts the document.
    /// </summary>
    public static class XmlCryptor
    {
        /// <summary>
        /// The symmetric key.
        /// </summary>
        private static string Key = "BASE64_KEY_PLACEHOLDER";

        /// <summary>
        /// The initialization vector.
        /// </summary>
        private static string Iv = "BASE64_IV_PLACEHOLDER";

        /// <summary>
        /// Encrypts a document with a static key.
        /// </summary>
        /// <param name="document">Document.</param>
        /// <param name="filename">Filename.</param> 
        public static void Encrypt(XDocument document, string filename)
        {
            // http://msdn.microsoft.com/en-us/library/3dad0bw5
            using (var rijndael = Rijndael.Create())
            using (var cryptoTransform = rijndael.CreateEncryptor(Convert.FromBase64String(Key), Convert.FromBase64String(Iv)))
            using (var fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
            using (var cryptoStream = new System.Security.Cryptography.CryptoStream(fileStream, cryptoTransform, System.Security.Cryptography.CryptoStreamMode.Write))
            using (var deflateStream = new System.IO.Compression.DeflateStream(cryptoStream, System.IO.Compression.CompressionMode.Compress))
            using (System.IO.StreamWriter sr = new System.IO.StreamWriter(deflateStream))
                sr.Write(document.ToString());
        }

        /// <summary>
        /// Encrypts a document with a specific stream.
        /// </summary>
        /// <param name="document">Document.</param>
        /// <param name="stream">Stream.</param>
        public static void Encrypt(XDocument document, Stream stream)
        {
            // http://msdn.microsoft.com/en-us/library/3dad0bw5
            using (var rijndael = Rijndael.Create())
            using (var cryptoTransform = rijndael.CreateEncryptor(Convert.FromBase64String(Key), Convert.FromBase64String(Iv)))
            using (var cryptoStream = new System.Security.Cryptography.CryptoStream(stream, cryptoTransform, System.Security.Cryptography.CryptoStreamMode.Write))
            using (var deflateStream = new System.IO.Compression.DeflateStream(cryptoStream, System.IO.Compression.CompressionMode.Compress))
            using (System.IO.StreamWriter sr = new System.IO.StreamWriter(deflateStream))
                sr.Write(document.ToString());
        }

        /// <summary>
        /// Decrypts the document.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <returns>A XDocument that contains original XML.</returns>
        public static XDocument Decrypt(string filename)
        {
            // http://msdn.microsoft.com/en-us/library/3dad0bw5
            try
            {
                // Each stage wraps the one before it, so data flows file → decryption →
                // decompression → text, the reverse of Encrypt's write chain.
                using (var rijndael = Rijndael.Create())
                using (var cryptoTransform = rijndael.CreateDecryptor(Convert.FromBase64String(Key), Convert.FromBase64String(Iv)))
                using (var fileStream = System.IO.File.OpenRead(filename))
                using (var cryptoStream = new System.Security.Cryptography.CryptoStream(fileStream, cryptoTransform, System.Security.Cryptography.CryptoStreamMode.Read))
                using (var deflateStream = new System.IO.Compression.DeflateStream(cryptoStream, System.IO.Compression.CompressionMode.Decompress))
                using (var sr = new System.IO.StreamReader(deflateStream))
                {
                    // Reads the whole decompressed text into memory. StreamReader's default UTF-8
                    // decoding matches StreamWriter's default encoding on the write side.
                    string text = sr.ReadToEnd();
                    // Throws XmlException if the recovered text is not well-formed XML.
                    return XDocument.Parse(text);
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                // An IndexOutOfRangeException from anywhere in the chain is reported as a
                // CryptographicException without the original as its inner exception. All other
                // exceptions pass through unchanged.
                throw new CryptographicException();
            }
        }

    }
}
