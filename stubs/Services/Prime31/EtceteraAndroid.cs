// Stand-in for Prime31's Etcetera plugin (native alert prompts: EtceteraAndroid, EtceteraAndroidManager).
using System;

namespace Prime31
{
    /// <summary>There is no screen for a native prompt: it is logged and no answer comes back.</summary>
    public static class EtceteraAndroid
    {
        public static void showAlertPrompt(string title, string message, string promptHint, string promptText,
            string positiveButton, string negativeButton)
        {
            Console.WriteLine("[Etcetera] prompt \"" + title + "\": " + message);
        }
    }

    public static class EtceteraAndroidManager
    {
        public static Action<string> promptFinishedWithTextEvent;
    }
}
