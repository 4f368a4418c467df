using System;
using System.Linq;
using System.IO;
using UnityEngine;
/// <summary>
/// 文件加密标志
/// </summary>
public class EncryptionFile
{

    /// <summary>
    /// 密钥
    /// </summary>
    static string Key = "qpgame";

    /// <summary>
    /// 加密并保存那个文件
    /// </summary>
    /// <param name="filepath">全路径</param>
    public static void SaveEncryption(string filepath)
    {
        if (!File.Exists(filepath))
        {
            UnityEngine.Debug.LogError($"(EncryptionFile)文件不存在：{filepath}");
            return;
        }
        // The marker depends only on the file name without its directory, so renaming a file
        // changes its marker.
        FileInfo fi = new FileInfo(filepath);
        //加密标志                
        byte[] encryFlagbyte = System.Text.Encoding.UTF8.GetBytes(TextEncrypt(fi.Name, Key));
        byte[] filebyte = File.ReadAllBytes(filepath);
        // For an ASCII name each XOR result is below 128, so the marker has one byte per
        // character, e.g. 7 bytes for a 7-character name.
        int sbytelen = encryFlagbyte.Length;
        int slen = filebyte.Length;
        // Only files at least as long as the marker are tested for it. A shorter file always gets
        // the marker prepended.
        if (sbytelen <= slen)
        {
            //已经加过密
            var babyte = new byte[sbytelen];
            Array.Copy(filebyte, 0, babyte, 0, sbytelen);
            if (babyte.SequenceEqual(encryFlagbyte))
            {
                UnityEngine.Debug.Log($"已经加过密：{filepath}");
                return;
            }
        }
        // The content is stored unchanged after the marker.
        var strbyte = encryFlagbyte.Concat(filebyte).ToArray();
        File.WriteAllBytes(filepath, strbyte);
    }

    /// <summary>
    /// 加密读取那个文件
    /// </summary>
    /// <param name="filepath">文件路径</param>
    /// <returns>返回文件byte</returns>
    public static byte[] LoadEncryption(string filepath)
    {
        if (!File.Exists(filepath))
        {
            LogSystem.Log($"(EncryptionFile)文件不存在：{filepath}");
            return null;
        }
        // Precondition: the file starts with its marker. This is not checked; the first
        // marker-length bytes are always dropped.
        FileInfo fi = new FileInfo(filepath);
        //获取到加密标志
        byte[] encryFlagbyte = System.Text.Encoding.UTF8.GetBytes(TextEncrypt(fi.Name, Key));
        //获取到加密后的文件
        byte[] filebyte = File.ReadAllBytes(filepath);
        //减去加密标志
        int val = filebyte.Length - encryFlagbyte.Length;
        // A file shorter than the marker makes val negative, and this allocation throws
        // OverflowException.
        byte[] strbyte = new byte[val];
        //去掉那个加密标志段
        Buffer.BlockCopy(filebyte, encryFlagbyte.Length, strbyte, 0, val);
        return strbyte;
    }

    /// <summary>
    /// 根据文件名进行解密
    /// </summary>
    /// <param name="fileName">文件名</param>
    /// <param name="filebyte">无加密文件byte[]</param>
    /// <returns>返回byte[]</returns>
    public static byte[] LoadEncryption(string fileName, byte[] filebyte)
    {
        // fileName must be the bare name used when saving, or the dropped length can differ.
        UnityEngine.Debug.Log("LoadEncryption:" + fileName);
        //获取到加密标志
        byte[] encryFlagbyte = System.Text.Encoding.UTF8.GetBytes(TextEncrypt(fileName, Key));
        //减去加密标志
        int val = filebyte.Length - encryFlagbyte.Length;
        byte[] strbyte = new byte[val];
        //去掉那个加密标志段
        Buffer.BlockCopy(filebyte, encryFlagbyte.Length, strbyte, 0, val);
        return strbyte;
    }

    /// <summary>
    ///  加密指定文件
    /// </summary>
    /// <param name="content">文件的内容</param>
    /// <param name="secretKey">密钥</param>
    /// <returns>返回加密过的字符串</returns>
    private static string TextEncrypt(string content, string secretKey)
    {
        char[] ca = content.ToCharArray();
        char[] cb = secretKey.ToCharArray();
        for (int i = 0; i < ca.Length; i++)
        {
            // The key repeats cyclically, e.g. an 8-character name uses key positions 0–5 then
            // 0–1. XOR with the same key twice restores the input, and a character matching the
            // key gives '\0'.
            ca[i] = (char)(ca[i] ^ cb[i % cb.Length]);
        }
        return new string(ca);
    }

    /// <summary>
    /// 解密指定文件
    /// </summary>
    /// <param name="content">文件的内容</param>
    /// <param name="secretKey">密钥</param>
    /// <returns></returns>
    private static string TextDecrypt(string content, string secretKey)
    {
        // Identical to TextEncrypt, because XOR is its own inverse.
        char[] ca = content.ToCharArray();
        char[] cb = secretKey.ToCharArray();
        for (int i = 0; i < ca.Length; i++)
        {
            ca[i] = (char)(ca[i] ^ cb[i % cb.Length]);
        }
        return new string(ca);
    }
}
