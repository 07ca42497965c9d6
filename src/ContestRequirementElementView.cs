/*
 * Renders one contest requirement row. Once a view model is assigned, it binds the go and info
 * buttons, the task icons and the boutique name, and sets the detail text and base line once. It
 * subscribes weakly to the UpdateContent property, so UpdateContent reruns whenever that property
 * changes. UpdateContent picks the sprite atlas from the sprite name, sets visibility and tints
 * both icons by name. OnTextureTaskIconChanged resizes the texture once one is loaded.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.ComponentModel;
using UnityEngine;

public class ContestRequirementElementView : BaseCollectionViewCell<ContestRequirementElementViewModel> 
{
	public UILabel LabelTaskDetail;
	public UILabel LabelFulFill;
	public UIButton BtnGo;
	public UIButton BtnInfo;
	public UILabel LabelGo;
	public UISprite ImageLine;
	
	public UITexture TextureTaskIcon;
	public UISprite ImageTaskIcon;
	public UILabel LabelBoutique;
    public UISprite commonSprite;
    public UISprite brandSprite;
    public UISprite CatogerySprite;
    
	protected override void Awake ()
	{
		base.Awake();
		
		this.DelayBind(()=>{
			// Any exception while binding is logged instead of thrown, so a failure can leave the
			// row partly bound.
			try {
				
				// The handler is also called once explicitly at the end of this block, covering a
				// texture already present at bind time.
				TextureTaskIcon.onChange += OnTextureTaskIconChanged;
				var set = this.CreateBindingSet<ContestRequirementElementView, ContestRequirementElementViewModel>();
				
			   	set.Bind(BtnGo).To(vm => vm.SelectTaskCommand);
            	set.Bind(BtnInfo.gameObject).For("active").To(vm => vm.HaveInfo);
            	set.Bind(BtnInfo).To(vm => vm.SelectInfoCommand);
            	set.Bind(TextureTaskIcon).To(vm => vm.TaskTextureName);
            	set.Bind(ImageTaskIcon).To(vm => vm.TaskImageName);
            	set.Bind(LabelBoutique).To(vm => vm.TargetBoutiqueName);
            	set.Apply();
            	AddDisposable(((INotifyPropertyChanged)ViewModel).WeakSubscribe(() => ViewModel.UpdateContent, new System.EventHandler<PropertyChangedEventArgs>(UpdateContent)));
				// These are set only here, so later TaskDetail or ShowBaseLine changes do not
				// update the row.
				LabelTaskDetail.text = ViewModel.TaskDetail;
				ImageLine.gameObject.SetActive(ViewModel.ShowBaseLine);
			
				UpdateContent(null,null);
				OnTextureTaskIconChanged();
			}
			catch (System.Exception ex) {
				Debug.LogError(ex);
			}
		});
		
	}
	
	/// <summary>
	/// Free aspect lets MakePixelPerfect take the texture's native size. Height-based aspect then
	/// keeps that ratio when the height is forced.
	/// </summary>
	void OnTextureTaskIconChanged()
	{
		if(TextureTaskIcon.mainTexture == null)
			return;
		TextureTaskIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		TextureTaskIcon.MakePixelPerfect();
		TextureTaskIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		// Example: native 200x80 gives 80 <= 100, so height 62. Native 100x80 gives 80 > 50, so
		// height 90. Width follows from the kept aspect.
		TextureTaskIcon.height = TextureTaskIcon.height <= TextureTaskIcon.width / 2 ? 62 : 90;
		TextureTaskIcon.MarkAsChanged();	
	}
    
	/// <summary>
	/// Names containing collection use the brand atlas, furniture_type or category use the category
	/// atlas, and all others use the common atlas. Brand rows widen the sprite to 120.
	/// </summary>
	public void UpdateContent(object sender, PropertyChangedEventArgs e)
	{
        if (ImageTaskIcon.spriteName.Contains("furniture_type") || ImageTaskIcon.spriteName.Contains("category") ||ImageTaskIcon.spriteName.Contains("collection"))
        {
            if (ImageTaskIcon.spriteName.Contains("collection"))
            {
                ImageTaskIcon.atlas = brandSprite.atlas;
            }
            else
            {
                ImageTaskIcon.atlas = CatogerySprite.atlas;
            }
            if(ViewModel.isBrand)ImageTaskIcon.width = 120;
        }
        else
        {
            ImageTaskIcon.atlas = commonSprite.atlas;
        }
		BtnGo.gameObject.SetActive(ViewModel.ShowGoBtn);
		LabelFulFill.text = ViewModel.TaskFulFill;
		
		TextureTaskIcon.gameObject.SetActive(ViewModel.TaskTextureName != null);
		ImageTaskIcon.gameObject.SetActive(ViewModel.TaskImageName != null);
		// The go button is reset to normal and its collider re-enabled on every update.
		BtnGo.SetState(UIButtonColor.State.Normal, true);
		BtnGo.gameObject.GetComponent<Collider>().enabled = true;
		// A color tag overrides the name-based tint and returns early, so the texture tint below
		// keeps its previous value.
		if(ViewModel.HaveColorTag){
			ImageTaskIcon.color = ViewModel.SpriteColor;
			return;
		}
        // Sprite names matching any listed substring or exact name are tinted grey, and all others
        // white.
        if (!ImageTaskIcon.spriteName.Contains("furniture_type") && !ImageTaskIcon.spriteName.Contains("category") && !ImageTaskIcon.spriteName.Contains("icon") && !ImageTaskIcon.spriteName.Equals("map") && !ImageTaskIcon.spriteName.Equals("star") && !ImageTaskIcon.spriteName.Equals("show"))
        {
            ImageTaskIcon.color = Color.white;
        }
        else
        {
            ImageTaskIcon.color = Color.grey;
        }
        // Texture names matching the category or makeup substrings, or exactly map, star or show,
        // are grey. A null or empty name falls through to white.
        if (!string.IsNullOrEmpty(ViewModel.TaskTextureName) && (ViewModel.TaskTextureName.Contains("furniture_type") || ViewModel.TaskTextureName.Contains("category") || ViewModel.TaskTextureName.Contains("MetaCategory") || ViewModel.TaskTextureName.Equals("map") || ViewModel.TaskTextureName.Equals("star") || ViewModel.TaskTextureName.Equals("show") || ViewModel.TaskTextureName.Contains("nail_polishes") || ViewModel.TaskTextureName.Contains("mascaras") || ViewModel.TaskTextureName.Contains("lip_glosses") || ViewModel.TaskTextureName.Contains("lip_balms") || ViewModel.TaskTextureName.Contains("lipsticks") || ViewModel.TaskTextureName.Contains("concealers") || ViewModel.TaskTextureName.Contains("eyebrow_pencils") || ViewModel.TaskTextureName.Contains("eye_liners") || ViewModel.TaskTextureName.Contains("lip_liners") || ViewModel.TaskTextureName.Contains("powders") || ViewModel.TaskTextureName.Contains("eye_shadows") || ViewModel.TaskTextureName.Contains("makeupsets") || ViewModel.TaskTextureName.Contains("makeup_removers") || ViewModel.TaskTextureName.Contains("eye_creams") || ViewModel.TaskTextureName.Contains("moisturizers") || ViewModel.TaskTextureName.Contains("serums") || ViewModel.TaskTextureName.Contains("cleansers") || ViewModel.TaskTextureName.Contains("toners") || ViewModel.TaskTextureName.Contains("belts")))
        {
            TextureTaskIcon.color = Color.grey;
        }
        else
        {
            TextureTaskIcon.color = Color.white;
        }
    }
}
