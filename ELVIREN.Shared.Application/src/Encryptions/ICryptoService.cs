/*
 * Contract to encrypt and decrypt strings and to generate a key as a string pair.
 */
using System.Collections.Generic;

namespace ELVIREN.Shared.Application.Encryptions
{
    public interface ICryptoService
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
        KeyValuePair<string, string> GenerateKey();
    }
}
