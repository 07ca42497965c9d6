/// <summary>
/// Holds a tag to download together with its level, a force flag, a history-check flag and a
/// progress object. The constructor creates a new NewBundleProgress when none is passed.
/// </summary>
public struct TagToDownload
{
	public string Tag;
	public int Level;
	public bool ForceDownload;
	public bool CheckedHistory;
	public NewBundleProgress NewBundleProgress;

	public TagToDownload (string tag, int level = 0, bool forceDownload = false, bool checkHistory = true, NewBundleProgress newBundleProgress = null)
	{
		Tag = tag;
		Level = level;
		ForceDownload = forceDownload;
		CheckedHistory = checkHistory;
		if (newBundleProgress == null) {
			this.NewBundleProgress = new NewBundleProgress ();
		} else {
			this.NewBundleProgress = newBundleProgress;
		}
	}
}
