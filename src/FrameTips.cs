/*
 * User-facing messages for updating and loading, held as mutable static strings;
 * AssetsBundleControl shows the game-loading one.
 */
using UnityEngine;
using System;

[Serializable]
public class FrameTips
{
    //gamecentre update
    public static string m_strDownLoadGameResTimeOut = "下载失败，请检查网络配置";
    public static string m_strDownLoadApkVersionFile = "正在获取版本...";
   
    public static string m_strLoadingGameFile = "正在加载游戏...";
    public static string m_strDownLoadApkVersionFileError = "未能获取到版本信息...";
    public static string m_strConnectToUpdateServerError = "请切换网络环境再试...";
    
}
