/*
 * Queues raw server packets and dispatches them to Lua in batches. GetDataFromServer only appends.
 * UpdateDo walks the queue, dispatches each packet in order and then clears it. Dispatch reads a
 * HEAD_BASE from the front of each packet. Game-data packets are reread with a GameDataHeader and
 * passed to the Lua OnGameMessage with their tag; other commands go to ServerPack with the command
 * number, and one command is only logged. Each body is placed in the single shared
 * BuYuLuaProtol.LuaGetData object before its Lua call.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LuaInterface;

public class SocketReceive
{
    public SocketReceive()
    {
    }

    private static List<byte[]> packets = new List<byte[]>();
    /// <summary>
    /// Byte sizes of the two header structs as laid out in memory; they fix where each body starts.
    /// </summary>
    private unsafe static int headLength = sizeof(HEAD_BASE);
    private unsafe static int gameHeadLength = sizeof(GameDataHeader);

    public static void GetDataFromServer(byte[] data)
    {     
        packets.Add(data);
    }

    public static void UpdateDo()
    {
        if (packets.Count > 0)
        {
            for (int i = 0; i < packets.Count; i++)
            {
                DoDistribution(packets[i]);
            }
            packets.Clear();
        }
    }

    private static void DoDistribution(byte[] data)
    {
        // Packets shorter than a base header are dropped without a log.
        if (data == null || data.Length < headLength)
        {
            return;
        }
        byte[] headBytes = new byte[headLength];
        Buffer.BlockCopy(data, 0, headBytes, 0, headBytes.Length);
        HEAD_BASE head = GetHead(headBytes);

        switch (head.nCommand)
        {
            case SocketDefine.CMD_GS_HALL_GAMEDATA:
                {
                    Debug.Log("recive a old message:" + head.nCommand);
                    break;
                }
            case SocketDefine.CMD_GAME_DATA:
                { // game primitive protol
                    if (data.Length < gameHeadLength)
                    {
                        break;
                    }
                    byte[] gameHeadBytes = new byte[gameHeadLength];
                    Buffer.BlockCopy(data, 0, gameHeadBytes, 0, gameHeadBytes.Length);
                    GameDataHeader gameHead = GetGameDataHeader(gameHeadBytes);

                    // The body is whatever follows the game header, e.g. with a 16-byte header a
                    // 40-byte packet gives a 24-byte body.
                    byte[] body = new byte[data.Length - gameHeadLength];
                    Buffer.BlockCopy(data, gameHeadLength, body, 0, body.Length);
                    BuYuLuaProtol.LuaGetData.buffer = body;

                    object[] arg = new object[] {
                        gameHead.tag,
                        BuYuLuaProtol.LuaGetData
                    };
                    // Catching here keeps one failing Lua handler from escaping UpdateDo, which
                    // would skip the remaining packets and the queue clear.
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
                    byte[] body = new byte[data.Length - headLength];
                    Buffer.BlockCopy(data, headLength, body, 0, body.Length);
                    BuYuLuaProtol.LuaGetData.buffer = body;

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

    /// <summary>
    /// Copies the first bytes of arr straight into the struct through a pinned pointer, so field
    /// order and byte order follow the struct's memory layout and the machine. DoDistribution
    /// checks lengths first, so the ArgumentException is not reached from there.
    /// </summary>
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
