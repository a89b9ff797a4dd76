// Replacement for the ZPlayerPrefs plug-in: PlayerPrefs values whose names and values are stored encrypted (AES) under a key
// made from the game's password and salt. A value is sealed with its name, so only what Set* stored under this key reads back.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class ZPlayerPrefs
{
    // A 16-byte initialisation vector written in Base64, at the front of each stored value.
    private const int VectorTextLength = 24;

    private static byte[] key;

    public static void Initialize(string password, string salt)
    {
        key = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32);
    }

    public static int GetInt(string key, int defaultValue = 0, bool secure = true)
    {
        int value;
        return int.TryParse(read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static string GetString(string key, string defaultValue = "", bool secure = true)
    {
        return read(key) ?? defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void SetString(string key, string value)
    {
        byte[] initializationVector = RandomNumberGenerator.GetBytes(16);
        using (Aes aes = cipher())
        {
            byte[] sealedValue = aes.EncryptCbc(Encoding.UTF8.GetBytes(key + "\n" + value), initializationVector);
            PlayerPrefs.SetString(storedName(key), Convert.ToBase64String(initializationVector) + Convert.ToBase64String(sealedValue));
        }
    }

    public static bool HasKey(string key)
    {
        return read(key) != null;
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(storedName(key));
    }

    private static Aes cipher()
    {
        Aes aes = Aes.Create();
        aes.Key = ZPlayerPrefs.key;
        return aes;
    }

    // The name is encrypted with a fixed vector, so the same name always finds the same entry.
    private static string storedName(string name)
    {
        using (Aes aes = cipher())
        {
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(name), new byte[16]));
        }
    }

    // The stored value, or null when there is none, or it was not sealed under this key and name.
    private static string read(string name)
    {
        string stored = PlayerPrefs.GetString(storedName(name), null);
        if (stored == null || stored.Length < VectorTextLength)
        {
            return null;
        }
        try
        {
            using (Aes aes = cipher())
            {
                string text = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(stored.Substring(VectorTextLength)), Convert.FromBase64String(stored.Substring(0, VectorTextLength))));
                return text.StartsWith(name + "\n", StringComparison.Ordinal) ? text.Substring(name.Length + 1) : null;
            }
        }
        catch (Exception exception) when (exception is FormatException || exception is CryptographicException)
        {
            return null;
        }
    }
}
