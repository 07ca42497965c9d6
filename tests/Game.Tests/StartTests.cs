using EvdaFen;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        public StartTests() { EngineHost.Reset(); }

        [Fact]
        public void VersionCodeIsTheMinorPartAndZeroWithoutOne()
        {
            Assert.Equal(15, VersionController.GetVersionCode("2.15"));
            Assert.Equal(42, VersionController.GetVersionCode("1.42.3"));
            Assert.Equal(0, VersionController.GetVersionCode("7"));
            Assert.Equal(0, VersionController.GetVersionCode(null));
        }

        [Fact]
        public void FeaturesOpenFromTheMinimumOfThisPlatformsVersionObject()
        {
            var details = new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" };
            if (!ApplicationDetails.Has(ApplicationSkin.Evnenor))
                ApplicationDetails.Add(ApplicationSkin.Evnenor, details);
            var skinBefore = ApplicationDetails.CurrentSkin;
            ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;

            var controller = new GameObject("VersionController").AddComponent<VersionController>();
            controller.AndroidVersionControlObject = new VersionControlObject { ShareOutfitMinVersion = 35, ShareBoutiqueMinVersion = 34, ViewProfileMinVersion = 20 };
            controller.IOSVersionControlObject = new VersionControlObject { ViewProfileMinVersion = 99 };

            Assert.Equal(BuildPlatform.Platform.ggl, controller.CurrentPlatform);
            Assert.Equal(34, ((EvdaFenApplicationDetails)ApplicationDetails.CurrentDetails).GetApplicationVersion()[1]);
            Assert.True(controller.ShareBoutiqueEnabled);
            Assert.False(controller.ShareOutfitEnabled);
            Assert.False(controller.ViewProfileEnabled("2.19.0"));
            Assert.True(controller.ViewProfileEnabled("2.20.1"));
            Assert.False(controller.ViewProfileEnabled(""));
            ApplicationDetails.CurrentSkin = skinBefore;
        }

        [Fact]
        public void GameTimeAddsTheTimeAwayToTheStoredGameTime()
        {
            var signOut = new System.DateTime(2026, 1, 1, 12, 0, 0, System.DateTimeKind.Utc);
            GameTime.Calculate(100f, signOut, signOut.AddSeconds(30));
            Assert.Equal(30f, GameTime.ElapsedOfflineGameTime);
            Assert.Equal(130f, GameTime.CurrentGameTime, 3);
            EngineHost.RunFrames(30, 1f / 30f);
            Assert.Equal(131f, GameTime.CurrentGameTime, 1);
            GameTime.Calculate(GameTime.CurrentGameTime, signOut, signOut.AddSeconds(-5));
            Assert.Equal(0f, GameTime.ElapsedOfflineGameTime);
        }
    }
}
