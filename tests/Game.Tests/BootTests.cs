// Job 1 from the program's start: the player (its own process, as a user runs it) builds the boot
// scene, and AppDelegate goes through Setup, App and StartViewModel (content check against the server
// stand-in, app.db, user.db created) to the main menu, whose status bar shows the user's values; the
// next start opens the same user.db.
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        static string Play(string data, string commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            start.Environment["GAME_DATA_DIR"] = data;
            start.Environment["GAME_SERVER_BUNDLES"] = Directory.CreateDirectory(Path.Combine(data, "bundles")).FullName;
            start.Environment["GAME_SERVER_URL"] = TestServer.FreeUrl();
            start.Environment.Remove("GAME_ASSETS_DIR");
            using (var player = Process.Start(start))
            {
                player.StandardInput.Write(commands);
                player.StandardInput.Close();
                var error = player.StandardError.ReadToEndAsync();
                string output = player.StandardOutput.ReadToEnd();
                Assert.True(player.WaitForExit(120000));
                return output + error.Result;
            }
        }

        [Fact]
        public void TheGameStartsToTheMainMenuWithTheUsersValuesAndTheNextStartOpensTheSameUserDb()
        {
            string data = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N"));
            string first = Play(data, "frames 150\ntree\nquit\n");
            Assert.Contains("Showing ViewModel MainMenuViewModel", first);
            Assert.Contains("Creating userdb:" + Path.Combine(data, "persistent", "user.db"), first);
            Assert.Contains("\n    MainMenuView", first);
            Assert.Contains("LevelLabel \"Lv1\"", first);
            Assert.Contains("CoinLabel \"0\"", first);
            Assert.DoesNotContain("constructor init failed", first);

            string second = Play(data, "frames 150\ntree\nquit\n");
            Assert.DoesNotContain("Creating userdb", second);
            Assert.Contains("Showing ViewModel MainMenuViewModel", second);
            Assert.Contains("LevelLabel \"Lv1\"", second);
        }
    }
}
