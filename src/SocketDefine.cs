using UnityEngine;

/// <summary>
/// Integer message identifiers. The game-room IDs sit above GS_MSG_BASE, at 1026 and 1039.
/// </summary>
public class SocketDefine {

///////////////////////全局服务器///////////////////////////////////////////
//////////////////////LOBBY SERVER///////////////////////////////////////

    public const int CONNECT_SEND = 1;
    public const int LOGIN_SEND = 2;
    public const int REGISTER_SEND = 3;
    
    
//gameroom msg
	public const int GS_MSG_BASE = 1024;
	public const int CMD_GS_HALL_GAMEDATA = 1024+2;    //游戏房间信息包
	public const int CMD_GAME_DATA       = 1024+15;    //游戏数据包


}
