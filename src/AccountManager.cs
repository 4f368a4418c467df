/*
 * Holds account data in two keyed stores: a static map of Lua byte buffers shared by every
 * AccountManager instance, and a per-instance map of strings. Record hands off to the Lua function
 * RecordAccountData.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LuaInterface;

public class AccountManager
{
    public static AccountManager AManager;

    public static Dictionary<string, LuaByteBuffer> mLuaByteBuffer = new Dictionary<string, LuaByteBuffer>();
    public void SetAccountByteBuffer(string key, LuaByteBuffer buffer)
    {
        if (mLuaByteBuffer.ContainsKey(key))
        {
            // Removing the key first lets a repeated key replace its buffer instead of making Add
            // throw.
            mLuaByteBuffer.Remove(key);
        }
        mLuaByteBuffer.Add(key, buffer);
    }
    public LuaByteBuffer GetAccountByteBuffer(string key)
    {
        // Unlike GetAccountData, a missing key throws KeyNotFoundException here.
        return mLuaByteBuffer[key];
    }

    public Dictionary<string, string> m_AccountData = new Dictionary<string, string>();

    public void AddAccountData(string key, string value)
    {
        if (m_AccountData.ContainsKey(key))
        {
            m_AccountData[key] = value;
        }
        else
        {
            m_AccountData.Add(key, value);
        }
    }

    public string GetAccountData(string key)
    {
        if (m_AccountData.ContainsKey(key))
        {
            return m_AccountData[key];
        }
        return string.Empty;
    }

    public void Record()
    {
        UnityToLua.CallLua("RecordAccountData");
    }
}
