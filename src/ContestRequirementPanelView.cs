/*
 * Binds a contest requirement popup to its view model, then sizes and places it once it is shown.
 * ViewDidLoad connects the labels, buttons and requirement collection through one binding set.
 * PositionType decides whether the title button navigates to the contest (Boutique) or the title
 * info image is hidden and the web search button is re-anchored. ViewDidAppear relies on the
 * collection children created by that binding: it grows the window background by 106 per item over
 * a base of 195 and tints the remaining time label by contest kind. It then places the window and
 * arrow by position type and, for Boutique, by camera aspect ratio.
 */
using UnityEngine;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;

[MvxUnityView("Views/UI/ContestRequirementPanelView")]
public class ContestRequirementPanelView : BaseCollectionViewController<ContestRequirementPanelViewModel>
{
    public UITexture ContestMiniIconTexture;
    public UIWidget DetailsContainer;
    public UILabel TitleLabel;
    public UILabel Descriptionlabel;
    public UILabel RemainTimeLabel;
    public UILabel KeyLabel;
    public UIGrid Grid;
    public UIButton EnterContestButton;
    public UIButton CloseButton;
    public UIButton ContestTitleButton;
    public UISprite ImageWindow;
    public UISprite ImageArrow;
    public UISprite ImageTitleInfo;
    public UIButton BtnWebSearch;
    public UIWidget TitleAnchorPoint;

    protected override void ViewDidLoad()
    {        
        base.ViewDidLoad();

        var set = this.CreateBindingSet<ContestRequirementPanelView, ContestRequirementPanelViewModel>();
        set.Bind(BtnWebSearch).To(vm => vm.ShowWebSearch); 
        set.Bind(ContestMiniIconTexture).To(vm => vm.Texture);
        set.Bind(TitleLabel).To(vm => vm.Title);
        set.Bind(RemainTimeLabel).To(vm => vm.RemainTime);
        set.Bind(KeyLabel).To(vm => vm.ReqKeys);

        // PositionType is read only once, at load, so a later change to it neither rebinds the
        // title button nor restores the info image.
        if (ViewModel.PositionType == ContestIndicatorPosition.Boutique)
        {
            set.Bind(ContestTitleButton).To(vm => vm.GoToContestCommand);
        }
        else
        {
            ImageTitleInfo.gameObject.SetActive(false);

            // Outside Boutique, the web search button is anchored to TitleAnchorPoint so it takes
            // the hidden info image's place; the null check skips this when the button has no
            // UIWidget.
            UIWidget widget = this.BtnWebSearch.gameObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.SetAnchor(this.TitleAnchorPoint.transform);
                widget.UpdateAnchors();
            }
        }

        set.Bind(Descriptionlabel).To(vm => vm.Description);
        set.Bind(EnterContestButton).To(vm => vm.SubmitCommand);
        // Binds the GameObject's active flag, so the submit button appears and disappears with
        // CanSubmit.
        set.Bind(EnterContestButton.gameObject).For(v => v.active).To(vm => vm.CanSubmit);
        set.Bind(CloseButton).To(vm => vm.CloseCommand);
        // The source is created for CollectionView and assigned as its Source before ItemsSource
        // is bound, so items delivered when Apply runs have a source to render through.
        var source = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = source;
        set.Bind(source).For(x => x.ItemsSource).To(vm => vm.Collection);
        set.Apply();
        // Lays out the grid after Apply so it covers items the binding has just added.
        Grid.Reposition();
    }

    #region IMvxView implementation
    override public void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // Worked example: three items give 195 + 3 * 106 = 513. The count is taken when the view
        // appears, so items added later do not resize the window.
        float height = 195 + (this.CollectionView.ChildList.Count * 106);
        ImageWindow.height = (int)height;

        Grid.Reposition();

        // A daily contest gets a different remaining-time tint from other contests.
        if (ViewModel.Contest.IsDailyContest)
            RemainTimeLabel.color = new Color(0.4196f, 0.3412f, 0.698f);
        else
            RemainTimeLabel.color = new Color(0.2f, 0.2f, 0.2f);
        if (ViewModel.PositionType == ContestIndicatorPosition.Boutique)
        {
            // The bands are tested in order; for example, an aspect of 1.775 misses the first band
            // and lands in the second, giving x 165, while 1.7 matches no band and falls to x 100;
            // y stays 300 in every case.
            if (Camera.main.aspect > 1.49f && Camera.main.aspect < 1.51f)
            {
                ImageWindow.transform.localPosition = new Vector3(55f, 300f, 0f);
            }
            else if(Camera.main.aspect > 1.77f && Camera.main.aspect < 1.78f)
            {
                ImageWindow.transform.localPosition = new Vector3(165f, 300f, 0f);
            }
            else if(Camera.main.aspect > 1.30f && Camera.main.aspect < 1.34f)
            {
                ImageWindow.transform.localPosition = new Vector3(-10f, 300f, 0f);
            }
            else if (Camera.main.aspect > 1.58f && Camera.main.aspect < 1.61f)
            {
                ImageWindow.transform.localPosition = new Vector3(95f, 300f, 0f);
            }
            else
            {
                ImageWindow.transform.localPosition = new Vector3(100f, 300f, 0f);
            }

            // The arrow's x changes sign between the two layouts, -236 for Boutique and 215
            // otherwise.
            ImageArrow.transform.localPosition = new Vector3(-236f, 9.5f, 0f);
        }
        else
        {    
            ImageWindow.transform.localPosition = new Vector3(120f, 300f, 0f);
            ImageArrow.transform.localPosition = new Vector3(215f, 9.5f, 0f);
        }
    }
    #endregion
}
