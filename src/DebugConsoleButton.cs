using UnityEngine;

/// <summary>
/// The developer menu's button that opens the debug console; the cheat toggle enables and disables it.
/// </summary>
public class DebugConsoleButton : MonoBehaviour
{
}
