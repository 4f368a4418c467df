using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Game.Tests.FishingSceneLast", "Game.Tests")]

namespace Game.Tests
{
    /// <summary>The fishing scene is loaded over the hall and ends its scene: its tests run last.</summary>
    public class FishingSceneLast : ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName.Contains(nameof(FishingPanelsTests)));
    }

    /// <summary>
    /// A fresh data and writable folder per test; the objects a test adds to the scene are
    /// destroyed after it, and the booted hall, if any, is left as it was.
    /// </summary>
    public abstract class TestHost : IDisposable
    {
        protected readonly string Root;
        readonly string dataPath, persistentPath;
        readonly GameObject[] before;

        protected TestHost(bool bootHall = false)
        {
            if (bootHall) Hall.Boot();
            before = SceneManager.GetActiveScene().GetRootGameObjects();
            dataPath = Application.dataPath;
            persistentPath = Application.persistentDataPath;
            Root = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = Path.Combine(Root, "Data");
            Application.persistentDataPath = Path.Combine(Root, "persistent");
            Directory.CreateDirectory(Application.dataPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            Debug.echo = false;
        }

        public virtual void Dispose()
        {
            foreach (GameObject g in SceneManager.GetActiveScene().GetRootGameObjects().Except(before)) UnityEngine.Object.DestroyImmediate(g);
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentPath;
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
