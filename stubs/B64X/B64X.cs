// Stands in for the published "Base64 XOR" snippet the game's savers use (global class B64X). It is the same
// plain scheme: Encrypt = Base64(UTF8(value) XOR UTF8(key) repeated), Decrypt the reverse. Decrypt throws
// FormatException on text that is not Base64, as Convert does.
using System;
using System.Text;

public static class B64X
{
    public static string Encrypt(string value, string key)
    {
        return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value), Encoding.UTF8.GetBytes(key)));
    }

    public static string Decrypt(string value, string key)
    {
        return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(value), Encoding.UTF8.GetBytes(key)));
    }

    private static byte[] Xor(byte[] data, byte[] key)
    {
        var result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
            result[i] = (byte)(data[i] ^ key[i % key.Length]);
        return result;
    }
}
