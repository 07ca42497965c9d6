/*
 * Shows one filter option whose visuals depend on its type. On binding it toggles the name,
 * category, color, brand and yes/no widgets from the view model's flags, fills the text fields,
 * and binds selection, the feature icon and the image textures. UpdateContent picks atlas sprites
 * or textures for category and brand, and it runs again whenever the view model's UpdateContent
 * property changes. For the Name type the cell holds a text input whose submitted value is passed
 * to the select command.
 */
using UnityEngine;
using System.ComponentModel;
using System.Linq;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;


public class FilterSubElementView: BaseCollectionViewCell<FilterSubElementViewModel>
{
	public UILabel LabelName;
	public UISprite ColorSprite;
	public UISprite BackgroundColorSprite;
	public UISprite MutliColorSprite;
	public UISprite BrandSprite;
	public UITexture BrandTexture;
	public UISprite CategorySprite;
    public UITexture CategoryTexture;
    public UISprite SelectedLine;
    public UILabel YesNoLabel;
    public UITexture TextureFeatureIcon;
	public UIButton Button;
	public GameObject NameContainer;
    public UIInput Input;

    protected override void Awake()
    {
        base.Awake();

		this.DelayBind(()=>{

		var set = this.CreateBindingSet<FilterSubElementView, FilterSubElementViewModel>();
      
            // Hooked before binding, so the brand texture is resized each time NGUI reports a
            // change to it.
            BrandTexture.onChange += OnBrandTextureChanged;
			LabelName.text = ViewModel.FilterName;
			YesNoLabel.text = ViewModel.FilterName;

			LabelName.gameObject.SetActive(ViewModel.ShowName); 
			CategorySprite.gameObject.SetActive(ViewModel.IsCategory); 
			CategoryTexture.gameObject.SetActive(ViewModel.IsCategory);
			ColorSprite.gameObject.SetActive(ViewModel.IsColor);
			BackgroundColorSprite.gameObject.SetActive(ViewModel.IsColor); 
			MutliColorSprite.gameObject.SetActive(ViewModel.IsMutliColor); 
			BrandSprite.gameObject.SetActive(ViewModel.IsBrand); 
			BrandTexture.gameObject.SetActive(ViewModel.IsBrand); 
			YesNoLabel.gameObject.SetActive(ViewModel.IsYesNo);
          NameContainer.SetActive(ViewModel.Type == FilterSubListType.Name);

			#region Set Input 
			Input.value = ViewModel.FilterNameText;
			#endregion

            // Called once by hand before subscribing, so the initial color and sprite names appear
            // without waiting for a notification.
            UpdateContent(null, null);
            
          

            set.Bind(SelectedLine.gameObject).For("active").To(vm => vm.FilterEnabled);
            set.Bind(TextureFeatureIcon).To(vm => vm.TextureFeatureName);
            set.Bind(TextureFeatureIcon.gameObject).For("active").To(vm => vm.IsFeature);
            set.Bind(BrandTexture).To(vm => vm.BrandSpriteName);
            set.Bind(CategoryTexture).To(vm => vm.CategorySpriteName);

            set.Apply();

			AddDisposable(
				ViewModel.WeakSubscribe(() => ViewModel.UpdateContent, (s, e) => UpdateContent(s, e)));

            UIEventListener.Get(Button.gameObject).onClick = OnButtonClicked;    

		Input.selectAllTextOnFocus = true; 
// Empty submissions are ignored; otherwise the typed text becomes the command's parameter.
Input.onSubmit.Add(new EventDelegate(() => 
{

            GameController.Instance.Log("Value: " + Input.value);

            if (string.IsNullOrEmpty(Input.value))
                return;
				
                ViewModel.SelectTaskCommand.Execute(Input.value);
          

		}
));


		});
    }

    /// <summary>
    /// For the Name type, a click while FilterEnabled is false toggles input focus so text can be
    /// typed, and once it is true the click runs the command with no value. Other types run the
    /// command directly.
    /// </summary>
    private void OnButtonClicked(GameObject go)
    {
        if (ViewModel.Type == FilterSubListType.Name)
        {
            if (!ViewModel.FilterEnabled)
                Input.isSelected = !Input.isSelected;
            else
            {
                ViewModel.SelectTaskCommand.Execute();
            }
        }
        else
        {
            ViewModel.SelectTaskCommand.Execute();
        }
    }
    
    public void UpdateContent(object sender, PropertyChangedEventArgs e)
    {
	ColorSprite.color = ViewModel.SpriteColor;

      if (!string.IsNullOrEmpty(ViewModel.CategorySpriteName))
      {
		// Names containing "images" in any case are treated as texture paths: the sprite is set to
		// "none" and the bound CategoryTexture carries the image instead.
		if ( !ViewModel.CategorySpriteName.ToLower().Contains("images"))
		{
          CategorySprite.spriteName = ViewModel.CategorySpriteName;
		} else{
                CategorySprite.spriteName = "none";
		}
      }

      if (!string.IsNullOrEmpty(ViewModel.BrandSpriteName))
      {
		if ( !ViewModel.BrandSpriteName.ToLower().Contains("images"))
		{
          BrandSprite.spriteName = ViewModel.BrandSpriteName;
          // Native size first, then a fixed height of 75 with the width scaled by the native
          // aspect ratio, as in OnBrandTextureChanged.
          BrandSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
          BrandSprite.MakePixelPerfect();
          BrandSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
          BrandSprite.height = 75;
          BrandSprite.MarkAsChanged();
		} else
        {
            OnBrandTextureChanged();
		}
      }
    }

    /// <summary>
    /// Returns until the texture has a mainTexture; after that the brand sprite name is set to
    /// "none" and the texture is sized to height 75 with its native aspect ratio.
    /// </summary>
    private void OnBrandTextureChanged()
    {
        if (BrandTexture.mainTexture == null)
        {
            return;
        }

        BrandSprite.spriteName = "none";

        BrandTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        BrandTexture.MakePixelPerfect();
        BrandTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        BrandTexture.height = 75;
        BrandTexture.MarkAsChanged();
    }

}
