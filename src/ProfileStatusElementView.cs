/*
 * Shows a profile status cell in one of two layouts, picked by the runtime type of the view
 * model's ProfileStatus: a single row, or a grid of rows cloned from a template. After binding,
 * the view subscribes to ProfileStatus changes and rebuilds the visible layout in
 * OnProfileStatusChanged, which also sets IsCreated. Update then calls the view model's
 * OnCreatedAction on the next frame and clears the flag, so each rebuild triggers that callback
 * once.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;

public class ProfileStatusElementView : BaseCollectionViewCell<ProfileStatusElementViewModel>
{
	public GameObject SimpleStatus;

	public GameObject MultiStatus;

	public UISprite TitleIcon;

	public UILabel TitleLabel;

	public UILabel InformationLabel;

	public UISprite InfoIconObject;

	public UISprite MultiInfoIconObject;

	public UIGrid InfoGrid;

	public UIButton btn;

	public GameObject InfomationTemplete;

	public UILabel MultiTitleLabel;

	public UIGrid MultiInfoGrid;

	private bool IsCreated = false;

	/// <summary>
	/// Rows instantiated for the multi-row layout, kept so the next rebuild can destroy them.
	/// </summary>
	private readonly List<GameObject> multiRows = new List<GameObject>();

	protected override void Awake()
	{
		base.Awake();
		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<ProfileStatusElementView, ProfileStatusElementViewModel>();
			set.Apply();
			// Registered through AddDisposable so it ends with the cell; the direct call two lines
			// down draws the status present at bind time, since no change event has fired yet.
			AddDisposable(ViewModel.WeakSubscribe<BaseProfileStatus>(() => ViewModel.ProfileStatus, (s, e) => this.OnProfileStatusChanged()));
			UIEventListener.Get(btn.gameObject).onClick += OnClick;
			OnProfileStatusChanged();
		});
	}

	private void OnClick(GameObject go)
	{
		ViewModel.ProfileStatus.OnClick();
	}

	private void OnProfileStatusChanged()
	{
		// Both containers are toggled first, so a status of neither type hides both and leaves
		// every label unchanged.
		SimpleStatus.SetActive(ViewModel.ProfileStatus is SimpleProfileStatus);
		MultiStatus.SetActive(ViewModel.ProfileStatus is MutliRowProfileStatus);
		if (ViewModel.ProfileStatus is SimpleProfileStatus)
		{
			var sps = (SimpleProfileStatus)ViewModel.ProfileStatus;
			TitleIcon.spriteName = sps.IconName;
			TitleLabel.text = sps.Title;
			InformationLabel.text = sps.Information;
			if (!String.IsNullOrEmpty(sps.OverrideInfoIcon))
			{
				var color = new Color(0.4f, 0.4f, 0.4f);
				InfoIconObject.spriteName = sps.OverrideInfoIcon;
				InfoIconObject.color = color;
				InformationLabel.color = color;
			}

			// A zero width hides the info icon when the status has no click action; otherwise the
			// width already on the sprite is kept.
			InfoIconObject.width = sps.OnClickAction == null ? 0 : InfoIconObject.width;
			InfoGrid.repositionNow = true;
		}
		else if (ViewModel.ProfileStatus is MutliRowProfileStatus)
		{
			var mrps = (MutliRowProfileStatus)ViewModel.ProfileStatus;
			MultiTitleLabel.text = mrps.Title;
			// Rows are instantiated on every status change; rows from the previous change are
			// destroyed first, so MultiInfoGrid holds only the current set.
			foreach (var row in multiRows)
			{
				// Detaching comes before Destroy because Unity destroys objects at the end of the
				// frame, and the grid would otherwise still count the old row when it repositions.
				row.transform.SetParent(null);
				UnityEngine.Object.Destroy(row);
			}

			multiRows.Clear();
			foreach (var statusEntry in mrps.StatusDic)
			{
				var sps = statusEntry.Value;
				var go = UnityEngine.Object.Instantiate(InfomationTemplete);
				multiRows.Add(go);
				var sb = go.GetComponent<MultiStatusBehaviour>();
				sb.Icon.spriteName = sps.IconName;
				sb.TitleLabel.text = sps.Title;
				sb.InformationLabel.text = sps.Information;
				if (!String.IsNullOrEmpty(sps.OverrideInfoIcon))
				{
					var color = new Color(0.4f, 0.4f, 0.4f);
					sb.Info.spriteName = sps.OverrideInfoIcon;
					sb.Info.color = color;
					sb.InformationLabel.color = color;
				}

				sb.Info.width = sps.OnClickAction == null ? 0 : sb.Info.width;
				// sps is declared inside the loop, so each row's button calls OnClick on its own
				// entry.
				EventDelegate.Add(sb.Btn.onClick, new EventDelegate.Callback(() => sps.OnClick()));
				go.transform.SetParent(MultiInfoGrid.transform);
				go.transform.localScale = Vector3.one;
			}

			MultiInfoIconObject.width = mrps.OnClickAction == null ? 0 : MultiInfoIconObject.width;
			MultiInfoGrid.repositionNow = true;
		}

		IsCreated = true;
	}

	void Update()
	{
		if (IsCreated)
		{
			ViewModel.OnCreatedAction();
			IsCreated = false;
		}
	}
}
