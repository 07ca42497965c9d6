using UnityEngine;

/// <summary>
/// Shows a web page (help, FAQ, forum) to the player; the page opens through the engine, as a link
/// the player follows.
/// </summary>
public static class WebPageService
{
	public static void ShowWebView(string url)
	{
		Application.OpenURL(url);
	}
}
