/*
 * Renders one requirement row of the requirement collection. Awake defers all setup until the
 * cell's view model is known. At that point it binds the icon texture and sprite names, copies the
 * detail text and baseline flag once, and subscribes UpdateContent to the view model.
 * UpdateContent shows whichever icon has a name, picks the sprite atlas from parts of the sprite
 * name, and tints the icons grey or white by name unless the view model supplies a color.
 * OnTextureTaskIconChanged resizes the texture icon whenever its texture changes.
 */
using System;
using UnityEngine;
using System.ComponentModel;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;

public class ContestRequirementPreviewElementView : BaseCollectionViewCell<ContestRequirementPreviewElementViewModel> 
{
    public UILabel LabelTaskDetail;    
    public UITexture TextureTaskIcon;    
    public UISprite ImageTaskIcon;
    public UISprite ImageLine;

    public UISprite commonSprite;
    public UISprite brandSprite;
    public UISprite CatogerySprite;

    protected override void Awake()
    {
        base.Awake();

        //Since the view creation is now delayed by MvxCollectionView and thus this method is called multiple times
        //and already disposed children will be reinstantiated and cause glitch. So we now wait until the type is identified to bind.
        this.DelayBind(delegate
            {
                // Subscribed before Apply so the resize handler is already in place when the
                // binding sets the texture.
                TextureTaskIcon.onChange += OnTextureTaskIconChanged;

                var set = this.CreateBindingSet<ContestRequirementPreviewElementView, ContestRequirementPreviewElementViewModel>();
                set.Bind(TextureTaskIcon).To(vm => vm.TaskTextureName);
                set.Bind(ImageTaskIcon).To(vm => vm.TaskImageName);
                set.Apply();

                // Reruns UpdateContent whenever the view model raises a change for its
                // UpdateContent property; AddDisposable releases the subscription along with the
                // cell's other disposables.
                AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateContent, UpdateContent));

                // Detail text and baseline visibility are copied once, not bound, so later changes
                // to TaskDetail or ShowBaseLine will not show.
                LabelTaskDetail.text = ViewModel.TaskDetail;
                ImageLine.gameObject.SetActive(ViewModel.ShowBaseLine);
                
                // Called directly because the subscription only reacts to later changes; the
                // handler ignores both arguments, so nulls are fine.
                UpdateContent(null, null);
                // Sizes a texture that was already present when setup finished.
                OnTextureTaskIconChanged();
            });
    }

    private void OnTextureTaskIconChanged()
    {
        // With no texture there is nothing to size; a later onChange will call this again.
        if (TextureTaskIcon.mainTexture == null)
        {
            return;
        }

        // The aspect lock is freed so MakePixelPerfect can take the texture's native size, then
        // locked to height so that setting the height below rescales the width with it.
        TextureTaskIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        TextureTaskIcon.MakePixelPerfect();
        TextureTaskIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        // Worked example: a native 200x80 texture has height 80 <= 200 / 2 = 100, so it becomes 62
        // tall; a 100x80 texture (80 > 50) becomes 90.
        TextureTaskIcon.height = TextureTaskIcon.height <= TextureTaskIcon.width / 2 ? 62 : 90;
        TextureTaskIcon.MarkAsChanged();
    }

    public void UpdateContent(object sender, PropertyChangedEventArgs e)
    {
        // Each icon is shown only when its own name is non-empty, so both, one or neither may be
        // visible.
        TextureTaskIcon.gameObject.SetActive(!string.IsNullOrEmpty(ViewModel.TaskTextureName));
        ImageTaskIcon.gameObject.SetActive(!string.IsNullOrEmpty(ViewModel.TaskImageName));
		
        //set atlas when this content sprite not ic_star, ic_tap,etc
        if (ImageTaskIcon.spriteName.Contains("furniture_type") || ImageTaskIcon.spriteName.Contains("category") || ImageTaskIcon.spriteName.Contains("collection"))
        {
            if (ImageTaskIcon.spriteName.Contains("collection"))
            {
                ImageTaskIcon.atlas = brandSprite.atlas;
            }
            else
            {
                ImageTaskIcon.atlas = CatogerySprite.atlas;
            }
            
            // isBrand widens the sprite to 120 only when one of the special atlases is in use.
            if (ViewModel.isBrand)
            {
                ImageTaskIcon.width = 120;
            }
        }
        else
        {
            ImageTaskIcon.atlas = commonSprite.atlas;
        }

        // A color tag from the view model overrides both name-based tints below and leaves
        // TextureTaskIcon's color unchanged.
        if (ViewModel.HaveColorTag)
        {
            ImageTaskIcon.color = ViewModel.SpriteColor;
        }
        else
        {
            //if this is star, map, icon_, category icon etc, set to gray, otherwise white.
            if (ImageTaskIcon != null)
            {
                // "furniture_type", "category" and "icon" match anywhere in the name, while "map",
                // "star" and "show" must match exactly; for example "category_x" turns grey but
                // "ic_star" stays white.
                ImageTaskIcon.color =
                    (ImageTaskIcon.spriteName.Contains("furniture_type") ||
                    ImageTaskIcon.spriteName.Contains("category") ||
                    ImageTaskIcon.spriteName.Contains("icon") ||
                    ImageTaskIcon.spriteName.Equals("map") ||
                    ImageTaskIcon.spriteName.Equals("star") ||
                    ImageTaskIcon.spriteName.Equals("show")) ? 
                    Color.grey : 
                    Color.white;

            }

            //if this is star, map, icon_, category icon etc, set to gray, otherwise white.
            if (!string.IsNullOrEmpty(ViewModel.TaskTextureName))
            {
                // Texture names are checked against a longer list that includes product-type
                // fragments; the empty check above keeps Contains from running on a null name.
                TextureTaskIcon.color =
                    (ViewModel.TaskTextureName.Contains("furniture_type") ||
                    ViewModel.TaskTextureName.Contains("category") ||
                    ViewModel.TaskTextureName.Contains("MetaCategory") ||
                    ViewModel.TaskTextureName.Equals("map") ||
                    ViewModel.TaskTextureName.Equals("star") ||
                    ViewModel.TaskTextureName.Equals("show") ||
                    ViewModel.TaskTextureName.Contains("nail_polishes") ||
                    ViewModel.TaskTextureName.Contains("mascaras") ||
                    ViewModel.TaskTextureName.Contains("lip_glosses") ||
                    ViewModel.TaskTextureName.Contains("lip_balms") ||
                    ViewModel.TaskTextureName.Contains("lipsticks") ||
                    ViewModel.TaskTextureName.Contains("concealers") ||
                    ViewModel.TaskTextureName.Contains("eyebrow_pencils") ||
                    ViewModel.TaskTextureName.Contains("eye_liners") ||
                    ViewModel.TaskTextureName.Contains("lip_liners") ||
                    ViewModel.TaskTextureName.Contains("powders") ||
                    ViewModel.TaskTextureName.Contains("eye_shadows") ||
                    ViewModel.TaskTextureName.Contains("makeupsets") ||
                    ViewModel.TaskTextureName.Contains("makeup_removers") ||
                    ViewModel.TaskTextureName.Contains("eye_creams") ||
                    ViewModel.TaskTextureName.Contains("moisturizers") ||
                    ViewModel.TaskTextureName.Contains("serums") ||
                    ViewModel.TaskTextureName.Contains("cleansers") ||
                    ViewModel.TaskTextureName.Contains("toners") ||
                    ViewModel.TaskTextureName.Contains("belts")) ?
                    Color.grey :
                    Color.white;

            }
        }

    }     
}
