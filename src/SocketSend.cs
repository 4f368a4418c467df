/*
 * Builds and sends outbound packets. A header struct is copied byte for byte into an array,
 * prefixed by a 4-byte length and followed by the body from the shared BuYuLuaProtol.LuaSendData
 * buffer, then passed to ClientConnect.Instance. MD5 hex-digest helpers sit alongside.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using LuaInterface;

public class SocketSend : MonoBehaviour
{
    public static void SendFrameMessage(int nMsg, int nServerType, int nServerID)
    {
        // Convert.ToUInt16 and Convert.ToByte throw OverflowException for out-of-range arguments,
        // e.g. 70000 as a command.
        HEAD_BASE head = new HEAD_BASE
        {
            nCommand = Convert.ToUInt16(nMsg),
            iTargetType = Convert.ToByte(nServerType),
            iServerID = Convert.ToUInt16(nServerID),
            reve = 0,
            dwReserve = 0,
        };
        SendPack(head, BuYuLuaProtol.LuaSendData.buffer);
    }

    public static void SendGameMessage(int nMsg, int nRoomId)
    {
        // Game messages always use the CMD_GAME_DATA command with a GS node type. The room id
        // becomes the node id, and the message number goes in tag.
        GameDataHeader head = new GameDataHeader
        {
            header = {
                m_Command = SocketDefine.CMD_GAME_DATA,
                m_NodeType = Convert.ToByte(NODE_TYPE.NODE_TYPE_GS),
                m_Reserve = 0, m_NodeID = Convert.ToUInt32(nRoomId)
            },
            tag = nMsg
        };
        SendPack(head, BuYuLuaProtol.LuaSendData.buffer);
    }

    public static void SendPack(HEAD_BASE head, byte[] body)
    {
        byte[] headBytes = MakeHeader(head);
        // The length counts header and body but not the 4 prefix bytes; e.g. a 16-byte header and
        // 10-byte body give 26 in a 30-byte packet. BitConverter writes it in the machine's byte
        // order.
        byte[] lenBytes = BitConverter.GetBytes(headBytes.Length + body.Length);
        byte[] pack = lenBytes.Concat(headBytes.Concat(body)).ToArray();

        ClientConnect.Instance.SendData(pack);
    }

    public static void SendPack(GameDataHeader head, byte[] body)
    {
        byte[] headBytes = MakeHeader(head);
        byte[] lenBytes = BitConverter.GetBytes(headBytes.Length + body.Length);
        byte[] pack = lenBytes.Concat(headBytes.Concat(body)).ToArray();

        ClientConnect.Instance.SendData(pack);
    }

    /// <summary>
    /// Hashes the UTF-8 bytes and returns 32 lowercase hex characters.
    /// </summary>
    public static string Md5Encrypt(string input)
    {
        using MD5 md5Hash = MD5.Create();
        byte[] data = Encoding.UTF8.GetBytes(input);
        byte[] result = md5Hash.ComputeHash(data);
        StringBuilder md5sb = new StringBuilder();
        for (int i = 0; i < result.Length; i++)
        {
            md5sb.Append(result[i].ToString("x2"));
        }
        return md5sb.ToString();
    }

    /// <summary>
    /// Computes the same digest over GB2312 bytes, so non-ASCII input hashes differently than in
    /// Md5Encrypt. Encoding.GetEncoding throws if that code page is not available at runtime.
    /// </summary>
    public static string Md5Encrypt_Gb2312(string input)
    {
        using MD5 md5Hash = MD5.Create();
        string szResult = string.Empty;
        byte[] result = md5Hash.ComputeHash(Encoding.GetEncoding("gb2312").GetBytes(input));
        for (int i = 0; i < result.Length; i++)
        {
            szResult += result[i].ToString("x2");
        }
        return szResult;
    }

    /// <summary>
    /// Mirrors SocketReceive's header readers: writes the struct into a pinned array of exactly its
    /// size.
    /// </summary>
    unsafe private static byte[] MakeHeader(HEAD_BASE head)
    {
        byte[] arr = new byte[sizeof(HEAD_BASE)];
        fixed (byte* p = arr)
        {
            *(HEAD_BASE*)p = head;
        }
        return arr;
    }

    unsafe private static byte[] MakeHeader(GameDataHeader head)
    {
        byte[] arr = new byte[sizeof(GameDataHeader)];
        fixed (byte* p = arr)
        {
            *(GameDataHeader*)p = head;
        }
        return arr;
    }
}
