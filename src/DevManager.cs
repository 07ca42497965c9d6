using System.Collections.Generic;

/// <summary>
/// The developer menu: objects register to draw their debug controls in it while it is visible.
/// </summary>
public class DevManager : DevSingleTon<DevManager>
{
	public bool visible;

	private readonly List<object> _registered = new List<object>();

	public void Register(object target)
	{
		if (!_registered.Contains(target))
		{
			_registered.Add(target);
		}
	}

	public void UnRegister(object target)
	{
		_registered.Remove(target);
	}
}
