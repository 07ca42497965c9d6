/*
 * Draws one cell of a special-deal list: an item thumbnail, plus an info box with name and text
 * that can be shown or hidden. The texture is bound once a view model is present. Each frame,
 * Update hides the thumbnail while no texture is loaded and fades it in once one is.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using DG.Tweening;
using UnityEngine;



public class SpecialDealElementView : BaseCollectionViewCell<DealElementViewModel>
{
    public UITexture ItemTexture;

    [Header("Infos")]
    public UIButton InfoButtons;

    public GameObject InfoContainer;

    public UILabel InfoName;
    public UILabel InfoText;
    bool IsUpdatedInfo = false;
    bool IsInfoInited = false;
    bool IsCheckedWear = false;


    bool _InitedInfo;

    /// <summary>
    /// Runs every frame. With no texture the alpha stays 0. Once a texture exists, the sprite is
    /// resized to pixel size and a new 0.2-second linear fade to alpha 1 is started.
    /// </summary>
    public void Update()
    {
        var _drawerThumbnail = ItemTexture.mainTexture == null;
        if (_drawerThumbnail)
        {
            ItemTexture.alpha = 0.0f;
        }
        else
        {
            ItemTexture.MakePixelPerfect();
            DOTween.To(() => ItemTexture.alpha, x => ItemTexture.alpha = x, 1f, 0.2f).SetEase(Ease.Linear).Play();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        this.DelayBind(() =>
        {
            var bindingSet = this.CreateBindingSet<SpecialDealElementView, DealElementViewModel>();
            bindingSet.Bind(ItemTexture).To(vm => vm.ItemThumbnail);

            bindingSet.Apply();

            // The info box starts hidden. Its labels are filled once from the view model and are
            // not bound, so later changes do not show.
            InfoContainer.SetActive(false);
            InfoName.text = ViewModel.Name;
            InfoText.text = ViewModel.Info;
        });
    }

    /// <summary>
    /// Clears both info labels and marks the info as updated.
    /// </summary>
    void OnUpdateInfoChanged()
    {
        InfoText.text = string.Empty;
        InfoName.text = string.Empty;
        IsUpdatedInfo = true;
    }

    private void UpdateInfoText(SellaZo.Models.DB.Item item)
    {
    }

    public void DisableInfo()
    {
        // The container is deactivated only if it is active itself, so calling this again does
        // nothing.
        if (InfoContainer.activeSelf)
        {
            InfoContainer.SetActive(false);
        }
    }

    public void EnableInfo()
    {
        InfoContainer.SetActive(true);
    }
}
