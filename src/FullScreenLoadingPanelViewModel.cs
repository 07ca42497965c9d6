using System;

/// <summary>
/// Full-screen panel shown while something (a boutique) loads; holds what is loaded and the
/// callback to run once loaded.
/// </summary>
public class FullScreenLoadingPanelViewModel : BaseViewModel
{
	public enum LoadType
	{
		BOUTIQUE
	}

	public class Parameters
	{
		public LoadType LoadType { get; set; }
		public int Id { get; set; }
		public Action Callback { get; set; }
	}

	public LoadType Type { get; private set; }
	public int Id { get; private set; }
	public Action Callback { get; private set; }

	public void Init(Parameters p)
	{
		Type = p.LoadType;
		Id = p.Id;
		Callback = p.Callback;
	}

	/// <summary>
	/// Makes the boutique current and loads it, runs the callback, then closes.
	/// </summary>
	public override void Start()
	{
		base.Start();
		GameController.Instance.SetCurrentBoutiqueId(Id);
		GameController.Instance.LoadWholeShop();
		if (Callback != null)
			Callback();
		Close(this);
	}
}
