using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh data and writable folder per test, and an empty scene.</summary>
    public abstract class TestHost : IDisposable
    {
        protected readonly string Root;

        protected TestHost()
        {
            EngineLoop.Reset();
            Root = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = Path.Combine(Root, "Data");
            Application.persistentDataPath = Path.Combine(Root, "persistent");
            Directory.CreateDirectory(Application.dataPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            Debug.echo = false;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
