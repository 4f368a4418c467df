/*
 * These tests boot the hall once and check, by where lines fall in the hall log, that seven steps
 * happen in this order: logo, manifest, version reply, script update, local file update, asset
 * loading and the Lua start with the first server list entry. They then check the files written
 * under persistentDataPath, and that the server served the Lua script bundle but not the bgm
 * bundle.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void HallBootsToItsScriptsWithTheServerList()
        {
            Hall.Boot();

            string sg = "gcmain.lua StartWithSG(1, " + Hall.Server.ServerList[0] + ")";
            int[] order =
            {
                Hall.IndexOf("加载Logo界面了呢"),
                Hall.IndexOf("1===GetManifestFileInAsset"),
                Hall.IndexOf("版本服务器返回 BigVersion= 1  AssetsVersion= 3"),
                Hall.IndexOf("2 update: _luascripts.u3d"),
                Hall.IndexOf("=====updateLocalFile"),
                Hall.IndexOf("LoadAssets:"),
                Hall.IndexOf(sg),
            };
            // IndexOf returns -1 for a missing line, so every step must have been logged.
            Assert.DoesNotContain(-1, order);
            // Sorting leaves the array unchanged only if the indices already ascend.
            Assert.Equal(order.OrderBy(i => i), order);

            string device = UnityEngine.Application.persistentDataPath;
            Assert.Contains("AssetsVersion=3", File.ReadAllText(Path.Combine(device, "1", "AssetsList.ini")));
            Assert.Equal("messagetag=hall\n", File.ReadAllText(Path.Combine(device, "messagetag.txt")));
            Assert.True(File.Exists(Path.Combine(device, "117", "AssetsList.ini")));
            lock (Hall.ServerLog)
            {
                Assert.Contains("file: 1/Android/_luascripts_3.u3d", Hall.ServerLog);
                Assert.DoesNotContain("file: 1/Android/_bgm_3.u3d", Hall.ServerLog);
            }
        }
    }
}
