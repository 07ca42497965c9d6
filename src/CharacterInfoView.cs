/*
 * Overlay view that binds the character's name into NameLabel once the view model is bound.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;

[MvxUnityView("Views/WorldOverlay/CharacterInfoView")]
public class CharacterInfoView : BaseView<CharacterViewModel>
{
    public UIFollow Follow;

    public UILabel NameLabel;

    public UISprite StyleSprite;

    public UILabel StyleScoreLabel;

    public UILabel StyleLabel;

    /// <summary>
    /// Searches upward from Follow.Target on every access, so Follow.Target must be set.
    /// </summary>
    public CharacterView CharacterView
    {
        get { return Follow.Target.GetComponentInParent<CharacterView>(); }
    }

    protected override void Awake()
    {
        base.Awake();
        this.DelayBind(() =>
        {
            var set = this.CreateBindingSet<CharacterInfoView, CharacterViewModel>();
            set.Bind(NameLabel).To(vm => vm.CharacterName);

            set.Apply();
        });
    }
}
