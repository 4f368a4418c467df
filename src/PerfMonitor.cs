/*
 * Times named checkpoints and reports slow or flagged ones. Start stamps the current time against
 * a FaultID, and End measures the milliseconds since that stamp. If the caller asks for it, or the
 * wait reached the entry's limit, End hands a report to PerfMonitorManager's queue. Entries live
 * in one dictionary per instance and are never removed, so a later Start for the same id reuses
 * and restamps the existing entry.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class PerfMonitor
{
    #region 错误码
    public enum FaultID
    {
        //OK
        FAULT_OK = 0,

        //fatal-1000 系列
        FAULT_FATAL = 1000,
        FATAL_MONEY_ASYNC = 1001,//金钱数量同步不一致

        //error-10000 系列
        FAULT_ERROR = 10000,
        ERROR_LUA_EXCEPTION = 10001,//lua脚本异常
        ERROR_ASSETS_LOAD_FAILED = 10002,//文件丢失

        //warnging-20000 系列
        FAULT_WARN = 20000,

        //info-30000 系列
        FAULT_INFO = 30000,
        INFO_VERSION_CHECK = 30001,//客户端版本检查
        INFO_UPDATE_CHECK = 30002,//资源检测
        INFO_LOGIN_CONNECTION_CHECK = 30003,//服务器连接检查
        INFO_LOGIN_CHECK = 30004,//登录检查
        INFO_ENTER_ROOM_CHECK = 30005,//进入房间检查
        INFO_WEBVIEW_CHECK = 30006,//webview检查
    }
    #endregion


    class FaultTick
    {
        /// <summary>
        /// A maxTicks of zero or below falls back to 2000, which End compares against elapsed
        /// milliseconds.
        /// </summary>
        public FaultTick(long _ticks = 0, short _checkTimes = 0, string _msg = "", string _userid="",long _maxTicks = 0)
        {
            this.ticks = _ticks;
            this.checkTimes = _checkTimes;
            this.msg = _msg;
            this.userid = _userid;
            MaxTicks = _maxTicks > 0 ? _maxTicks : 2000;
        }

        /// <summary>
        /// 滴答滴答
        /// </summary>
        public long ticks { get; set; }
        /// <summary>
        /// 监控最大时间(默认2000)
        /// </summary>
        public long MaxTicks { get; set; }
        /// <summary>
        /// 检测次数
        /// </summary>
        public short checkTimes { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string userid { get; set; }
    }

    //检查关键信息是否超时
    Dictionary<FaultID, FaultTick> FaultTickManager = new Dictionary<FaultID, FaultTick>();

    void RequestUploadBug(string UserID, int faultid, string desc)
    {
        PerfMonitorManager.AddRequest(UserID, faultid, desc);
    }

    /// <summary>
    /// 开始计算
    /// </summary>
    /// <param name="id">监视类型</param>
    /// <param name="msg">消息体</param>
    /// <param name="userid">用户名</param>
    /// <param name="maxTicks">最大监视时间</param>
    public void Start(FaultID id, string msg, string userid= "", long maxTicks = 0)
    {
        FaultTick ft = null;
        long curTicks = System.DateTime.Now.Ticks;
        // For a reused entry only the time, count and message change; the userid and limit from
        // the first Start stay.
        if (FaultTickManager.TryGetValue(id, out ft))
        {
            ft.ticks = curTicks;
            ft.checkTimes += 1;
            ft.msg = msg;
        }
        else
        {
            FaultTickManager.Add(id, new FaultTick(curTicks, 1, msg, userid, maxTicks));
        }
    }

    /// <summary>
    /// 结束监视
    /// </summary>
    /// <param name="id">监视类型</param>
    /// <param name="msg">消息体</param>
    /// <param name="needUpdate">跳过时间检测，是否立即提交</param>
    /// <param name="userid">用户名，在needUpdate==true时起效</param>
    public void End(FaultID id, string msg = "", bool needUpdate = false, string userid="")
    {
        FaultTick ft = null;
        long curTicks = System.DateTime.Now.Ticks;

        // With no prior Start there is no elapsed time, so only a forced call reports, using the
        // userid passed here.
        if (!FaultTickManager.TryGetValue(id, out ft))
        {
            if (needUpdate)
            {
                RequestUploadBug(userid, (int)id, msg);
            }
            return;
        }
        else
        {
            // Both stamps are DateTime ticks of 100 ns, so the difference converts directly; e.g.
            // a Start 2.5 s earlier gives 2500, which meets the default 2000 limit and triggers a
            // report.
            double deltaTicks = new TimeSpan(curTicks - ft.ticks).TotalMilliseconds;
            if (needUpdate || deltaTicks >= ft.MaxTicks)
            {
                // The report joins the Start message, the End message and the elapsed whole
                // milliseconds, and is sent under the userid stored at Start.
                msg = ft.msg + msg + string.Format("耗时={0}ms", (int)deltaTicks);
                RequestUploadBug(ft.userid, (int)id, msg);
            }
        }
    }
}
