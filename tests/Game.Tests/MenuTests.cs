using System;
using SellaZo.Services;
using Xunit;
using PopupState = SellaZo.Services.QueuePopupService.QueuePopupState;

namespace Game.Tests
{
    public class MenuTests
    {
        class Popup : IPopupViewModel
        {
            public IUIControllerViewModel LastViewModel { get; set; }
            public bool Enabled { get; set; }
            public Action OnCloseAction { get; set; }
            public int Closed;
            public void OnUIClosed() { Closed++; }
        }

        [Fact]
        public void PopupStatesLeaveTheQueueInTheOrderTheyCameAndNoneWhenEmpty()
        {
            var queue = new QueuePopupService();
            queue.EnqueuePopupState(PopupState.SalesReport);
            queue.EnqueuePopupState(PopupState.Levelup);
            queue.EnqueuePopupState(PopupState.SalesReport);

            Assert.True(queue.IsPopupStateAtTop(PopupState.SalesReport));
            Assert.True(queue.HaveLevelUpPopupInQueue());
            Assert.Equal(PopupState.SalesReport, queue.DequeuePopupState());
            Assert.Equal(PopupState.Levelup, queue.DequeuePopupState());
            Assert.False(queue.HaveLevelUpPopupInQueue());
            Assert.Equal(PopupState.SalesReport, queue.DequeuePopupState());
            Assert.Equal(0, queue.QueueCount);
            Assert.Equal(PopupState.None, queue.DequeuePopupState());
            Assert.False(queue.IsPopupStateAtTop(PopupState.None));
        }

        [Fact]
        public void APopupShownOverAnotherWaitsForItToCloseThenTheNextFollows()
        {
            var ui = OMGUIController.Instance;
            var first = new Popup();
            var second = new Popup();
            var third = new Popup();
            bool firstCloseActionRan = false;

            ui.ShowViewModel(first);
            first.OnCloseAction += () => firstCloseActionRan = true;
            ui.ShowViewModel(second);
            ui.ShowViewModel(third);
            Assert.True(first.Enabled);
            Assert.False(second.Enabled);
            Assert.False(third.Enabled);

            ui.CloseViewModel(first);
            Assert.False(first.Enabled);
            Assert.True(firstCloseActionRan);
            Assert.Equal(1, first.Closed);
            Assert.True(second.Enabled);
            Assert.False(third.Enabled);

            ui.CloseViewModel(second);
            Assert.True(third.Enabled);
            ui.CloseViewModel(third);
            Assert.False(third.Enabled);
            Assert.Null(third.OnCloseAction);
        }

        [Fact]
        public void SoundAndMusicSwitchesLastIntoTheNextRun()
        {
            var settings = new SoundService();
            settings.MusicOn = false;
            settings.SFXOn = true;
            var nextRun = new SoundService();
            Assert.False(nextRun.MusicOn);
            Assert.True(nextRun.SFXOn);
            nextRun.MusicOn = true;
            nextRun.SFXOn = false;
            Assert.True(new SoundService().MusicOn);
            Assert.False(new SoundService().SFXOn);
            nextRun.SFXOn = true;
        }

        [Fact]
        public void StatusBarConversionsFormatAndCompareByValue()
        {
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Equal("Lv7", Converters.StringFormat.Convert(7, typeof(string), "Lv{0}", culture));
            Assert.Equal(false, Converters.NotEqualTo.Convert(0L, typeof(bool), 0, culture));
            Assert.Equal(true, Converters.NotEqualTo.Convert("hi", typeof(bool), string.Empty, culture));
            Assert.Equal(true, Converters.GreaterThanOrEqualTo.Convert(5, typeof(bool), 5, culture));
            Assert.Equal(false, Converters.GreaterThan.Convert(5, typeof(bool), 5, culture));
            Assert.Equal("12,500", new Converters.DecimalFormat().Convert(12500, typeof(string), "N0", culture));
        }
    }
}
