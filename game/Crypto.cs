/*
 * Derives 32-byte keys with SHA-256 or HMAC-SHA256, and encrypts strings with Rijndael in CBC mode
 * using PKCS7 padding. Encrypt writes a fresh random 16-byte IV ahead of the ciphertext, and
 * Decrypt reads those 16 bytes back as its IV, so the two are used as a pair. AppKey hashes the
 * reversed application identifier.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public static class CryptoStringExtensions
{
    /// <summary>
    /// Copies characters from end to start, so "abc" becomes "cba".
    /// </summary>
    public static string Reversed(this string str) {
        Int32 length = str.Length;
        
        Char[] charArray = new Char[length];
        
        for(Int32 i = 0; i < length; ++i)
            charArray[i] = str[length - i - 1];
        
        return new String(charArray);
    }
}

public static class Crypto
{	
	public static byte[] AppKey {
		get {
			string key = UnityEngine.Application.identifier;
			return CalculateKey(key.Reversed());
		}
	}
	
	public static string BytesToString(byte[] bytes) {
		// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} becomes "0aff".
		return String.Concat(Array.ConvertAll(bytes, x => x.ToString("x2")));
	}
	
	// Can be an ASCII string or whatever
	public static byte[] CalculateKey(string password) {
		// ASCIIEncoding replaces any non-ASCII character with '?', so different passwords that
		// differ only in those characters give the same key.
		return CalculateKey((new ASCIIEncoding()).GetBytes(password));
	}
    
    // Can be any random string, e.g. AppKey
	public static byte[] CalculateKey(byte[] password) {
		using (SHA256 mySHA256 = SHA256.Create()) {
            return mySHA256.ComputeHash(password);
        }
    }
    
    public static byte[] CalculateMessageKey(byte[] key, byte[] message) {
        using (var hmac = new HMACSHA256(key)) {
            return hmac.ComputeHash(message);
        }
    }
    
    public static byte[] Encrypt(byte[] key, string data) {
        using (var stream = new MemoryStream()) {
            Encrypt(key, data, stream);
            return stream.ToArray();
        }
    }
    
    public static void Encrypt(byte[] key, string data, Stream result) {
        using (var rm = new RijndaelManaged()) {
            rm.Key = key;
            // A new IV on every call means the same key and data produce different output each
            // time.
            rm.GenerateIV();
            rm.Mode = CipherMode.CBC;
            rm.Padding = PaddingMode.PKCS7;

            using (var encryptor = rm.CreateEncryptor(rm.Key, rm.IV)) {
                // Write IV into output
                result.Write(rm.IV, 0, 16);
                // Disposing the writer flushes the final padded block, and the CryptoStream by
                // default closes the result stream too. MemoryStream.ToArray still works after
                // close, which the overload above relies on.
                using (var cs = new CryptoStream(result, encryptor, CryptoStreamMode.Write))
                using (var sw = new StreamWriter(cs)) {
                    sw.Write(data);
                }
            }
        }
    }

    public static string Decrypt(byte[] key, byte[] data) {
        using (var stream = new MemoryStream(data, 0, data.Length, false)) {
            return Decrypt(key, stream);
        }
    }
    
    public static string Decrypt(byte[] key, Stream data) {
        string plainTextResult;
        // Read IV
        byte[] iv = new byte[16];
        // Reads the first 16 bytes as the IV, which leaves the stream positioned at the ciphertext
        // for the CryptoStream below.
        data.Read(iv, 0, iv.Length);

        using (var rm = new RijndaelManaged()) {
            rm.Key = key;
            rm.IV = iv;
            rm.Mode = CipherMode.CBC;
            rm.Padding = PaddingMode.PKCS7;

            using (var decryptor = rm.CreateDecryptor(rm.Key, rm.IV )) {
                using (var cs = new CryptoStream(data, decryptor, CryptoStreamMode.Read))
                using (var sw = new StreamReader(cs)) {
                    plainTextResult = sw.ReadToEnd();
                }
            }
        }
        return plainTextResult;
    }
}
