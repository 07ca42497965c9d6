// The game's start from the program's start: the player (its own process, as a user runs it) builds the boot
// scene, and AppDelegate goes through Setup, App and StartViewModel (content check against the server
// stand-in, app.db, user.db created) to the main menu, whose status bar shows the user's values; the
// next start opens the same user.db; with the servers out of reach it takes its no-connection path.
// A restart: the restart message quits the running game, and the start that follows comes back to the
// main menu with what the user had.
using System;
using System.Diagnostics;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using SellaZo.Models.Document.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        internal static string Play(string data, string commands, string server = null)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            start.Environment["GAME_DATA_DIR"] = data;
            start.Environment["GAME_SERVER_BUNDLES"] = Directory.CreateDirectory(Path.Combine(data, "bundles")).FullName;
            start.Environment["GAME_SERVER_DATA"] = Path.Combine(data, "server");
            start.Environment["GAME_SERVER_URL"] = server ?? TestServer.FreeUrl();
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
            Assert.Contains("CoinLabel \"2000\"", first);
            Assert.DoesNotContain("constructor init failed", first);

            string second = Play(data, "frames 150\ntree\nquit\n");
            Assert.DoesNotContain("Creating userdb", second);
            Assert.Contains("Showing ViewModel MainMenuViewModel", second);
            Assert.Contains("LevelLabel \"Lv1\"", second);

            // With no server to reach, the start takes the code's own way in without the update check.
            string offline = Play(data + "-offline", "frames 150\ntree\nquit\n", "http://server.invalid/");
            Assert.Contains("Check for Update Exception Handler", offline);
            Assert.Contains("Showing ViewModel MainMenuViewModel", offline);
            Assert.Contains("LevelLabel \"Lv1\"", offline);
        }
    
        /// <summary>A new user's data folder (NAME and a new id under the temp folder) after a first start, its saved user database then changed by CHANGE.</summary>
        internal static string SavedUser(string name, Action<SQLite.SQLiteConnection> change)
        {
            string data = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Play(data, "frames 200\nquit\n");
            using (var saved = new SQLite.SQLiteConnection(Path.Combine(data, "persistent", "user.db"), false))
                change(saved);
            return data;
        }

        /// <summary>The view of this type once it is shown (up to 300 frames of the frame loop), else null.</summary>
        internal static T Shown<T>() where T : UnityEngine.Object
        {
            T view = null;
            for (int frame = 0; frame < 300 && view == null; frame++)
            {
                EngineHost.RunFrame(1f / 30f);
                view = UnityEngine.Object.FindObjectOfType<T>();
            }
            return view;
        }

        /// <summary>
        /// The player's start run in this process until the main menu is bound, then PLAY on it; the
        /// skins' details are the boot scene's own, as in a new process, and go back after.
        /// </summary>
        internal static void InProcess(string data, Action<MainMenuView> play)
        {
            string bundles = TestServer.Instance.BundleFolder;
            TestServer.Instance.BundleFolder = Directory.CreateDirectory(Path.Combine(data, "bundles")).FullName;
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", null);
            Player.Program.Configure();
            var skins = (System.Collections.IDictionary)typeof(EvdaFen.ApplicationDetails).GetField("registered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var registeredBefore = new System.Collections.Hashtable(skins);
            var skinBefore = EvdaFen.ApplicationDetails.CurrentSkin;
            skins.Clear();
            try
            {
                EngineHost.Reset();
                Player.Program.BuildBootScene();
                Player.Program.BuildAppDb();
                MainMenuView menu = null;
                for (int frame = 0; frame < 1500 && (menu == null || menu.ViewModel == null); frame++)
                {
                    EngineHost.RunFrame(1f / 30f);
                    menu = UnityEngine.Object.FindObjectOfType<MainMenuView>();
                    System.Threading.Thread.Sleep(5);
                }
                play(menu);
            }
            finally
            {
                EngineHost.Reset();
                TestServer.Instance.BundleFolder = bundles;
                skins.Clear();
                foreach (System.Collections.DictionaryEntry skin in registeredBefore) skins.Add(skin.Key, skin.Value);
                EvdaFen.ApplicationDetails.CurrentSkin = skinBefore;
            }
        }

        [Fact]
        public void TheRestartMessageQuitsTheGameAndTheNextStartComesBackToTheMainMenu()
        {
            string data = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N"));
            InProcess(data, menu =>
            {
                menu.ViewModel.UserDataService.EarnCoin(120);
                EngineHost.RunFrames(2, 1f / 30f);
                Assert.Equal("2120", menu.StatusBarView.CoinContainer.CoinLabel.text);

                Mvx.Resolve<IMvxMessenger>().Publish(new RestartGameMessage(this));
                for (int frame = 0; frame < 30 && !EngineHost.QuitRequested; frame++)
                    EngineHost.RunFrame(1f / 30f);
                Assert.True(EngineHost.QuitRequested);
            });

            string next = Play(data, "frames 150\ntree\nquit\n");
            Assert.DoesNotContain("Creating userdb", next);
            Assert.Contains("Showing ViewModel MainMenuViewModel", next);
            Assert.Contains("CoinLabel \"2120\"", next);
        }
    }
}
