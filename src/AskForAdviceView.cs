/*
 * Once the view model is bound, the close button is wired to SetEnableCommand with false, and the
 * view model's Enabled, DefaultText, DefaultTitle and DefaultBtnText are mirrored into the widgets
 * through weak subscriptions. The current values are then applied once. Pressing send passes the
 * input's text to SendAdviceCommand. The edit-name button toggles input selection and swaps its
 * own sprite, and submitting the input switches that button off.
 */
using SellaZo;

using UnityEngine;
using UnityEngine.UI;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.CrossCore.WeakSubscription;


public class AskForAdviceView : BaseNetworkViewController<AskForAdviceViewModel> {

	public GameObject SelfContainer;

	public UIInput NameInput;

	public UIButton CloseBtn;

	public UIButton SendBtn;

	public AnimatedSwitchButton EditNameBtn;

	public UILabel Title;

	public UILabel SendBtnText;

	public UITexture Texture;

	protected override void Awake()
	{
		base.Awake();

		this.DelayBind(() => {

			var set = this.CreateBindingSet<AskForAdviceView, AskForAdviceViewModel>();
			set.Bind(CloseBtn).To(vm => vm.SetEnableCommand).CommandParameter(false);
			set.Apply();

			// Weak subscriptions do not keep this view alive, and AddDisposable releases them
			// together with the view.
			AddDisposable(ViewModel.WeakSubscribe((s, e) => OnEnabledChanged(), () => ViewModel.Enabled));
			AddDisposable(ViewModel.WeakSubscribe((s, e) => OnDefaultTextChanged(), () => ViewModel.DefaultText));
			AddDisposable(ViewModel.WeakSubscribe((s, e) => OnTitleChanged(), () => ViewModel.DefaultTitle));
			AddDisposable(ViewModel.WeakSubscribe((s, e) => OnSendBtnTextChanged(), () => ViewModel.DefaultBtnText));

			UIEventListener.Get(this.SendBtn.gameObject).onClick +=  OnSendBtnClick;
			UIEventListener.Get(this.EditNameBtn.gameObject).onClick += OnEditNameClicked;

			this.NameInput.onSubmit.Add(new EventDelegate(() => {
				this.EditNameBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
			}));

			// The subscriptions fire only on later changes, so the current state is pushed into
			// the widgets here once.
			OnEnabledChanged();

			this.SelfContainer.SetActive(this.ViewModel.Enabled);

			this.NameInput.value = this.ViewModel.DefaultText;

			NameInput.selectAllTextOnFocus = true;

			this.Title.text = ViewModel.DefaultTitle;

			this.SendBtnText.text = ViewModel.DefaultBtnText;
		});
	}

	void OnSendBtnTextChanged()
	{
		this.SendBtnText.text = ViewModel.DefaultBtnText;
	}

	void OnTitleChanged()
	{
		this.Title.text = ViewModel.DefaultTitle;
	}

	void OnDefaultTextChanged()
	{
		this.NameInput.value = ViewModel.DefaultText;
	}

	protected override void ViewDidLoad ()
	{
		base.ViewDidLoad ();
	}

	void OnEditNameClicked(GameObject go)
	{
		this.NameInput.isSelected = !NameInput.isSelected;
		// This places the selection end one character before the end of the text: a value of
		// "Alice" gives 4, and an empty value gives -1.
		this.NameInput.selectionEnd = NameInput.value.Length - 1;


		UISprite sprite = this.EditNameBtn.GetComponent<UISprite>();
		if (sprite != null)
		{
			// The sprite follows the switch state as read inside this handler: Off shows
			// "notwork", and any other state shows "btn_setname".
			sprite.spriteName = this.EditNameBtn.State == 
				AnimatedSwitchButton.SwitchButtonState.Off ? "notwork" : "btn_setname";
		}
	}

	void OnEnabledChanged()
	{
		this.SelfContainer.SetActive(this.ViewModel.Enabled);

		if (ViewModel.Enabled)
		{
			if (ViewModel.Texture != null)
			{
				this.Texture.mainTexture = ViewModel.Texture;
				// The height is scaled so the picture keeps its aspect ratio at the widget's
				// width: a 200-wide widget showing a 400x300 texture gives rate 0.5 and height
				// 150.
				float rate = (float)Texture.width / (float)ViewModel.Texture.width;
				Texture.height = (int)(ViewModel.Texture.height * rate);
				NameInput.label.maxLineCount = 1;
			}
		}
		else
		{
			Texture.mainTexture = null;
			// The view model's texture is cleared as well, so a later enable without a new texture
			// leaves the widget empty.
			ViewModel.Texture = null;
			NameInput.label.maxLineCount = 0;
		}
	}

	public override void ViewWillAppear (bool animated)
	{
		base.ViewWillAppear (animated);
	}

	void OnSendBtnClick(GameObject go)
	{
		// Sends whatever text the input currently holds, whether edited or still the default.
		ViewModel.SendAdviceCommand.Execute(NameInput.value);
	}
}
