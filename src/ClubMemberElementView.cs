/*
 * Binds a club member cell once its binding context is ready, and the binding set applies no
 * bindings of its own.
 */
using Cirrious.MvvmCross.Binding.BindingContext;

public class ClubMemberElementView : BaseCollectionViewCell<ClubMemberElementViewModel>
{
	protected override void Awake()
	{
		base.Awake();
		
		this.DelayBind(() =>
		{
			var bindingSet = this.CreateBindingSet<ClubMemberElementView, ClubMemberElementViewModel>();
			bindingSet.Apply();
		});
	}
}
