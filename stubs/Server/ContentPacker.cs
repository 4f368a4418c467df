// Stand-in server: packs the placeholder content into the app's preset files (StreamingAssets/)
// and the update server's files (files/), in the formats the client reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StandIn
{
    /// <summary>
    /// Pack walks Folders and gathers each one's bundle names: its subfolders, plus messagetag for
    /// games. For each version, WriteVersion zips every bundle and adds StreamingAssets.u3d holding
    /// an MD5 manifest. It passes each archive through EncryptionFile.SaveEncryption and writes it
    /// alongside an AssetsList ini that gives each archive's name, MD5 and size. Server copies get
    /// a _version suffix, and changed bundles there gain a version.txt.
    /// </summary>
    public class ContentFolder
    {
        public int Id;
        public int PresetVersion;   // -1: not preset in the app
        public int ServerVersion;
        public string[] Changed;    // bundles whose server copy differs from the preset one
    }

    public static class ContentPacker
    {
        public static readonly ContentFolder[] Folders =
        {
            new ContentFolder { Id = 1, PresetVersion = 2, ServerVersion = 3, Changed = new[] { "_luascripts", "_messagetag" } },
            new ContentFolder { Id = 117, PresetVersion = 1, ServerVersion = 2, Changed = new[] { "luascripts" } },
            new ContentFolder { Id = 119, PresetVersion = -1, ServerVersion = 1, Changed = new string[0] },
            new ContentFolder { Id = 118, PresetVersion = -1, ServerVersion = 1, Changed = new string[0] },
            new ContentFolder { Id = 120, PresetVersion = -1, ServerVersion = 1, Changed = new string[0] },
        };
        public const string ApkName = "GameCentre_2.apk";

        public static void Pack(string contentDir, string outDir, string baseUrl)
        {
            foreach (ContentFolder f in Folders)
            {
                // The hall has its own folder; every game is made from the shared game folder and a
                // tag file naming it.
                string src = Path.Combine(contentDir, f.Id == 1 ? "1" : "game");
                string[] bundles = Directory.GetDirectories(src).Select(Path.GetFileName).Concat(f.Id == 1 ? new string[0] : new[] { "messagetag" })
                    .OrderBy(n => n, StringComparer.Ordinal).ToArray();
                if (f.PresetVersion >= 0)
                    WriteVersion(f, src, bundles, f.PresetVersion, Path.Combine(outDir, "StreamingAssets", f.Id.ToString()), false, baseUrl, "AssetsList.ini");
                WriteVersion(f, src, bundles, f.ServerVersion, Path.Combine(outDir, "files", f.Id.ToString(), "Android"), true, baseUrl, "AssetsList_" + f.ServerVersion + ".ini");
            }
            string res = Path.Combine(outDir, "files", "Res", "Android");
            Directory.CreateDirectory(res);
            File.Copy(Path.Combine(contentDir, "Res", "login_ad.jpg"), Path.Combine(res, "login_ad.jpg"), true);
            string app = Path.Combine(outDir, "files", "app");
            Directory.CreateDirectory(app);
            File.WriteAllBytes(Path.Combine(app, ApkName), Encoding.UTF8.GetBytes("placeholder package " + new string('.', 4096)));
        }

        static void WriteVersion(ContentFolder f, string src, string[] bundles, int version, string dir, bool server, string baseUrl, string listName)
        {
            Directory.CreateDirectory(dir);
            var zips = new Dictionary<string, byte[]>();
            foreach (string b in bundles)
            {
                string folder = Path.Combine(src, b);
                var entries = !Directory.Exists(folder)
                    ? new Dictionary<string, byte[]> { ["assets/" + b + "/messagetag.txt"] = Encoding.UTF8.GetBytes("messagetag=game" + f.Id + "\n") }
                    : Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)
                        .ToDictionary(p => "assets/" + b + "/" + Path.GetRelativePath(folder, p).Replace('\\', '/'), File.ReadAllBytes);
                if (server && f.Changed.Contains(b)) entries["assets/" + b + "/version.txt"] = Encoding.UTF8.GetBytes(version.ToString());
                zips[b + ".u3d"] = Zip(entries);
            }
            string manifest = string.Join("\n", zips.Select(z => z.Key + " " + Md5(z.Value))) + "\n";
            zips["StreamingAssets.u3d"] = Zip(new Dictionary<string, byte[]> { ["AssetBundleManifest"] = Encoding.UTF8.GetBytes(manifest) });

            var list = new StringBuilder();
            list.Append("[Option]\r\n").Append("AssetsVersion=" + version + "\r\n");
            list.Append("AssetsUrl=" + baseUrl + "/files/" + (f.Id == 1 ? "" : f.Id.ToString()) + "\r\n");
            if (f.Id == 1) list.Append("VersionUrl=" + baseUrl + "/files/app/" + ApkName + "\r\n");
            list.Append("[Assets]\r\n");
            foreach (var z in zips)
            {
                byte[] stored = Marked(z.Key, z.Value);
                string name = server ? Path.GetFileNameWithoutExtension(z.Key) + "_" + version + ".u3d" : z.Key;
                File.WriteAllBytes(Path.Combine(dir, name), stored);
                list.Append(Path.GetFileNameWithoutExtension(z.Key) + "_" + version + ".u3d=" + Md5(stored) + "," + stored.Length + "\r\n");
            }
            File.WriteAllText(Path.Combine(dir, listName), list.ToString());
        }

        /// <summary>The bundle as the device stores it: EncryptionFile's marker, made from its device name, then the archive.</summary>
        static byte[] Marked(string deviceName, byte[] zip)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "pack-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            string file = Path.Combine(tmp, deviceName);
            File.WriteAllBytes(file, zip);
            EncryptionFile.SaveEncryption(file);
            byte[] marked = File.ReadAllBytes(file);
            Directory.Delete(tmp, true);
            return marked;
        }

        static byte[] Zip(Dictionary<string, byte[]> entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var e in entries)
                {
                    ZipArchiveEntry entry = zip.CreateEntry(e.Key);
                    entry.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (Stream s = entry.Open()) s.Write(e.Value, 0, e.Value.Length);
                }
            return ms.ToArray();
        }

        public static string Md5(byte[] data) => string.Concat(MD5.HashData(data).Select(b => b.ToString("x2")));
    }
}
