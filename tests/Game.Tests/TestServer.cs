using System;
using System.IO;
using EvdaFen.Net;
using GameServerStandIn;

namespace Game.Tests
{
    /// <summary>One stand-in of the game's servers for the whole test run, at the address the game reads from GAME_SERVER_URL.</summary>
    static class TestServer
    {
        public static readonly GameServer Instance = Start();

        /// <summary>An address on this machine where nothing listens yet.</summary>
        public static string FreeUrl()
        {
            var probe = GameServer.Start();
            probe.Dispose();
            return probe.BaseUrl;
        }

        static GameServer Start()
        {
            // bundles and contest entries of this checkout's tests only: other checkouts' test runs on the machine fill the default folders too
            if (Environment.GetEnvironmentVariable("GAME_SERVER_BUNDLES") == null)
                Environment.SetEnvironmentVariable("GAME_SERVER_BUNDLES", Path.Combine(AppContext.BaseDirectory, "game-server-bundles"));
            if (Environment.GetEnvironmentVariable("GAME_SERVER_DATA") == null)
                Environment.SetEnvironmentVariable("GAME_SERVER_DATA", Path.Combine(AppContext.BaseDirectory, "game-server-data"));
            if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", FreeUrl());
            }
            var server = GameServer.Start(new Uri(HttpRequest.ServerUrl).Port);
            NetworkStatus.NetworkReachability = NetworkStatus.AdapterConnectivity.ReachableViaLocalAreaNetwork;
            return server;
        }
    }
}
