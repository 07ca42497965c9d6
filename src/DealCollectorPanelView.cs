/*
 * Modal panel that pages horizontally through a list, with a second collection of indicator cells
 * bound to the same list. A close button is bound to the view model's command, and the panel root
 * is toggled whenever IsShowView changes. Paging records the scroll view's x position when a drag
 * starts. When the drag ends, the distance moved is converted into whole pages by dividing by
 * ImageMain's width and rounding up, and the view model is asked to jump there. OnDragStarted must
 * fire before OnDragFinished so originPosX holds that drag's starting position.
 */
using System;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using UIKit;
using UnityEngine;


/// <summary>
/// お宝帖View
/// </summary>
[MvxUnityView("Views/UI/DealCollectorPanelView")]
public class DealCollectorPanelView : BaseCollectionViewController<DealCollectorPanelViewModel>, IMvxModalUnityView
{
    public GameObject Panel;
    /// <summary>
    /// シリーズ情報のテーブル
    /// </summary>
    public UICollectionView DealCollectorCollection;
    /// <summary>
    /// シリーズ指標表示のテーブル
    /// </summary>
    public UICollectionView DealIndicatorCollection;
    public UISprite ImageMain;
    public UIScrollView DealCollectorScrollView;
    public UIScrollBar ScrollBar;
    public UIButton BtnClose;
    private float originPosX;

	/// <summary>
	/// ビューDidロード
	/// </summary>
	protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        
        var set = this.CreateBindingSet<DealCollectorPanelView, DealCollectorPanelViewModel>();
        var collectorSource = new MvxCollectionViewSource(DealCollectorCollection);
        DealCollectorCollection.Source = collectorSource;
        set.Bind(collectorSource).To(vm => vm.DealCollectorList);
        var indicatorSource = new MvxCollectionViewSource(DealIndicatorCollection);
        DealIndicatorCollection.Source = indicatorSource;
        // Both sources read DealCollectorList, so the indicator row always has one cell per page
        // entry.
        set.Bind(indicatorSource).To(vm => vm.DealCollectorList);
        set.Bind(BtnClose).To(vm => vm.CloseCommand);
        set.Apply();
        
        // Panel visibility follows IsShowView only from this point on, when the property changes.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowView, ShowHideViewChanged));
        
        // NGUI raises these around each user drag, which drives the page snapping below.
        DealCollectorScrollView.onDragStarted += OnDragStarted;
        DealCollectorScrollView.onDragFinished += OnDragFinished;
    }
    
    /// <summary>
    /// Views the model PropertyChanged callback
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="args">Arguments.</param>
    private void ShowHideViewChanged(object sender = null, System.ComponentModel.PropertyChangedEventArgs args = null)
    {
        Panel.SetActive(ViewModel.IsShowView);
    }
    
    /// <summary>
    /// スクロールビューが引っ張られた時に呼ばれるコールバック
    /// </summary>
    void OnDragStarted()
    {
        // The scroll view's own transform moves while its content is dragged, so its local x
        // measures how far the user pulled.
        originPosX = DealCollectorScrollView.transform.localPosition.x;
    }

    /// <summary>
    /// スクロールビューが引っ張られて、指がはなれた時に呼ばれるコールバック
    /// </summary>
    void OnDragFinished()
    {
        if (DealCollectorScrollView == null)
            return;

        Vector3 scrollViewCurPos = DealCollectorScrollView.transform.localPosition;
        // Absolute drag distance in page widths, rounded up: with width 600, start 0 and end -700,
        // 700/600 ≈ 1.17 gives 2. Any nonzero drag gives at least 1, and no movement gives 0.
        int pageDiff = (int)Math.Ceiling((System.Math.Max(scrollViewCurPos.x, originPosX) - System.Math.Min(scrollViewCurPos.x, originPosX)) / ImageMain.width);
        // A drag to the left (x decreases) moves forward: from page 3 with pageDiff 2 the target
        // is 5; a drag to the right gives 1.
        int newPage = scrollViewCurPos.x < originPosX ?  ViewModel.CurrentPageNumber + pageDiff : ViewModel.CurrentPageNumber - pageDiff;
        // Clamped to 0..MaxPageNumber - 1 so a long fling cannot jump past the first or last page.
        if (newPage < 0)
            newPage = 0;
        // With MaxPageNumber 5, a target of 7 becomes 4, the last index.
        if (newPage > ViewModel.MaxPageNumber - 1)
            newPage = ViewModel.MaxPageNumber - 1;
        // The clamped index is handed to the view model, which owns the current page.
        ViewModel.jumpToPage(newPage);
    }

	/// <summary>
	/// Views the will appear.
	/// </summary>
	public override void ViewWillAppear(bool animated)
	{
		// Only forwards to the base lifecycle call; the same holds for the two overrides below.
		base.ViewWillAppear(animated);
    }

	/// <summary>
	/// Views the did appear.
	/// </summary>
	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
        
	}

	/// <summary>
	/// Views the did disappear.
	/// </summary>
	public override void ViewDidDisappear(bool animated)
	{
		base.ViewDidDisappear(animated);
	}
}
