using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

// Harmony's patches and the engine stand-in are shared by every test: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeakTextChatScrollbar.Tests
{
    /// <summary>
    /// Loads the plug-in as the example does, with the plug-in's log captured; afterwards the
    /// plug-in is unloaded and all the test made is destroyed.
    /// </summary>
    public abstract class WorldTest : IDisposable
    {
        protected readonly StringWriter log = new StringWriter();
        protected readonly World world;

        protected WorldTest()
        {
            Console.SetOut(log);
            world = World.Load();
        }

        public void Dispose()
        {
            foreach (GameObject go in new[] { world.manager, world.chat.gameObject, world.cursorHandler, world.eventSystem })
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        protected static string[] Names(Transform parent) =>
            Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject.name).ToArray();
    }
}
