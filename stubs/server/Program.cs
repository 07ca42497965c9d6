// Stand-in for the game's servers: run alone (dotnet run --project stubs/server), it listens where GAME_SERVER_URL points.
using System;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = GameServer.StartFromSetting();
            if (server == null)
            {
                Console.Error.WriteLine("GAME_SERVER_URL does not name a free port on this machine");
                return 1;
            }
            Console.WriteLine("game server stand-in at {0}, bundles from {1}", server.BaseUrl, server.BundleFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
