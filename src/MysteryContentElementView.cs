/*
 * Shows one mystery-set content cell. It binds the open button to the view model's command and the
 * texture to its thumbnail. It then shows either the content texture or a box sprite, depending on
 * whether the user service reports the content as unlocked, and checks again when
 * MysterySetContent changes.
 */
using System.Linq.Expressions;
using Cirrious.MvvmCross.Binding.BindingContext;
using SellaZo.Models.DB;
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;

public class MysteryContentElementView : BaseCollectionViewCell<MysteryContentElementViewModel>
{
    public UITexture ContentTexture;
    public UIButton OpenButton;
    public UISprite BoxSprite;

    protected override void Awake() {
        base.Awake();

        this.DelayBind(() => {  var _vm = ViewModel; 
            var set = this.CreateBindingSet<MysteryContentElementView, MysteryContentElementViewModel>();
            set.Bind( OpenButton ).To( (vm)=>vm.OnOpenCommand );
            set.Bind( ContentTexture ).To( (vm)=>vm.Thumbnail );
            set.Apply();

            AddDisposable(_vm.WeakSubscribe(()=>_vm.MysterySetContent , (s,e)=>OnMysteryContentStateChanged() ));

            // The view model's handler runs first, then visibility is set so the cell reflects the
            // current content at once.
            ViewModel.OnMysteryContentChanged();
            OnMysteryContentStateChanged();
        });
    }

    private void OnMysteryContentStateChanged()
    {
        // The unlock check uses the content's type name and id. Unlocked content shows its
        // texture; otherwise the box sprite stands in for it.
        if(ViewModel.UserDataService.HasUserUnlockItem(ViewModel.MysterySetContent.ContentTypeName, ViewModel.MysterySetContent.ContentId))
        {
            BoxSprite.gameObject.SetActive(false);
            ContentTexture.gameObject.SetActive(true);
        }
        else
        {
            BoxSprite.gameObject.SetActive(true);
            ContentTexture.gameObject.SetActive(false);
        }
    }
}
