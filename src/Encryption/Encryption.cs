using System;
using System.Security.Cryptography;

namespace Encryption
{
    public enum EncryptionAlgorithm
    {
        Rijndael
    }

    /// <summary>
    /// Encrypts with the chosen algorithm. Key and IV are fitted to the algorithm's sizes: cut,
    /// or padded with zero bytes.
    /// </summary>
    public class Encryptor
    {
        private EncryptionAlgorithm algorithm;

        public byte[] IV;

        public Encryptor(EncryptionAlgorithm algorithm)
        {
            this.algorithm = algorithm;
        }

        public byte[] Encrypt(byte[] data, byte[] key)
        {
            using (SymmetricAlgorithm provider = Transformer.Create(algorithm, key, IV))
            using (ICryptoTransform transform = provider.CreateEncryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    /// <summary>
    /// Gives back what Encryptor took, given the same algorithm, key and IV.
    /// </summary>
    public class Decryptor
    {
        private EncryptionAlgorithm algorithm;

        public byte[] IV;

        public Decryptor(EncryptionAlgorithm algorithm)
        {
            this.algorithm = algorithm;
        }

        public byte[] Decrypt(byte[] data, byte[] key)
        {
            using (SymmetricAlgorithm provider = Transformer.Create(algorithm, key, IV))
            using (ICryptoTransform transform = provider.CreateDecryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    internal class Transformer
    {
        internal static SymmetricAlgorithm Create(EncryptionAlgorithm algorithm, byte[] key, byte[] iv)
        {
            // Rijndael is the only algorithm in the enum.
            SymmetricAlgorithm provider = Rijndael.Create();
            provider.Key = fit(key, key.Length <= 16 ? 16 : key.Length <= 24 ? 24 : 32);
            provider.IV = fit(iv, provider.BlockSize / 8);
            return provider;
        }

        private static byte[] fit(byte[] value, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(value, result, Math.Min(value.Length, length));
            return result;
        }
    }
}
