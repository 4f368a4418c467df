using UnityEngine;
using System.Collections.Generic;
using System;
using LuaInterface;

public class SocketReceive
{
    public SocketReceive()
    {
    }

    private static List<byte[]> BYTES = new List<byte[]>();
    private unsafe static int headLength = sizeof(HEAD_BASE);
    private unsafe static int nGDHLength = sizeof(GameDataHeader);

    public static void GetDataFromSever(byte[] data)
    {     
        BYTES.Add(data);
    }

    public static void UpdateDo()
    {
        if (BYTES.Count > 0)
        {
            for (int i = 0; i < BYTES.Count; i++)
            {
                DoDistribution(BYTES[i]);
            }
            BYTES.Clear();
        }
    }

    private static void DoDistribution(byte[] data)
    {
        if (data == null || data.Length < headLength)
        {
            return;
        }
        byte[] TmpArr = new byte[headLength];
        Buffer.BlockCopy(data, 0, TmpArr, 0, TmpArr.Length);
        HEAD_BASE head = GetHead(TmpArr);

        switch (head.nCommand)
        {
            case 1026:
                {
                    Debug.Log("recive a old message:" + head.nCommand);
                    break;
                }
            case 1039:
                { // game primitive protol
                    if (data.Length < nGDHLength)
                    {
                        break;
                    }
                    byte[] TmpArrH = new byte[nGDHLength];
                    Buffer.BlockCopy(data, 0, TmpArrH, 0, TmpArrH.Length);
                    GameDataHeader head2 = GetGameDataHeader(TmpArrH);

                    byte[] TmpArrB = new byte[data.Length - nGDHLength];
                    Buffer.BlockCopy(data, nGDHLength, TmpArrB, 0, TmpArrB.Length);
                    BuYuLuaProtol.LuaGetData.buffer = TmpArrB;

                    object[] arg = new object[] {
                        head2.tag,
                        BuYuLuaProtol.LuaGetData
                    };
                    try
                    {
                        UnityToLua.CallLua("OnGameMessage", arg);
                    }
                    catch (Exception err)
                    {
                        Debug.LogError(err.ToString());
                    }
                    break;
                }
            default:
                {
                    byte[] TmpArrB = new byte[data.Length - headLength];
                    Buffer.BlockCopy(data, headLength, TmpArrB, 0, TmpArrB.Length);
                    BuYuLuaProtol.LuaGetData.buffer = TmpArrB;

                    object[] arg = new object[] {
                        head.nCommand,
                        BuYuLuaProtol.LuaGetData
                    };
                    try
                    {
                        UnityToLua.CallLua("ServerPack", arg);
                    }
                    catch (Exception err)
                    {
                        Debug.LogError(err.ToString());
                    }
                    break;
                }
        }
    }

    private unsafe static HEAD_BASE GetHead(byte[] arr)
    {
        if (arr.Length < sizeof(HEAD_BASE))
        {
            throw new ArgumentException();
        }

        HEAD_BASE structObj;
        fixed (byte* p = arr)
        {
            structObj = *(HEAD_BASE*)p;
        }
        return structObj;
    }

    private unsafe static GameDataHeader GetGameDataHeader(byte[] arr)
    {
        if (arr.Length < sizeof(GameDataHeader))
        {
            throw new ArgumentException();
        }

        GameDataHeader structObj;
        fixed (byte* p = arr)
        {
            structObj = *(GameDataHeader*)p;
        }
        return structObj;
    }
}
