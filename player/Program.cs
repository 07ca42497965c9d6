// The start: does the engine player's part. Builds the boot scene, runs frames, reads typed lines.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("player: the boot scene is not built yet (see README)");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit") break;
            }
            return 0;
        }
    }
}
