/*
 * Declares payload-free messenger messages for pausing, resuming and restarting the game.
 * HeaderUIMessage carries four flags that tell the header how to show XP, coins and gems, and the
 * slot bar.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

public class PauseGameMessage : MvxMessage
{
    public PauseGameMessage(object sender) : base(sender) { }
}

public class ResumeGameMessage : MvxMessage
{
    public ResumeGameMessage(object sender) : base(sender) { }
}

public class RestartGameMessage : MvxMessage
{
    public RestartGameMessage(object sender) : base(sender) { }
}

public class HeaderUIMessage : MvxMessage
{
    public HeaderUIMessage(object sender) : base(sender) { }
    /// <summary>
    /// Plain settable flags that default to false, so a sender must set every flag it wants on.
    /// </summary>
    public bool ShowXP { get; set; }
    public bool CanExpandSlotBar { get; set; }
    public bool ShowCoinGems { get; set; }
    public bool ForceHideSlotBar { get; set; }
}
