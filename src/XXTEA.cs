using System;
using System.Collections.Generic;

/// <summary>
/// XXTEA on 32-bit little-endian words. The plaintext length is stored as an extra last word, so
/// Decrypt can trim the padding.
/// </summary>
class XXTEA
{
    /// <summary>
    /// Encrypts a byte array using the XXTEA algorithm
    /// </summary>
    /// <param name="Data">Data to be encrypted</param>
    /// <param name="Key">Key to encrypt with</param>
    /// <returns>Encrypted byte array</returns>
    public static byte[] Encrypt(byte[] Data, byte[] Key)
    {
        // Empty input is returned unchanged, and no length word is added.
        if (Data.Length == 0)
        {
            return Data;
        }
        return ToByteArray(Encrypt(ToUInt32Array(Data, true), ToUInt32Array(Key, false)), false);
    }

    /// <summary>
    /// Decrypts a byte array using the XXTEA algorithm
    /// </summary>
    /// <param name="Data">Data to be decrypted</param>
    /// <param name="Key">Key to decrypt with</param>
    /// <returns>Decrypted byte array</returns>
    public static byte[] Decrypt(byte[] Data, byte[] Key)
    {
        if (Data.Length == 0)
        {
            return Data;
        }
        // Output length comes from the last decrypted word. With a wrong key, that length can be
        // out of range.
        return ToByteArray(Decrypt(ToUInt32Array(Data, false), ToUInt32Array(Key, false)), true);
    }

    /// <summary>
    /// Encryptes a UInt32 array using the XXTEA algorithm
    /// </summary>
    /// <param name="v">UInt32 array to be encrypted</param>
    /// <param name="k">Key to encrypt with. Length of k should be at least 4</param>
    /// <returns>Encrypted UInt32 array</returns>
    public static uint[] Encrypt(uint[] v, uint[] k)
    {
        int n = v.Length - 1;

        // One word is too short for XXTEA, so it is returned unencrypted. Because of the length
        // word this happens only for empty data, which is caught earlier.
        if (n < 1)
        {
            return v;
        }

        // Keys shorter than 16 bytes are zero-padded to 4 words. Bytes past 16 are ignored.
        if (k.Length < 4)
        {
            uint[] Key = new uint[4];

            k.CopyTo(Key, 0);
            k = Key;
        }

        uint z = v[n], y = v[0], sum = 0, e;
        uint DELTA = 0x9e3779b9;
        int p;
        // Round count. Example: 4 words gives 6 + 52/4 = 19 rounds.
        int q = 6 + 52 / (n + 1);

        while (q-- > 0)
        {
            sum = sum + DELTA;
            e = sum >> 2 & 3;
            for (p = 0; p < n; p++)
            {
                y = v[p + 1];
                z = v[p] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[p & 3 ^ e] ^ z);
            }
            y = v[0];
            z = v[n] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[p & 3 ^ e] ^ z);
        }

        return v;
    }

    /// <summary>
    /// Decryptes a UInt32 array using the XXTEA algorithm
    /// </summary>
    /// <param name="v">UInt32 array to be decrypted</param>
    /// <param name="k">Key to decrypt with</param>
    /// <returns>Decrypted UInt32 array</returns>
    public static uint[] Decrypt(uint[] v, uint[] k)
    {
        int n = v.Length - 1;

        if (n < 1)
        {
            return v;
        }

        if (k.Length < 4)
        {
            uint[] Key = new uint[4];

            k.CopyTo(Key, 0);
            k = Key;
        }
        uint z = v[n];
        uint y = v[0];
        uint e;
        uint DELTA = 0x9e3779b9;
        int p;
        int q = 6 + 52 / (n + 1);
        uint sum;
        // The final encryption sum. Example: 19 * 0x9e3779b9 wraps modulo 2^32. Subtracting DELTA
        // q times brings it back to exactly 0.
        sum = (uint)(q * DELTA);

        while (sum != 0)
        {
            e = sum >> 2 & 3;
            for (p = n; p > 0; p--)
            {
                z = v[p - 1];
                y = v[p] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[p & 3 ^ e] ^ z);
            }
            z = v[n];
            y = v[0] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[p & 3 ^ e] ^ z);
            sum = sum - DELTA;
        }

        return v;
    }

    /// <summary>
    /// Converts a byte array to a uint array
    /// </summary>
    /// <param name="Data">Byte array to be converted</param>
    /// <param name="IncludeLength">Should include length?</param>
    /// <returns>Converted UInt32 array</returns>
    private static uint[] ToUInt32Array(byte[] Data, bool IncludeLength)
    {
        // Rounds up to whole words. Example: 5 bytes gives 2 words, or 3 with the length word.
        int n = (((Data.Length & 3) == 0) ? (Data.Length >> 2) : ((Data.Length >> 2) + 1));
        uint[] result;

        if (IncludeLength)
        {
            result = new uint[n + 1];
            result[n] = (uint)Data.Length;
        }
        else
        {
            result = new uint[n];
        }

        n = Data.Length;
        for (int i = 0; i < n; ++i)
        {
            // Byte i goes into word i/4 at bit offset 8*(i%4), so the order is little-endian.
            result[i >> 2] |= (uint)Data[i] << ((i & 3) << 3);
        }
        return result;
    }

    /// <summary>
    /// Converts a uint array to bute array
    /// </summary>
    /// <param name="Data">UInt32 array to be converted</param>
    /// <param name="IncludeLength">Should include length?</param>
    /// <returns>Converted byte[] type</returns>
    private static byte[] ToByteArray(uint[] Data, bool IncludeLength)
    {
        int n;

        if (IncludeLength)
        {
            n = (int)Data[Data.Length - 1];
        }
        else
        {
            // Without the length word, every word gives 4 bytes, including padding.
            n = Data.Length << 2;
        }

        byte[] result = new byte[n];

        for (int i = 0; i < n; ++i)
        {
            result[i] = (byte)(Data[i >> 2] >> ((i & 3) << 3));
        }
        return result;
    }
}
