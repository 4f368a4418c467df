/// <summary>
/// Holds connection settings: name, default URL, assets server address and port, game ID and
/// market. The constructor sets every field except GameID, which stays 1.
/// </summary>
public class Config
{
    internal string name = "测试";
    internal string DefaultURL = "http://192.168.7.8/DownLoads/UpdateServer/files";
    internal string AssetsServerIP = "192.168.3.2";
    internal int AssetsServerPort = 8688;
    internal int GameID = 1;
    internal int Market= 1;
    public Config(string _name, string _DefaultURL,string _AssetsServerIP,int _AssetsServerPort,int _Market)
    {
        name = _name;
        DefaultURL = _DefaultURL;
        AssetsServerIP = _AssetsServerIP;
        AssetsServerPort = _AssetsServerPort;
        Market = _Market;
    }
}
