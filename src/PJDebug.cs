using System;
using UnityEngine;

/// <summary>
/// Wraps UnityEngine.Debug. Log, LogError, LogWarning, LogException, DrawLine and DrawRay do
/// nothing unless isDebug is true. Break, DebugBreak, ClearDeveloperConsole and the console
/// properties always pass through.
/// </summary>
public class PJDebug
{
    public static bool PJDEBUG_MODE = false;
	
    /// <summary>
    /// Copies PJDEBUG_MODE once when the type initializes, since it is declared first. Changing
    /// PJDEBUG_MODE later has no effect, so set isDebug instead.
    /// </summary>
    public static bool isDebug   = PJDEBUG_MODE;
	
	private static string getTimestamp() {
		// UTC with milliseconds and a trailing ": ", for example "14:03:07.250: ", so the message
		// follows directly.
		return DateTime.UtcNow.ToString("HH:mm:ss.fff: ");
    }

    // Logs a message to the Unity Console.
    public static void Log(object obj, UnityEngine.Object context = null)
    {
        if (isDebug)
        {
            // Call the Unity Console Log                       
            if (context == null)
            {
                // A null obj logs only the timestamp.
                UnityEngine.Debug.Log(getTimestamp() + obj);
            }
            else
            {
                UnityEngine.Debug.Log(getTimestamp() + obj, context);
            }
        }
    }

    // Logs an error message to the Unity Console.
    public static void LogError(object obj, UnityEngine.Object context = null)
    {
        if (isDebug)
        {
            // Call the Unity Console Log                       
            if (context == null)
            {
                UnityEngine.Debug.LogError(getTimestamp() + obj);
            }
            else
            {
				UnityEngine.Debug.LogError(getTimestamp() + obj, context);
            }
        }
    }

    // Logs a warning message to the Unity Console.
    public static void LogWarning(object obj, UnityEngine.Object context = null)
    {
        if (isDebug)
        {
            // Call the Unity Console Log                       
            if (context == null)
            {
                UnityEngine.Debug.LogWarning(getTimestamp() + obj);
            }
            else
            {
                UnityEngine.Debug.LogWarning(getTimestamp() + obj, context);
            }
        }
    }

    // Logs an exception message to the Unity Console.
    public static void LogException(System.Exception exception, UnityEngine.Object context = null)
    {
        // No timestamp is added here, unlike the other log methods.
        if (isDebug)
        {
            // Call the Unity Console Log                       
            UnityEngine.Debug.LogException(exception, context);
        }
    }

    // Determined whether to show the console. It is common to activate this is Editor mode when debug mode is activated.
    public static bool developerConsoleVisible
    {
        get
        {
            return UnityEngine.Debug.developerConsoleVisible;
        }

        set
        {
            UnityEngine.Debug.developerConsoleVisible = value;
        }

    }

    // Returns a value indcating whether the build is in debug mode.
    public static bool isDebugBuild
    {
        get
        {
            return UnityEngine.Debug.isDebugBuild;
        }
    }

    // Draw a line in the Scene view.
    public static void DrawLine(Vector3 start, Vector3 end, Color? color = null, float duration = 0.0f, bool depthTest = true)
    {
        // White is used when no color is passed.
        Color c = (color == null) ? Color.white : color.Value;
        if (isDebug)
        {
            UnityEngine.Debug.DrawLine(start, end, c, duration, depthTest);
        }
    }

    // Draw a ray in the Scene view.
    public static void DrawRay(Vector3 start, Vector3 dir, Color? color = null, float duration = 0.0f, bool depthTest = true)
    {
        Color c = (color == null) ? Color.white : color.Value;
        if (isDebug)
        {
            UnityEngine.Debug.DrawRay(start, dir, c, duration, depthTest);
        }
    }

    // Pauses the editor. 
    public static void Break()
    {
        UnityEngine.Debug.Break();
    }
    // Breaks execution of code at the point where it is called.
    public static void DebugBreak()
    {
        UnityEngine.Debug.DebugBreak();
    }


    // Clears errors from the developer console.
    public static void ClearDeveloperConsole()
    {
        UnityEngine.Debug.ClearDeveloperConsole();
    }

}
