/*
 * Shows hall bundle loading progress through a single component added by Init. Callers register
 * each bundle with its size, then start the timer with StartLoading, then mark each bundle with
 * StartLoadABundle and FinishLoadABundle. Every 0.05 s the timer weights the current bundle's load
 * progress by its size and sends the result to GameCentreUpdate. When the last bundle finishes,
 * progress is set to 1, the timer stops and the game enters the hall phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//大厅资源下载进度类,主要是界面显示下载进度
public class HallLoadingProgress : MonoBehaviour
{
	public static HallLoadingProgress Instance;

	public string m_curDownloadingfile;
	private static GameObject m_gameObject = null;
	public static Dictionary<string ,long> fileInfo2Update = new Dictionary<string,long>();
	public long m_hotUpdateBundleSizeSum = 0;
	private long m_hotUpdateFileSizeCurrent = 0;

	private float m_fHallLoadProgress = 0f;

	private Coroutine m_loadingTimer = null;

	public static void Init(GameObject gameObject)
	{
		m_gameObject = gameObject;

		if(Instance == null)
		{
			Instance = m_gameObject.AddComponent<HallLoadingProgress>();	
		}

		fileInfo2Update.Clear();
	}

	public void StartLoading()
	{
		//启动循环计时器
		m_loadingTimer = StartCoroutine(OnLoadingHallAssetsTimer());
	}

	//添加资源Bundle及其大小
	public void AddBundleInfo(string bundleName ,long fileSize)
	{
		// A duplicate bundle name makes Add throw.
		fileInfo2Update.Add(bundleName,fileSize);
		m_hotUpdateBundleSizeSum += fileSize;
	}

	//开始下载
	public void StartLoadABundle(string bundleName)
	{
		m_curDownloadingfile = bundleName;
	}

	//完成完毕
	public void FinishLoadABundle(string bundleName)
	{
		// A name never registered makes this lookup throw.
		m_hotUpdateFileSizeCurrent += fileInfo2Update[bundleName];
		fileInfo2Update.Remove(bundleName);
		
		//全部下载完毕
		if(fileInfo2Update.Count == 0)
		{
			//--通知Lua进行图片的替换替换，还原进度条
			GameCentreUpdate.SetHallProgress(1);
			
			//--清空进度条的数据,释放对象
			ClearLoadingShow();

			// 设置游戏状态为显示状态
			GameCentreUpdate.SetGamePhase(GamePhase.GamePhase_InHall);
		}
	}

	//循环读秒的方法
	private IEnumerator OnLoadingHallAssetsTimer() 
	{
		// Runs until ClearLoadingShow stops it.
		while(true)
		{
			//刷新界面上的文本
			SetLoadingHallText();
			
			yield return new WaitForSeconds(0.05f);
		}
	}

	//--更新大厅资源的进度条
	private void SetLoadingHallText()
	{
		if(fileInfo2Update.Count > 0 && GameCentreUpdate.ABC.bundleHallLoadRequest != null)
		{
			// Example: 1000 total, 400 finished, current bundle 200 at 0.5 gives (400+100)/1000 =
			// 0.5, and 0.51 is sent. The current bundle must still be registered.
			m_fHallLoadProgress = (m_hotUpdateFileSizeCurrent + fileInfo2Update[m_curDownloadingfile] * GameCentreUpdate.ABC.bundleHallLoadRequest.progress) / m_hotUpdateBundleSizeSum;

			GameCentreUpdate.SetHallProgress(m_fHallLoadProgress + 0.01f);
		}
	}

	//--结束进度条的刷新
	public void ClearLoadingShow()
	{
		if(m_loadingTimer != null)
		{
			StopCoroutine(m_loadingTimer);
			m_loadingTimer = null;
		}
	}
}
