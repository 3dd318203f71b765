using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;
using ELVIREN.Shared.Application.Encryptions;

namespace ELVIREN.Shared.Infrastructure.Encryptions;

/// <summary>
/// AES (CBC, PKCS7) with the key and IV read as base64 from "Crypto:Key" and "Crypto:IV".
/// </summary>
public class AesCryptoService(IConfiguration configuration) : ICryptoService
{
    private readonly byte[] _key = Convert.FromBase64String(configuration["Crypto:Key"]!);
    private readonly byte[] _iv = Convert.FromBase64String(configuration["Crypto:IV"]!);

    public string Encrypt(string plainText)
    {
        using var aes = CreateAes();
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), _iv));
    }

    public string Decrypt(string cipherText)
    {
        using var aes = CreateAes();
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipherText), _iv));
    }

    /// <summary>
    /// A new random key and IV, as the base64 pair (key, IV).
    /// </summary>
    public KeyValuePair<string, string> GenerateKey()
    {
        using var aes = Aes.Create();
        return new KeyValuePair<string, string>(Convert.ToBase64String(aes.Key), Convert.ToBase64String(aes.IV));
    }

    private Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Key = _key;
        return aes;
    }
}
