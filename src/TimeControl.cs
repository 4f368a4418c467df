using UnityEngine;
using System.Collections.Generic;
using LuaInterface;

public delegate void CallbackEvent();
public class TimeControl
{
	public static TimeControl TC;
	
	/// <summary>
	/// Count of in-game days; 737300 is the starting day.
	/// </summary>
	public ulong NowTime = 737300;		//基础时间，三世云仙基础时间(737300)
	public ulong NowTimeUnscaled = 0;

	public string NowTimeString = string.Empty;
	public bool TimePause = false;		//时间暂停
	private float next = 0;
	
	private ulong dayOfYear = 0;
	private ulong year = 0;				//年
	private ulong month = 0;			//月
	private ulong day = 0;				//日
	
	private List<Tick> TickList = new List<Tick>();

	public static void Init()
	{
		TC = new TimeControl();
		try
		{
			// Missing or invalid saved values make Parse throw; the catch then resets both clocks
			// to their defaults.
			TC.NowTimeUnscaled = ulong.Parse(PlayerPrefs.GetString("NowTimeUnSacle"));
			TC.NowTime = ulong.Parse(PlayerPrefs.GetString("NowTime"));
		}
		catch
		{
			TC.NowTimeUnscaled = 0;
			TC.NowTime = 737300;
			Debug.Log("时间初始化。");
		}
	}

	/// <summary>
	/// 时间计算
	/// </summary>
	private void CalcDate()
	{
		// Calendar with 365-day years and 30-day months: day 737300 gives year 2020, remainder 0,
		// so 2020-01-01. Remainders 360 to 364 give month 13.
		year = NowTime /365;
		dayOfYear = NowTime % 365;
		month = dayOfYear / 30 + 1;
		day = dayOfYear % 30 + 1;
		
		NowTimeString = year.ToString("d4") + "-" + month.ToString("d2") + "-" + day.ToString("d2");
	}

	/// <summary>
	/// 保存当前时间
	/// </summary>
	public void SaveTime()
	{
		PlayerPrefs.SetString("NowTimeUnSacle",NowTimeUnscaled.ToString());
		PlayerPrefs.SetString("NowTime",NowTime.ToString());
	}

	/// <summary>
	/// 两时运行时间
	/// </summary>
	public void	UpdateTime()
	{
		// Adds one per real second, ignoring time scale; paused time still advances NowTimeUnscaled
		// but not NowTime.
		if (next <= 0)
		{
			next = 1;
			NowTimeUnscaled++;
			if (!TimePause)
			{
				NowTime++;
				CalcDate();
			}
		}
		next -= Time.unscaledDeltaTime;
	}

	/// <summary>
	/// 定时逻辑
	/// </summary>
	public void UpdateTick()
	{
		if (TickList.Count < 1)
		{
			return;
		}
		for (int i = 0; i < TickList.Count; i++)
		{
			// Inactive ticks are dropped on the next pass without running, so RemoveTick cancels.
			if (TickList[i].active && TickList[i].time > 0)
			{
				// Countdown uses scaled time, unlike the calendar, so it slows or stops with
				// Time.timeScale.
				TickList[i].time -= Time.deltaTime;
			}
			else
			{
				if (TickList[i].active)
				{
					TickList[i].CallBack();
				}
				// Removing at i shifts the next entry into i, so i steps back to reach it this pass.
				TickList.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// 添加一个定时任务
	/// </summary>
	/// <param name="callback">回调函数</param>
	/// <param name="time">回调时间</param>
    public void AddTick(CallbackEvent callback, float time)
	{
		Tick t = new Tick();
		t.callfunc = callback;
		t.time = time;
		t.Listener += callback;
		TickList.Add(t);
	}

	/// <summary>
	/// 删除定时任务//如果回调中出现需要移除的情况建议使用这个方法
	/// </summary>
	/// <param name="callback">回调函数</param>
	public void RemoveTick(CallbackEvent callback)
	{
		for (int i = 0; i < TickList.Count; i++)
		{
			if (TickList[i].callfunc == callback)
			{
				TickList[i].active = false;
				break;
			}
		}
	}
}

public class Tick
{
	public float time;
	public CallbackEvent callfunc;
	public bool active = true;

	public event CallbackEvent Listener;
	public void CallBack()
	{
		if (Listener != null)
		{
			Listener();
		}
	}
}
