// Stand-in for Mono.Android: Java.Security (key store, message digests, secure random) and Javax.Crypto key generation.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
        byte[] GetEncoded();
    }

    /// <summary>A key store of the given type; "AndroidKeyStore" and the default type are both kept in memory.</summary>
    public class KeyStore : Java.Lang.Object
    {
        KeyStore(string type)
        {
            Type = type;
        }

        public string Type { get; }
        public bool IsLoaded { get; private set; }

        public static string DefaultType => "BKS";

        public static KeyStore GetInstance(string type) => new KeyStore(type);

        /// <summary>
        /// Ignores the stream and the password and only marks the store loaded, so a wrong password
        /// never fails here as it would in Java.
        /// </summary>
        public void Load(Stream stream, char[] password) => IsLoaded = true;

        public class PasswordProtection : Java.Lang.Object
        {
            public PasswordProtection(char[] password)
            {
                Password = password;
            }

            public char[] Password { get; }
        }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException(string message)
            : base(message)
        {
        }
    }

    public class NoSuchProviderException : GeneralSecurityException
    {
        public NoSuchProviderException(string message)
            : base(message)
        {
        }
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A message digest (MD5, SHA-1, SHA-256, SHA-384, SHA-512) over System.Security.Cryptography.</summary>
    public class MessageDigest : Java.Lang.Object
    {
        readonly IncrementalHash hash;

        MessageDigest(HashAlgorithmName name)
        {
            hash = IncrementalHash.CreateHash(name);
        }

        public static MessageDigest GetInstance(string algorithm)
        {
            switch (algorithm?.ToUpperInvariant().Replace("-", ""))
            {
                case "MD5": return new MessageDigest(HashAlgorithmName.MD5);
                case "SHA": case "SHA1": return new MessageDigest(HashAlgorithmName.SHA1);
                case "SHA256": return new MessageDigest(HashAlgorithmName.SHA256);
                case "SHA384": return new MessageDigest(HashAlgorithmName.SHA384);
                case "SHA512": return new MessageDigest(HashAlgorithmName.SHA512);
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public virtual void Update(byte[] input) => hash.AppendData(input);

        public virtual byte[] Digest() => hash.GetHashAndReset();

        public virtual byte[] Digest(byte[] input)
        {
            Update(input);
            return Digest();
        }
    }

    public class SecureRandom : Java.Util.Random
    {
        public virtual void NextBytes(byte[] bytes) => RandomNumberGenerator.Fill(bytes);
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : Java.Security.IKey
    {
    }

    /// <summary>Generates symmetric keys (AES, HmacSHA256) from secure random bytes.</summary>
    public class KeyGenerator : Java.Lang.Object
    {
        readonly string algorithm;
        int keySize = 256;

        KeyGenerator(string algorithm)
        {
            this.algorithm = algorithm;
        }

        public static KeyGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);

        /// <summary>The named provider must be one the device has (AndroidOpenSSL, BC, AndroidKeyStore), as on Android.</summary>
        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            if (provider != null && provider != "AndroidOpenSSL" && provider != "BC" && provider != "AndroidKeyStore")
                throw new Java.Security.NoSuchProviderException("no such provider: " + provider);
            switch (algorithm?.ToUpperInvariant())
            {
                case "AES": case "HMACSHA256": case "DESEDE": return new KeyGenerator(algorithm);
                default: throw new Java.Security.NoSuchAlgorithmException(algorithm + " KeyGenerator not available");
            }
        }

        /// <summary>
        /// Stores the size without a check and ignores random; Java's AES generator rejects sizes
        /// other than 128, 192 and 256, but here any size becomes keysize / 8 random bytes, so 100
        /// gives 12.
        /// </summary>
        public void Init(int keysize, Java.Security.SecureRandom random) => keySize = keysize;

        public ISecretKey GenerateKey()
        {
            byte[] key = new byte[keySize / 8];
            RandomNumberGenerator.Fill(key);
            return new SecretKey(algorithm, key);
        }

        sealed class SecretKey : Java.Lang.Object, ISecretKey
        {
            readonly byte[] key;

            public SecretKey(string algorithm, byte[] key)
            {
                Algorithm = algorithm;
                this.key = key;
            }

            public string Algorithm { get; }

            public byte[] GetEncoded() => (byte[])key.Clone();
        }
    }
}
