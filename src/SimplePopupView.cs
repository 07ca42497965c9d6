/*
 * Shows a popup whose OK and close buttons are bound to view-model commands once at load. Its four
 * labels are copied from the static SimplePopupViewModel.Params each time the view is about to
 * appear.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using UnityEngine;

[MvxUnityView("Views/UI/SimplePopupView")]
public class SimplePopupView : BaseViewController<SimplePopupViewModel> {

  public UIButton BtnClose;
  public UIButton BtnOK;
  public UILabel Title;
  public UILabel SubTitle;
  public UILabel Message;
  public UILabel Done;
  
  protected override void ViewDidLoad() {
    base.ViewDidLoad();
    var set = this.CreateBindingSet<SimplePopupView, SimplePopupViewModel>();
    set.Bind(BtnOK).To(vm => vm.OKClickedCommand);
    set.Bind(BtnClose).To(vm => vm.CloseCommand);
    set.Apply();
  }
  
  public override void ViewWillAppear(bool animated) {
    base.ViewWillAppear(animated);
    // These are plain assignments, not bindings, so changes to Params show only on the next
    // appearance.
    Title.text = SimplePopupViewModel.Params.Title;
    SubTitle.text = SimplePopupViewModel.Params.SubTitle;
    Message.text = SimplePopupViewModel.Params.Message;
    Done.text = SimplePopupViewModel.Params.Done;
  }
}
