/*
 * Checks that XXTeaFile writes a file that begins with a fixed tag and marker bytes, loads the
 * same string back, loads a too-short file as empty, and still round-trips with the platform set
 * to the macOS editor.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Game.Tests
{
    public class XXTeaFileTests : TestHost
    {
        [Fact]
        public void SavedFileLoadsBackWithItsHeader()
        {
            string file = Path.Combine(Root, "cache", "account.dat");
            XXTeaFile.SaveFileByXXTea(file, "账号=player1;token=abc");

            byte[] saved = File.ReadAllBytes(file);
            Assert.Equal("EncryptXX", Encoding.UTF8.GetString(saved, 0, 9));
            Assert.Equal(new byte[] { 0x00, 0xCC, 0xCC }, new[] { saved[9], saved[10], saved[11] });
            // The text mixes Chinese and ASCII characters, so this checks that multi-byte
            // characters survive the round trip.
            Assert.Equal("账号=player1;token=abc", XXTeaFile.LoadFileByXXTea(file));

            // A file shorter than the header reads as empty.
            File.WriteAllBytes(file, new byte[5]);
            Assert.Equal(string.Empty, XXTeaFile.LoadFileByXXTea(file));

            // The macOS editor saves to the file that it loads.
            UnityEngine.Application.platform = UnityEngine.RuntimePlatform.OSXEditor;
            // The finally block restores LinuxPlayer so that a failing assertion does not leave
            // the platform changed.
            try
            {
                XXTeaFile.SaveFileByXXTea(file, "gold=7");
                Assert.Equal("gold=7", XXTeaFile.LoadFileByXXTea(file));
            }
            finally { UnityEngine.Application.platform = UnityEngine.RuntimePlatform.LinuxPlayer; }
        }
    }
}
