/*
 * Encrypts and decrypts byte arrays with AES under whichever key is set, choosing the 256-bit key
 * over the 128-bit one and passing data through unchanged when neither exists. Encrypt writes half
 * of a fresh random IV, then the encrypted length prefix and data, then the IV's other half.
 * Decrypt rebuilds the IV from both ends and reads the length back to size its output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Security
{
    /// <summary>
    /// Provides a mechanism to encrypt and decrypt data using AES.
    /// </summary>
    public sealed class Encrypter
    {
        /// <summary>
        /// With no keys, Default returns input unchanged until a keyed instance is assigned.
        /// </summary>
        private static Encrypter defaultInstance = new Encrypter(null, null);

        public Encrypter(byte[] aes256Key, byte[] aes128Key = null)
        {
            // Either key may be null, but a non-null key must be exactly 32 bytes for AES-256 or
            // 16 bytes for AES-128.
            if (aes256Key != null && aes256Key.Length != 32)
                throw new ArgumentException("Invalid key length: AES256 key must be 32 bytes long.");
            if (aes128Key != null && aes128Key.Length != 16)
                throw new ArgumentException("Invalid key length: AES128 key must be 16 bytes long.");

            this.Aes256Key = aes256Key;
            this.Aes128Key = aes128Key;
        }

        public EncryptionMode EncryptionMode
        {
            get
            {
                // When both keys are set, AES-256 wins, so the 128-bit key is then only reachable
                // through Decrypt with an explicit mode.
                if (Aes256Key == null)
                {
                    if (Aes128Key == null)
                        return EncryptionMode.None;
                    else
                        return EncryptionMode.Aes128;
                }
                else
                {
                    return EncryptionMode.Aes256;
                }
            }
        }
        public static Encrypter Default
        {
            get
            {
                return defaultInstance;
            }
            set
            {
                defaultInstance = value ?? throw new ArgumentNullException(nameof(value));
            }
        }

        private byte[] Aes256Key { get; }
        private byte[] Aes128Key { get; }

        public byte[] Encrypt(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var key = this.EncryptionMode switch
            {
                EncryptionMode.Aes128 => this.Aes128Key,
                EncryptionMode.Aes256 => this.Aes256Key,
                EncryptionMode.None => null,
                _ => throw new InvalidOperationException("Invalid encryption mode.")
            };

            // The input array itself is returned here, not a copy.
            if (key == null)
                return data;

            using var aes = Aes.Create();
            aes.Key = key;
            aes.Padding = PaddingMode.PKCS7;
            // A new IV on each call makes repeated encryptions of the same data differ.
            aes.GenerateIV();

            using var result = new MemoryStream();

            // use half of IV, so it is hidden within encrypted data
            result.Write(aes.IV, 0, 8);

            // Disposing the CryptoStream at the end of this block flushes the final padded block,
            // and result is still written to afterwards, so it is wrapped rather than passed in
            // directly.
            using (var transform = new CryptoStream(new UndisposableStream(result), aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                // The length sits inside the ciphertext so Decrypt can allocate the exact output
                // size despite PKCS7 padding.
                SlimBinaryFormatter.WriteLength(transform, data.Length);
                transform.Write(data, 0, data.Length);
            }

            // use other half of IV, written to end of stream
            result.Write(aes.IV, 8, 8);

            return result.ToArray();
        }
        
        public byte[] Decrypt(byte[] data)
        {
            return this.Decrypt(data, this.EncryptionMode);
        }
        /// <summary>
        /// Lets data written under the AES-128 key be read after an AES-256 key is configured; a
        /// mode whose key is missing throws instead of passing data through.
        /// </summary>
        public byte[] Decrypt(byte[] data, EncryptionMode mode)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var key = mode switch
            {
                EncryptionMode.Aes128 => this.Aes128Key ?? throw new InvalidOperationException("Cannot decrypt value; there is no legacy encryption key defined."),
                EncryptionMode.Aes256 => this.Aes256Key ?? throw new InvalidOperationException("Cannot decrypt value; there is no AES256 encryption key defined."),
                EncryptionMode.None => null,
                _ => throw new ArgumentOutOfRangeException(nameof(mode)),
            };
            
            if (key == null)
                return data;

            // first 8 bytes of IV are stored in first 8 bytes of data, next 8 bytes of IV are in last 8 bytes of data
            byte[] iv = new byte[16];
            // For a 48-byte input, IV bytes come from 0–7 and 40–47, and bytes 8–39 are the
            // ciphertext.
            Buffer.BlockCopy(data, 0, iv, 0, 8);
            Buffer.BlockCopy(data, data.Length - 8, iv, 8, 8);

            using (var ms = new MemoryStream(buffer: data, index: 8, count: data.Length - 16, writable: false))
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Padding = PaddingMode.PKCS7;
                using (var transform = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    byte[] result = new byte[SlimBinaryFormatter.ReadLength(transform)];

                    // Read may return fewer bytes than asked, so this loops until full; a zero
                    // read first means the data is shorter than its prefix claimed.
                    int pos = transform.Read(result, 0, result.Length);
                    while (pos < result.Length)
                    {
                        int read = transform.Read(result, pos, result.Length - pos);
                        if (read == 0)
                            throw new InvalidDataException("Cannot decrypt value; stream ended prematurely.");
                        pos += read;
                    }

                    return result;
                }
            }
        }
    }
}
