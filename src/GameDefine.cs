using System.Runtime.InteropServices;

public enum TweenType
{
    once,
    loop,
    pingPang,
}

public enum MesType
{
    default_,
    int_,
    string_,
    object_,
}

public enum MonsterTypeEnum
{
    None = 0,
    RepelSpider = 1,
    SeaAnimal = 2,
    SeaAnimal2 = 3,
}

public enum NODE_TYPE
{
    NODE_TYPE_NONE = 0,
    NODE_TYPE_GS = 1,
}

public enum DownloadMode
{
    HTTP,
    Socket,
}

/// <summary>
/// 包头: the command sits at offset 0, as in GameDataHeader.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HEAD_BASE
{
    public ushort nCommand;
    public byte iTargetType;
    public ushort iServerID;
    public byte reve;
    public uint dwReserve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GameNodeHeader
{
    public ushort m_Command;
    public byte m_NodeType;
    public byte m_Reserve;
    public uint m_NodeID;
}

/// <summary>
/// 游戏数据包头 (command 1039): the node header, then the game's message tag.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GameDataHeader
{
    public GameNodeHeader header;
    public int tag;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ReqFullVersion
{
    public int nGameID;
    public int lPlatform;
    public int lBigVersion;
    public int lReserved1;
    public int lUpdateFlag;
    public int lVersion;
    public int lVersionSize;
    public int nError;
}

/// <summary>
/// 与Lua交换的包体
/// </summary>
public class BuYuLuaProtol
{
    public byte[] buffer = new byte[0];

    /// <summary>The body of the last received packet, handed to Lua.</summary>
    public static BuYuLuaProtol LuaGetData = new BuYuLuaProtol();

    /// <summary>The body Lua sets before SendFrameMessage or SendGameMessage.</summary>
    public static BuYuLuaProtol LuaSendData = new BuYuLuaProtol();
}
