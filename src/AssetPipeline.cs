/*
 * Declares asset init IDs with fixed, gapped values and the ordered startup phases from logo
 * through hall updates to gameplay.
 */
using UnityEngine;

public enum AssetInitID
{   
    AssetInitID_None        = 0,
    AssetInitID_Hall        = 1,
    AssetInitID_Game        = 117,
    AssetInitID_Game2       = 119,
    AssetInitID_End         = 1024,
}


//游戏流程顺序
public enum GamePhase
{
    /// <summary>
    /// Following members take 1 to 8 by position, so inserting one shifts later values.
    /// </summary>
    GamePhase_None = 0,                         //未知
    GamePhase_ShowLOGO,                         //显示LOGO
	GamePhase_HallInit,					// 大厅相关初始化
	GamePhase_ConnectUpdateServer,		// 链接更新服务器
    GamePhase_HallAPKUpdate,					// 大厅app更新
    GamePhase_HallUpdate,				// 大厅资源更新
    GamePhase_LoadHallBundle,			// 加载大厅
    GamePhase_InHall,					// 大厅中
	GamePhase_InGame,					// 游戏中
}
