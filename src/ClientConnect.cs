/*
 * Runs a TCP client that frames each message as a 4-byte length header followed by a body of that
 * many bytes. ConnectServer opens the socket and starts an asynchronous connect, and a TimeControl
 * tick closes it again if the link is not up in time. Once connected, RecvHeader and Receive hand
 * off to each other through BeginReceive callbacks: a full header starts a body read, and a full
 * body is passed to SocketReceive.GetDataFromServer before the next header read begins. Connection
 * events reach the scripting layer only through UnityToLua flags and calls.
 */
using System.Net.Sockets;
using System;
using UnityEngine;
using System.Net;

public class ClientConnect
{
    public static ClientConnect Instance;

    public string IP = "127.0.0.1";
    public int Port = 4444;

    public bool Connected
    {
        // Reports only the socket's own last-known state. IsConnected also polls the socket, so it
        // can see a peer close that this property misses.
        get { return clientSocket != null && clientSocket.Connected; }
    }

    Socket clientSocket;
    /// <summary>
    /// Set by DisConnect and cleared by ConnectServer. The receive callbacks read it to tell a
    /// local disconnect from one made by the peer.
    /// </summary>
    bool disConnecting;

    /// <summary>
    /// Reused for every message's length prefix. headReceived tracks how much of it is filled.
    /// </summary>
    byte[] headData = new byte[4];

    /// <summary>
    /// Caps the first body allocation, so a large declared length is not allocated all at once.
    /// Receive grows the buffer as the bytes arrive.
    /// </summary>
    const int InitialBodyBuffer = 8192;

    public bool IsConnected()
    {
        if (clientSocket == null)
        {
            return false;
        }
        try
        {
            // Poll waits 1000 microseconds. If the socket is readable but has 0 bytes available,
            // the peer has closed the connection. Any exception from polling also counts as
            // disconnected.
            if ((clientSocket.Poll(1000, SelectMode.SelectRead) && (clientSocket.Available == 0)) || !clientSocket.Connected)
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// 连接服务器
    /// </summary>
    public void ConnectServer()
    {
        // Returns early while the link is live, so repeated calls don't open a second socket.
        if (IsConnected())
            return;

        var list = Dns.GetHostAddresses(IP);

        // The socket of an earlier link is closed before it is replaced.
        if (clientSocket != null)
        {
            clientSocket.Close();
        }
        // The address family of the new socket follows the first address returned for IP.
        if (list[0].AddressFamily == AddressFamily.InterNetwork)
        {
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
        else
        {
            clientSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        }
        disConnecting = false;

        IPAddress ipAddress;

        // A literal address is used as is. Otherwise IP is treated as a host name and resolved to
        // its first address.
        if (!IPAddress.TryParse(IP, out ipAddress))
        {
            Debug.Log("游戏服务器域名：" + IP);
            IPHostEntry hostInfo = Dns.GetHostEntry(IP);
            ipAddress = hostInfo.AddressList[0];
        }

        Debug.Log(string.Format("开始连接服务器：{0}:{1}", ipAddress, Port));
        clientSocket.BeginConnect(ipAddress, Port, new AsyncCallback(ConnectCallback), clientSocket);

        // Arms the connect timeout. If the link is still down when ConnectTimeOut fires, it flags the
        // timeout for the scripting layer and closes the socket.
        TimeControl.TC.AddTick(ConnectTimeOut, 3);
    }

    void ConnectTimeOut()
    {
        // Does nothing if the connect has already succeeded. Otherwise it raises the timeout flag
        // and closes the socket, which makes the pending connect fail inside ConnectCallback.
        if (IsConnected()) return;
        Debug.Log("------Timer-----TimeOut");
        UnityToLua.connectTimeout = true;
        clientSocket.Close();
    }

    void SendCallback(IAsyncResult asyncConnect)
    {
        // The socket is taken from the async state rather than the field, so EndSend runs on the
        // socket the send began on.
        Socket client = (Socket)asyncConnect.AsyncState;
        try
        {
            client.EndSend(asyncConnect);
        }
        catch (Exception error)
        {
            Debug.LogError(error.ToString());
        }
    }

    void ConnectCallback(IAsyncResult asyncConnect)
    {
        try
        {
            Socket client = (Socket)asyncConnect.AsyncState;

            client.EndConnect(asyncConnect);

            Debug.Log("服务器连接成功！");
            // Starts the receive loop by asking for a full 4-byte header. The isConnected flag is
            // raised only after that request is queued.
            clientSocket.BeginReceive(headData, 0, headData.Length, SocketFlags.None, RecvHeader, clientSocket);
            UnityToLua.isConnected = true;
        }
        catch (Exception)
        {
            // A failed or closed connect ends up here. Only a log line is written, and no flag is
            // set.
            Debug.Log("-----------TimeOut");
        }
    }

    /// <summary>
    /// Header bytes received so far. A receive can return fewer than 4, so the rest is requested
    /// starting at offset headReceived.
    /// </summary>
    int headReceived = 0;

    void RecvHeader(IAsyncResult aResult)
    {
        try
        {
            if (!IsConnected())
            {
                // Unless the scripts asked for it, the other side closed the link.
                if (!disConnecting) UnityToLua.isDisConnected = true;
                return;
            }
            // EndReceive can return fewer bytes than requested. For example, if 1 byte arrives and
            // then 3, the second request starts at offset 1 and asks for 3.
            headReceived += clientSocket.EndReceive(aResult);
            if (headReceived == headData.Length)
            {
                headReceived = 0;
                // The length is read in the host's byte order. On a little-endian machine the
                // bytes 10 00 00 00 give 16.
                int bodyLen = BitConverter.ToInt32(headData, 0);
                if (bodyLen < 0)
                {
                    Debug.Log("RecvHeader   invalid body length " + bodyLen);
                    clientSocket.Close();
                    return;
                }

                var socketData = new SocketData();
                socketData.bodySize = bodyLen;
                // A 20000-byte body first gets an 8192-byte buffer, while a 100-byte body gets
                // exactly 100.
                socketData.bodyData = new byte[Math.Min(bodyLen, InitialBodyBuffer)];
                clientSocket.BeginReceive(socketData.bodyData, 0, socketData.bodyData.Length, SocketFlags.None, Receive, socketData);
            }
            else
            {
                // Requests only the header bytes still missing, at the offset where the last read
                // stopped.
                clientSocket.BeginReceive(headData, headReceived, headData.Length - headReceived, SocketFlags.None, RecvHeader, clientSocket);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(string.Format("clientSocket.Connected   {0}\nRecvHeader   {1}", clientSocket.Connected, ex.ToString()));
        }
    }
    void Receive(IAsyncResult asyncConnect)
    {
        try
        {
            if (!IsConnected())
            {
                // Unless the scripts asked for it, the other side closed the link.
                if (!disConnecting) UnityToLua.isDisConnected = true;
                return;
            }
            SocketData socketData = asyncConnect.AsyncState as SocketData;
            socketData.nowSize += clientSocket.EndReceive(asyncConnect);//接着再接收
            // A body is complete only when nowSize reaches the declared size. A body of 0 bytes
            // produces no packet, and the loop moves straight on to the next header.
            if (socketData.nowSize == socketData.bodySize)
            {
                //这里进行粘包处理    
                //创建新的一个包保存接收来的数据    
                if (socketData.bodySize > 0)
                {
                    byte[] newPacket = new byte[socketData.bodySize];
                    // Copies exactly bodySize bytes, so the consumer gets an array of the
                    // message's own length.
                    Array.Copy(socketData.bodyData, 0, newPacket, 0, socketData.bodySize);
                    SocketReceive.GetDataFromServer(newPacket);
                }
                // Going back to RecvHeader keeps the loop alive. RecvHeader reads clientSocket
                // directly, so the state passed here is not used.
                clientSocket.BeginReceive(headData, 0, headData.Length, SocketFlags.None, RecvHeader, null);//接收包头4个字节//此处相当于循环触发  
            }
            else
            {
                //这里进行分包处理    
                if (socketData.nowSize == socketData.bodyData.Length)
                {
                    // Grows the buffer only once it is full, doubling it but never past bodySize.
                    // With bodySize 20000 it goes 8192 to 16384 to 20000. Widening to long keeps
                    // the doubling from overflowing int.
                    int newLength = (int)Math.Min((long)socketData.bodySize, (long)socketData.bodyData.Length * 2);
                    Array.Resize(ref socketData.bodyData, newLength);
                }
                // Continues filling the buffer from nowSize up to its current length.
                clientSocket.BeginReceive(socketData.bodyData, socketData.nowSize, socketData.bodyData.Length - socketData.nowSize, SocketFlags.None, Receive, socketData);//接着再接收    
            }
        }
        catch (Exception e)
        {
            Debug.Log("Receive   " + e.ToString());
        }
    }
    /// <summary>
    /// 发送二进制
    /// </summary>
    /// <param name="datas"></param>
    /// <returns></returns>
    public void SendData(byte[] datas)
    {
        // Requires ConnectServer to have created clientSocket first. The send is queued, and
        // SendCallback completes it.
        if (clientSocket.Connected)
        {
            clientSocket.BeginSend(datas, 0, datas.Length, SocketFlags.None, new AsyncCallback(SendCallback), clientSocket);
        }
        else
            Debug.Log("SendData     clientSocket.Connected=" + clientSocket.Connected);
    }

    /// <summary>
    /// 断开连接
    /// </summary>
    public void DisConnect()
    {
        if (clientSocket != null)
        {
            // The script hook runs before the socket is torn down. disConnecting is then set, so
            // the receive callbacks that fail afterwards don't report a remote disconnect.
            UnityToLua.CallLua("OnDisconnect");
            disConnecting = true;
            if (clientSocket.Connected)
            {
                clientSocket.Disconnect(true);
            }
            clientSocket.Close();
            Debug.Log("已经成功断开连接。By GameConnect");
        }
    }
}

/// <summary>
/// Tracks one message body in progress. bodySize is the declared length, nowSize counts the bytes
/// received so far, and bodyData may be smaller than bodySize until Receive grows it.
/// </summary>
public class SocketData
{
    public int bodySize;
    public int nowSize;
    public byte[] bodyData;
}
