using System;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The engine's frames run until a condition holds, as the game's loop would run them.</summary>
    static class FrameLoop
    {
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }
    }
}
