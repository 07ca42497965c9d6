/*
 * Shows a download progress overlay while the view model reports IsDownloading. When that flag
 * changes, the container is shown or hidden, moved to TargetGO, and raised above TargetGO's
 * panels. Each FixedUpdate while downloading, it follows TargetGO, scrolls the streaming texture,
 * and copies the character's bundle download progress into the slider and the percent label. When
 * progress reaches 1, it runs FinishDownlaodCommand.
 */
using System;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;

[MvxUnityView("Views/UI/DownloadProgressView")]
public class DownloadProgressView : BaseViewController<DownloadProgressViewModel>
{
    public GameObject TargetGO;
    public GameObject SelfContainer;
    public UISlider Progress;
    public UILabel ProgressText;

    public UITexture StreamingTexture;
    /// <summary>
    /// The full texture width, read once in Awake, is the base that progress scales.
    /// </summary>
    private float StreamingTextureWidth;
    /// <summary>
    /// The horizontal UV offset: it grows by 0.2 per fixed step and returns to 0 after reaching 10.
    /// </summary>
    private float _UVx;

    public UIPanel SelfPanel;

    protected override void Awake()
    {
        base.Awake();
        StreamingTextureWidth = StreamingTexture.width;
        this.DelayBind(() => {
            var set = this.CreateBindingSet<DownloadProgressView, DownloadProgressViewModel>();
            set.Apply();

            this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsDownloading, (s, e) =>
            {
                this.OnIsDownloadingChanged();
            }));
            // Called once right away so the starting IsDownloading state is applied, not only
            // later changes.
            this.OnIsDownloadingChanged();
        });
    }

    void OnIsDownloadingChanged()
    {
        // The streaming texture is hidden on every change.
        this.StreamingTexture.gameObject.SetActive(false);
        this.SelfContainer.SetActive(ViewModel.IsDownloading);
        this.SelfContainer.transform.position = TargetGO.transform.position;
        if (this.ViewModel.IsDownloading)
        {
            this.UpdatePanelDepth();
        }
    }

    /// <summary>
    /// Places SelfPanel two depths above the deepest UIPanel on TargetGO or its parents, including
    /// inactive ones. For example, depths 5 and 12 give 14. With no panel deeper than 0, the result
    /// is 2.
    /// </summary>
    public void UpdatePanelDepth()
    {
        if (this.TargetGO == null)
        {
            Debug.LogError("No Target for DownloadProgressView");
            return;
        }
        UIPanel[] panels = TargetGO.GetComponentsInParent<UIPanel>(true);
        int maxDepth = 0;
        if (panels != null)
        {
            foreach (var panel in panels)
            {
                if (panel.depth > maxDepth)
                {
                    maxDepth = panel.depth;
                }
            }
        }
        this.SelfPanel.depth = maxDepth + 2;
    }

    public void FixedUpdate()
    {
        if (ViewModel.IsDownloading)
        {
            if (_UVx >= 10f) _UVx = 0f;
            this.SelfContainer.transform.position = TargetGO.transform.position;
            // Because _UVx += 0.2f returns the new value, the first offset is 0.2, then 0.4, and
            // so on.
            this.StreamingTexture.uvRect = new Rect(_UVx += 0.2f, 0, 1, 1);
            // The width uses the slider value from the previous step, since Progress.value is only
            // updated below.
            this.StreamingTexture.width = (int)(StreamingTextureWidth * this.Progress.value);
            // check progress
            var progress = ViewModel.Character.BundleDownloadProgress.Progress;
            this.Progress.value = progress;
            // For example, progress 0.45678 becomes 45.678, which rounds to 45.68 and is shown as
            // "45.68%".
            this.ProgressText.text = String.Format("{0}%", System.Math.Round((double)(progress * 100), 2));
            if (progress >= 1)
            {
                this.ViewModel.FinishDownlaodCommand.Execute(null);
            }
        }
    }

}
