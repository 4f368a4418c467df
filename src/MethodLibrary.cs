using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// 通用方法库
/// </summary>
public static class MethodLibrary
{
    public static RuntimePlatform GetPlatform()
    {
        return Application.platform;
    }

    /// <summary>
    /// 可写目录, without a trailing slash; LuaConst.luaDir and the unpacked files are built on it.
    /// </summary>
    public static string ApplicationPath()
    {
        return Application.persistentDataPath;
    }

    /// <summary>
    /// "(x, y, z)" to a vector; a missing component reads as 0.
    /// </summary>
    public static Vector3 StrToVec3(string str)
    {
        string[] parts = str.Trim().TrimStart('(').TrimEnd(')').Split(',');
        Vector3 v = Vector3.zero;
        for (int i = 0; i < parts.Length && i < 3; i++)
        {
            v[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
        }
        return v;
    }

    public static string ArrayToString<T>(IEnumerable<T> array)
    {
        List<string> items = new List<string>();
        foreach (T item in array)
        {
            items.Add(item == null ? "null" : item.ToString());
        }
        return string.Join("\n", items.ToArray());
    }

    /// <summary>
    /// Seconds as hh:mm:ss.
    /// </summary>
    public static string ConTime(int seconds)
    {
        TimeSpan ts = TimeSpan.FromSeconds(seconds);
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
    }

    public static void ByteCopy(byte[] src, int srcOffset, ref byte[] dst, int dstOffset, int count)
    {
        Array.Copy(src, srcOffset, dst, dstOffset, count);
    }
}
