/*
 * Wraps the RSA and AES primitives the licence code uses. RSA keys travel as .NET XML key strings
 * and signatures as Base64 over the UTF-8 bytes of a string, while AES turns UTF-8 text into bytes
 * and back with a key and IV supplied by the caller.
 */
using System.Security.Cryptography;
using System.Text;

namespace Once.UserBase;

public class Crypto
{
    public static (string, string) GenerateKeys()
    {
        RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(4096);
        // Returns a new 4096-bit key pair as (public-only XML, full private XML); the first string
        // feeds VerifyData and the second feeds SignData.
        return (RSA.ToXmlString(false), RSA.ToXmlString(true));
    }


    public static string SignData(string data, string privateKey)
    {
        using RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(privateKey);
        byte[] dataBytes = Encoding.UTF8.GetBytes(data);
        // Uses SHA-256 with PKCS#1 v1.5 padding; VerifyData must use the same pair, or every check
        // fails.
        byte[] signedBytes = rsa.SignData(dataBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return Convert.ToBase64String(signedBytes);
    }

    public static bool VerifyData(string data, string signature, string publicKey)
    {
        using RSACryptoServiceProvider rsa2 = new RSACryptoServiceProvider();
        rsa2.FromXmlString(publicKey);
        byte[] dataBytes = Encoding.UTF8.GetBytes(data);
        // A signature that is not valid Base64 throws FormatException here instead of returning
        // false.
        byte[] signedBytes = Convert.FromBase64String(signature);
        return rsa2.VerifyData(dataBytes, signedBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    public static byte[] Encrypt(string plainText, byte[] key, byte[] iv)
    {
        using Aes aesAlg = Aes.Create();
        aesAlg.Key = key;
        aesAlg.IV = iv;

        var encryptor = aesAlg.CreateEncryptor();
        byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        return encryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
    }

    public static string Decrypt(byte[] cipherText, byte[] key, byte[] iv)
    {
        using Aes aesAlg = Aes.Create();
        aesAlg.Key = key;
        aesAlg.IV = iv;

        var decryptor = aesAlg.CreateDecryptor();
        byte[] plainTextBytes = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
        return Encoding.UTF8.GetString(plainTextBytes);
    }
}
