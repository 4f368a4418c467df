/*
 * Static logger that stamps each line with local time, echoes it to the Unity console and buffers
 * it. Once the buffer exceeds 2048 characters it is appended to the log file and cleared; Flush
 * does the same on demand.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

public class LogSystem
{

	//日志文件保存目录
	private static string s_sFilePath = "/mnt/sdcard/qp.game.cache/DebugLog.log";

	private static string s_sBuff = string.Empty;

	public static void SetSavePath(string sPath)
	{
		s_sFilePath = sPath;
	}

	public static void Log(string sMess)
	{
		string sLog = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + " " + sMess + "\r\n";
		Debug.Log(sLog);
		s_sBuff += sLog;

		// Counted in characters, so shorter output stays in memory until Flush is called.
		if(s_sBuff.Length > 2048)
		{
			Flush();
		}
	}

	public static void Flush()
	{
		OnSave();
		s_sBuff = string.Empty;
	}

	public static void OnSave()
	{
		string sDirectory = Path.GetDirectoryName(s_sFilePath);
		Debug.Log("sDirectory is " + sDirectory);
		//如果目录不存在则创建 
		if (!Directory.Exists(sDirectory))
		{  
			Debug.Log(sDirectory + "Cach Directory is inexists,Create it~!");
			Directory.CreateDirectory(sDirectory);   
		} 
	    
		FileStream fs;
		if (File.Exists(s_sFilePath))
		{
			fs = new FileStream(s_sFilePath, FileMode.Append);
		}
		else
		{
			fs = new FileStream(s_sFilePath, FileMode.OpenOrCreate);
		}
		
		
		// Closing the writer also closes the stream, so the later Close calls have no further
		// effect.
		StreamWriter sw = new StreamWriter(fs, Encoding.Default);
		try
		{
			sw.Write(s_sBuff);
			
			fs.Flush();
			
			sw.Close();
			fs.Dispose();
			fs.Close();
            
		}
		catch (Exception ex)
		{
			Debug.LogError("write file error:" + s_sFilePath);
			Debug.LogError(ex);
		}
		finally
		{
			if(fs != null)
				fs.Close();
		}
	    
	}

}
