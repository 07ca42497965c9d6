/*
 * Binds a contest indicator's button, optional mini icon, status label and tick to its view model
 * once one is assigned, and forwards show-permission changes to it.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;

[MvxUnityView("Views/UI/ContestIndicatorView")]
public class ContestIndicatorView : BaseView<ContestIndicatorViewModel>
{
	public UITexture ContestMiniIconTexture;
	public UIButton Button;
	public UILabel StatusLabel;
    public GameObject ImageTick;
	protected override void Awake ()
	{
		base.Awake ();
        this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ContestIndicatorView, ContestIndicatorViewModel>();
                set.Bind(Button).To(vm => vm.ShowContestDetailsCommand);
                // The texture field may be left unassigned, in which case its binding is skipped.
                if (ContestMiniIconTexture != null)
                {
                    set.Bind(ContestMiniIconTexture).To(vm => vm.Texture);
                }
                set.Bind(StatusLabel).To(vm => vm.StatusMessage);
                set.Bind(Button.gameObject).For("active").To(vm => vm.IsShow);
                set.Bind(ImageTick).For("active").To(vm => vm.ShowTick);
                set.Apply();
            });

	}
	/// <summary>
	/// Calls made before a view model exists are dropped, not queued.
	/// </summary>
	public void OnCanShowChanged(bool canShow)
	{
        if (ViewModel != null)
        {
            ViewModel.OnCanShowChanged(canShow);
        }
	}

}
