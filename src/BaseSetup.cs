using Cirrious.MvvmCross.Unity.Platform;

/// <summary>
/// The studio's setup base for its games, on the engine port's setup.
/// </summary>
public abstract class BaseSetup : MvxUnitySetup
{
	protected BaseSetup(IMvxApplicationDelegate applicationDelegate)
		: base(applicationDelegate)
	{
	}
}
