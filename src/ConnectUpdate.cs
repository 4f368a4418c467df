/*
 * Gets version information for the update check in two ways. An HTTP GET to a URL built from game
 * ID, platform, local assets version and market returns JSON, which fills the static server list
 * and gives big and hotfix versions. A socket exchange sends a length-prefixed ReqFullVersion
 * struct, then reads a 2-byte length header and a body of that length back into the same struct.
 * Both ways end in CheckVersion on GameResUpdate or GameCentreUpdate, chosen by _bGameResUpdate,
 * and (-1, -1) signals failure. haddone and getHead stop the connect, timeout and receive
 * callbacks from each reporting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.UI;


unsafe public class ConnectUpdate 
{ 

    /// <summary>
    /// Element 0 holds the entry count as a string and the entries follow it; stays null until a
    /// reply has been parsed.
    /// </summary>
    private static string[] web_sg;
    /// <summary>
    /// Set by ConnectUpdateServer and reused by RetryGetWebSG.
    /// </summary>
    private string urlWebSG;
    /// <summary>
    /// When true, the next parsed reply only refreshes the server list instead of reporting
    /// versions; parseWebUpdate clears it.
    /// </summary>
    private bool isRetryGetWebSG=false;
    public static  ConnectUpdate Instance;
    public  Socket clientSocket=null;
    public  int _nGameID=0;
    public  int _lPlatform = 0;
    /// <summary>
    /// Chooses GameResUpdate instead of GameCentreUpdate as the target of every CheckVersion report
    /// in this class.
    /// </summary>
    public  bool _bGameResUpdate;

    private bool haddone = false;
    /// <summary>
    /// Set either when a full header arrives or when HeadTimeOut fires. Nothing in this class
    /// clears it, so after the first of these, HeadTimeOut does nothing.
    /// </summary>
    private bool getHead = false;
    private int headReceived = 0;
    /// <summary>
    /// Two-byte length prefix, read with BitConverter.ToInt16, so it is read in the machine's byte
    /// order.
    /// </summary>
    private byte[] headData = new byte[2];
     /// <summary>
     /// Struct size in bytes, sent as the 2-byte prefix in front of each request.
     /// </summary>
     private static short FullVersionLen = (short)sizeof(ReqFullVersion); 
    public static string[] getWebSg()
    {
        return web_sg;
    }

    public void ConnectUpdateServer(string IP, int Port, int gameid,int lplatform,string updateWebUrl)
    {
        _nGameID = gameid;
        _lPlatform = lplatform;
        string platform = "android";
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            platform = "ios";
        }
        string version = string.Empty;

        // Reads AssetsVersion from the Option section of AssetsList.ini in the game-1 asset
        // folder; ReadAllText throws if that file is absent.
        string configLocalPath = GameCentreUpdate.ABC.GetGameAssetPath(1) + GameCentreInit.UPDATE_ASSETS_LIST;

        string text = File.ReadAllText(configLocalPath);

        MyIniFile.GetSectionsValue(text, "Option", "AssetsVersion", ref version);
        // The random r value gives each request a distinct query string. Example: base U, game 1,
        // ios, version 3, market 1 gives U1/ios/3/1?r=N.
        System.Random rnd = new System.Random((int)DateTime.Now.Ticks);
        urlWebSG = String.Format("{0}{1}/{2}/{3}/{4}?r={5}", updateWebUrl, gameid, platform,version, GameCentreUpdate.GetCurrentConfig().Market,rnd.Next());

        sendHttpGet(urlWebSG);
    }

    public void RetryGetWebSG()
    {
        // Needs a URL stored by an earlier ConnectUpdateServer call.
        if (string.IsNullOrEmpty(urlWebSG))
        {
            Debug.LogError("必须先连接过一次后，才能重新获取sg列表");
            return;
        }
        Debug.Log("重新获取SG列表");
        isRetryGetWebSG = true;
        sendHttpGet(urlWebSG);
    }

    private void sendHttpGet(string url)
    {
        string newUrl;
        string host;
        // The host returned here is sent as the Host header below, while the request itself still
        // goes to the original url.
        UnityToLua.GetIpByHTTPDNSAsync(url,out newUrl,out host);
        Debug.Log("sendHttpGet: " + url + ", newUrl:" + newUrl);
        UnityToLua.monitor.Start(PerfMonitor.FaultID.INFO_VERSION_CHECK, string.Format("更新版本校验:连接地址={0}, ", url), string.Empty, 0);
        Uri uri = new Uri(url);
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(uri, delegate (BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse rsp)
        {
            // Only the Finished state counts as a reply; its text goes to the parser without the
            // status code being checked here.
            if (req.State == BestHTTP.HTTPRequestStates.Finished)
            {
                UnityToLua.monitor.End(PerfMonitor.FaultID.INFO_VERSION_CHECK, string.Empty, false, string.Empty);
                string msg = rsp.DataAsText;
                req.Dispose();

                Debug.Log("XML:" + msg);
                parseWebUpdate(msg);
            }
            else
            {
                string errmsg = "Request Fail, " + req.State + "\n" + (req.Exception != null ? req.Exception.Message + "\n" + req.Exception.StackTrace : "No Exception");
                UnityToLua.monitor.End(PerfMonitor.FaultID.INFO_VERSION_CHECK, string.Format("描述={0}, ", errmsg), true, string.Empty);
                Debug.LogError(errmsg);
                // A failed request is sent again without limit and without delay, so an unreachable
                // server causes a continuous retry loop; a retry keeps the request's own purpose.
                sendHttpGet(url);
            }
        });
        request.AddHeader("Host", host);
        // A connect that takes longer than 4.5 seconds ends in a state other than Finished and so
        // takes the failure branch.
        request.ConnectTimeout = TimeSpan.FromSeconds(4.5);
        request.Send();
    }

    private void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
    {
        // A missing result stream is reported as "no version" (-1, -1).
        if (e.Result == null)
        {
            if (_bGameResUpdate)
                GameResUpdate.CheckVersion(-1, -1);
            else
                GameCentreUpdate.CheckVersion(-1, -1);
        }
        else
        {
            Debug.Log("获取web成功");

            StreamReader read = new StreamReader(e.Result);
            string result = read.ReadToEnd();

            Debug.Log(result);
            parseWebUpdate(result);
        }
    }

    /// <summary>
    /// Expects an sg array and the keys bigVer, hotfixVer, forceBigVer, forceHotfix and size. A
    /// value that TryParse rejects leaves 0 or false.
    /// </summary>
    private void parseWebUpdate(string strJson)
    {

        JsonData replyJson = LitJson.JsonMapper.ToObject(strJson);


        int max = replyJson["sg"].Count;
        // Example: sg of ["a","b"] gives arrSG {"2","a","b"}, so callers read the count from index
        // 0 and the entries from 1 onward.
        string[] arrSG = new string[max + 1];
        arrSG[0] = string.Format("{0}", max);

        for (int i = 0; i < max; i++)
        {
            arrSG[i + 1] = replyJson["sg"][i].ToString();
        }
        web_sg = arrSG;

         int bigVer = 0;
        int hotVer = 0;
        bool isUpBig = false;
        bool isUpHot = false;
        int bigSize = 0;
        
        int.TryParse(replyJson["bigVer"].ToString(), out bigVer);
        int.TryParse(replyJson["hotfixVer"].ToString(), out hotVer);
        bool.TryParse(replyJson["forceBigVer"].ToString(), out isUpBig); //是强制更新大版本
        bool.TryParse(replyJson["forceHotfix"].ToString(), out isUpHot);
        int.TryParse(replyJson["size"].ToString(), out bigSize);

        // A retry reply refreshes the server list and reports no versions.
        if (isRetryGetWebSG)
        {
            isRetryGetWebSG = false;
            UnityToLua.RefreshServerList();
        }
        else
        {
            updateApp(bigVer, hotVer, isUpBig, isUpHot, bigSize);
        }
    }

    private void updateApp(int bigVer,int hotVer,bool isUpBig,bool isUpHot, int bigSize)
    {
        if (_bGameResUpdate)
            GameResUpdate.CheckVersion(bigVer, hotVer);
        else
            GameCentreUpdate.CheckVersion(bigVer, hotVer);
    }
    /// <summary>
    /// haddone makes sure only one path reports a result. This reports "no version" (-1, -1) only
    /// when the socket is still not connected and no other callback has run yet.
    /// </summary>
    public void CheckConnect()
    {
        if (haddone)
            return;

        if (clientSocket.Connected)
        {
            return;
        }
        haddone = true;
        if (_bGameResUpdate)
            GameResUpdate.CheckVersion(-1, -1);
        else
            GameCentreUpdate.CheckVersion(-1, -1);

        LogSystem.Log("CheckConnect 连接版本服务器超时！");
    }

    private void SendCallback(IAsyncResult asyncConnect)
    {
        Socket client = (Socket)asyncConnect.AsyncState;
        try
        {
            client.EndConnect(asyncConnect);
        }
        catch (Exception ex)
        {
            LogSystem.Log(ex.ToString());
        }
    }

    /// <summary>
    /// The first of this callback and CheckConnect to run sets haddone and decides the outcome. On
    /// success it sends the request, starts reading the 2-byte header and schedules HeadTimeOut
    /// with a tick value of 3. On failure it reports (-1, -1).
    /// </summary>
    private void ConnectCallback(IAsyncResult asyncConnect)
    {
        if (haddone)
            return;

        haddone = true;


        if (clientSocket.Connected)
        {
            Socket client = (Socket)asyncConnect.AsyncState;
            client.EndConnect(asyncConnect);
            SendData();
            Debug.Log("数据更新服务器连接成功！");

            clientSocket.BeginReceive(headData, 0, headData.Length, 0, new AsyncCallback(RecvHeader), clientSocket);
            TimeControl.TC.AddTick(new CallbackEvent(HeadTimeOut), 3);
        }
        else
        {
            if (_bGameResUpdate)
                GameResUpdate.CheckVersion(-1, -1);
            else
                GameCentreUpdate.CheckVersion(-1, -1);

            // haddone is cleared again so that a later connect attempt is not blocked by this
            // failed one.
            haddone = false;
            DisConnect();
            LogSystem.Log("连接版本服务器失败！");
        }
    }
    /// <summary>
    /// Reports "no version" only if no complete header arrived before the scheduled tick.
    /// </summary>
    private void HeadTimeOut()
    {
        if (getHead)
            return;
        else
            getHead = true;

        if (_bGameResUpdate)
            GameResUpdate.CheckVersion(-1, -1);
        else
            GameCentreUpdate.CheckVersion(-1, -1);

        LogSystem.Log("HeadTimeOut 连接版本服务器超时！"); 
    }
    //接收消息头
    private void RecvHeader(IAsyncResult aResult)
    {
        try
        {
            if (!clientSocket.Connected)
            {
                return;
            }
            // EndReceive can return fewer bytes than asked for, so headReceived adds up partial reads
            // until both length-prefix bytes have arrived. No bytes means the server closed the link.
            int nRead = clientSocket.EndReceive(aResult);
            if (nRead == 0)
            {
                DisConnect();
                return;
            }
            headReceived += nRead;

            if (headReceived == headData.Length)
            {
                getHead = true;
                headReceived = 0;
                // Example: header bytes {0x10, 0x00} on a little-endian machine give 16, so a
                // 16-byte body is read next. A negative value makes new byte[size] throw, and the
                // catch below only logs it.
                int size = BitConverter.ToInt16(headData, 0);

                SocketData received = new SocketData();
                received.bodySize = size;
                received.bodyData = new byte[size];
                // SocketData carries the buffer and its fill count through each continuation of
                // the body read.
                clientSocket.BeginReceive(received.bodyData, 0, received.bodySize, 0, new AsyncCallback(Receive), received);
            }
            else
            {
                // Asks only for the header bytes still missing, written after those already
                // received.
                clientSocket.BeginReceive(headData, headReceived, headData.Length - headReceived, 0, new AsyncCallback(RecvHeader), clientSocket);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
        }
    }

    /// <summary>
    /// A zero-length body skips parsing. nRead is 0 but bodySize is 0 too, so nowSize equals
    /// bodySize and the next header read starts.
    /// </summary>
    private void Receive(IAsyncResult asyncConnect)
    {
        try
        {
            if (!clientSocket.Connected)
            {
                return;
            }

            SocketData received = asyncConnect.AsyncState as SocketData;

            // nowSize adds up partial reads. The body is complete only when it equals bodySize,
            // otherwise the rest is requested at the current offset. No bytes means the server
            // closed the link.
            int nRead = clientSocket.EndReceive(asyncConnect);
            if (nRead == 0 && received.bodySize > 0)
            {
                DisConnect();
                return;
            }
            received.nowSize += nRead;

            if (received.nowSize == received.bodySize)
            {
                if (received.bodySize > 0)
                {
                    byte[] arr = new byte[received.bodySize];

                    Array.Copy(received.bodyData, 0, arr, 0, received.bodySize);

                   
                    // Throws ArgumentException if the body is shorter than the struct. The outer
                    // catch then reports "no version" (-1, -1) and disconnects.
                    ReqFullVersion reply = GetReqFullVersion(arr);
                    
                        string version = string.Format(
                        "获得版本信息=> lBigVersion:{0}\nlPlatform:{1}\nlReserved1:{2}\nlUpdateFlag:{3}\nlVersion:{4}\nlVersionSize:{5}\nError:{6}\nGameID:{7}",
                        reply.lBigVersion,
                        reply.lPlatform,
                        reply.lReserved1,
                        reply.lUpdateFlag,
                        reply.lVersion,
                        reply.lVersionSize,
                        reply.nError,
                        reply.nGameID

                        );

                        Debug.Log(version);

                        
                        try
                        {
                            // Reports lBigVersion and lVersion and then closes the socket. If
                            // CheckVersion throws, the error is only logged and the socket stays
                            // open.
                            if (_bGameResUpdate)
                                GameResUpdate.CheckVersion(reply.lBigVersion, reply.lVersion);
                            else
                                GameCentreUpdate.CheckVersion(reply.lBigVersion, reply.lVersion);

                            DisConnect();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.ToString());
                        }
                        
                   
                }
                // Starts reading the next message header; zero-length bodies reach this line
                // directly.
                clientSocket.BeginReceive(headData, 0, headData.Length, 0, new AsyncCallback(RecvHeader), clientSocket);
            }
            else
            {
                // Continues the body read at offset nowSize for the remaining bodySize - nowSize
                // bytes.
                clientSocket.BeginReceive(received.bodyData, received.nowSize, received.bodySize - received.nowSize, 0, new AsyncCallback(Receive), received);
            }
        }
        catch (Exception ex)
        {
            // Still connected means no version was reported; after a report the socket is closed.
            if (clientSocket.Connected)
            {
                if (_bGameResUpdate)
                    GameResUpdate.CheckVersion(-1, -1);
                else
                    GameCentreUpdate.CheckVersion(-1, -1);
            }
            DisConnect();
            Debug.Log(ex.ToString());
        }
    }

    /// <summary>
    /// The request is the 2-byte struct size followed by the struct's raw bytes. Only nGameID and
    /// lPlatform are set; every other field keeps its default of zero. Example: a 24-byte struct
    /// gives a 26-byte message whose prefix is {24, 0} on a little-endian machine.
    /// </summary>
    public void SendData()
    {
        if (clientSocket.Connected)
        {
            ReqFullVersion reqFullVersion = new ReqFullVersion();
            reqFullVersion.nGameID = _nGameID;
            reqFullVersion.lPlatform = _lPlatform;


            byte[] arrlen = BitConverter.GetBytes(FullVersionLen);
            byte[] data = ToBytes(reqFullVersion);
            
            byte[] request = Enumerable.ToArray(Enumerable.Concat(arrlen, data));
            
            clientSocket.BeginSend(request, 0, request.Length, 0, new AsyncCallback(SendCallback), clientSocket);

        }
        else
        {
            DisConnect();
        }
    }

    /// <summary>
    /// A connected socket is shut down, closed and haddone is cleared. An unconnected one is only
    /// closed, and haddone keeps its value.
    /// </summary>
    public void DisConnect()
    {
        if (clientSocket != null && clientSocket.Connected)
        {
            clientSocket.Disconnect(false);
            clientSocket.Close();
            haddone = false;
            Debug.Log("已经成功断开连接。 By ConnectedUpdate");
        }
        else if (clientSocket != null)
        {
            clientSocket.Close();
        }
    }
    /// <summary>
    /// Writes the struct straight into the array through a pointer, so the bytes follow the
    /// in-memory field layout and the machine's byte order.
    /// </summary>
    private static byte[] ToBytes(ReqFullVersion head)
    {
        byte[] arr = new byte[sizeof(ReqFullVersion)];
        fixed (byte* pArr = arr)
        {
            *(ReqFullVersion*)pArr = head;
        }
       
        return arr;
    }

    private static ReqFullVersion GetReqFullVersion(byte[] arr)
    {
        // This check also rejects an empty array before &arr[0] is taken. Bytes beyond the struct
        // size are ignored.
        if (arr.Length < sizeof(ReqFullVersion))
        {
            throw new ArgumentException();
        }
        ReqFullVersion head;
        
        fixed (byte* pByte = &arr[0])
        {
            head = *(ReqFullVersion*)pByte;
        }
        return head;
    }
}
