/*
 * Base view model that exposes a loading status and announces each change to bindings, and logs
 * the previous screen to analytics before the base class closes the view.
 */
using RAIN.Core;
using RAIN.Action;
using RAIN.Memory;

using Cirrious.CrossCore;

using UnityEngine;
using EvdaFen;
using EvdaFen.Net;

using SellaZo.Services;

public abstract class BaseNetworkViewModel : BaseViewModel
{
	LoadingStatus _LoadingStatus;
	protected BaseNetworkViewModel()
	{
	}

	public LoadingStatus LoadStatus
	{
		get
		{
			return _LoadingStatus;
		}
		set
		{
			_LoadingStatus = value;			
			RaisePropertyChanged (() => LoadStatus);
		}
	}

	protected override bool DoClose ()
	{
		OmgGoogleAnalyticsService.Instance.LogPrevScreen ();
		return base.DoClose ();
	}
}
