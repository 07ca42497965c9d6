using System;
using System.IO;

namespace Game.Tests
{
    /// <summary>The repository's engine assets folder (src/Assets, with the balancing CSVs), found upward from the test run.</summary>
    static class TestAssets
    {
        public static string Dir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string assets = Path.Combine(dir.FullName, "src", "Assets");
                if (Directory.Exists(Path.Combine(assets, "Project", "CSV")))
                    return assets;
            }
            throw new DirectoryNotFoundException("src/Assets/Project/CSV");
        }
    }
}
