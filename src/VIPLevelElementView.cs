/*
 * A collection cell for one VIP level in the VIP panel. Each cell registers a toggle with the
 * panel's shared toggle manager and handles that manager's toggle events. On a matching toggle it
 * selects its level and briefly enables the panel's centering controller. It also reacts to view
 * model requests to jump to the user's highest unlocked level or to scroll the clipped parent
 * panel onto itself.
 */
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using SellaZo.Models.DB;
using UnityEngine;

public class VIPLevelElementView : BaseCollectionViewCell<VIPLevelElementViewModel>
{
    public UIButton SelectBtn;

    public UILabel NameLabel;

    private VIPPanelView parentView;

    protected override void Awake()
    {
        base.Awake();


        this.DelayBind(() =>
        {
            var bindings = this.CreateBindingSet<VIPLevelElementView, VIPLevelElementViewModel>();
            NameLabel.text = ViewModel.VIPLevelConfig.DisplayName;

            parentView = VIPPanelView.Instance;

            if (parentView != null)
            {
                // The toggle's container depends on the level. A locked level uses
                // parentView.Empty; an unlocked level 0 uses vip0Layout; any other unlocked level,
                // such as level 3, uses vipLayout. The toggle starts on only when this cell's
                // level is the panel's selected level.
                parentView.LevelToggleManager.AddToggleItem(
                    new ToggleItem
                    {
                        Name = ViewModel.VIPLevelConfig.DisplayName,
                        Button = SelectBtn,
                        Label = NameLabel,
                        Container = !ViewModel.VIPLevelConfig.Unlocked
                            ? parentView.Empty
                            : (ViewModel.VIPLevelConfig.VipLevel != 0
                                ? parentView.vipLayout
                                : parentView.vip0Layout),
                    }, parentView.ViewModel.SelectedVIPLevelConfig.VipLevel == ViewModel.VIPLevelConfig.VipLevel);

                // Every cell adds a handler to the same event, so each toggle runs all handlers.
                // Only the handler whose DisplayName matches selects its level. The centering
                // controller is enabled here and switches itself off in onFinished.
                parentView.LevelToggleManager.OnToggleEnabled += (btn) =>
                {
                    if (btn.Name == ViewModel.VIPLevelConfig.DisplayName)
                    {
                        ViewModel.SelectCommand.Execute();
                        parentView.VIPLevelScrollViewCenterController.onFinished = () => parentView.VIPLevelScrollViewCenterController.enabled = false;
                        parentView.VIPLevelScrollViewCenterController.enabled = true;
                    }

                    // Every handler then recolours the label of the toggle named after the user's
                    // current VIP level.
                    foreach (var button in parentView.LevelToggleManager.ToggleItemList)
                    {
                        if (parentView.ViewModel.UserDataService.CurrentVIPLevelConfig.DisplayName == button.Name)
                        {
                            button.Label.color = new Color(12f / 255f, 150f / 255f, 227f / 255f);
                        }
                    }
                };

                // This initial selection runs only in the cell matching the panel's selected
                // level: a locked level raises the lock alert, and an unlocked one clicks its
                // toggle and selects itself.
                if (parentView.ViewModel.SelectedVIPLevelConfig.VipLevel == ViewModel.VIPLevelConfig.VipLevel)
                {
                    if (!ViewModel.VIPLevelConfig.Unlocked)
                    {
                        ViewModel.LockAlertCommand.Execute();
                    }
                    else
                    {
                        parentView.LevelToggleManager.OnClick(ViewModel.VIPLevelConfig.DisplayName);
                        ViewModel.SelectCommand.Execute();
                    }
                }
            }

            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.GotoHighestUnlocked, OnGotoHighestUnlockedChanged));

            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.OnScroll, (s,e)=>OnScroll()));

            bindings.Apply();
        });

    }

    /// <summary>
    /// The target level comes from the user's VIP points, not from this cell. Its toggle is clicked
    /// by display name, and SelectCommand runs on the panel list entry with the same VipLevel.
    /// </summary>
    private void OnGotoHighestUnlockedChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ViewModel.LockAlertCommand.Execute();
        VIPLevelConfig levelConfig = ViewModel.UserDataService.GetVIP_LevelConfigByPoint(ViewModel.UserDataService.UserData.UserVIP_Pt);

        parentView.LevelToggleManager.OnClick(levelConfig.DisplayName);
        
        parentView.ViewModel.VIPLevelList.Where(x => x.VIPLevelConfig.VipLevel == levelConfig.VipLevel).FirstOrDefault().SelectCommand.Execute();
    }

    /// <summary>
    /// Moves the clipped parent panel so this cell sits at its centre. The cell's panel-space
    /// position is negated and shifted by half the label width. For example, a cell at x = 300 with
    /// a 100-wide label gives a target x of -300 + 50 = -250.
    /// </summary>
    public void OnScroll()
    {
        var panel = NGUITools.FindInParents<UIPanel>(gameObject);
        // Unclipped panels do not scroll, so nothing moves for them.
        if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            var scrollview = panel.GetComponent<UIScrollView>();
            Vector3 worldPos = transform.position;
            Vector3 localPos = -panel.cachedTransform.InverseTransformPoint(worldPos);
            var targetPosition = new Vector3(localPos.x + this.NameLabel.width / 2, localPos.y, localPos.z);

            if (!scrollview.canMoveHorizontally)
            {
                var panelLocalPos = panel.cachedTransform.localPosition;
                targetPosition.x = panelLocalPos.x;
            }
            if (!scrollview.canMoveVertically)
            {
                targetPosition.y = panel.cachedTransform.localPosition.y;
            }
            // The axis clamps above change the target, so the panel keeps its position on a locked
            // axis.
            var springPanel = SpringPanel.Begin(panel.cachedGameObject, targetPosition, 6f);
            // Once the spring stops, the scroll view is pulled back inside its bounds on the axes
            // it can move along.
            springPanel.onFinished = () =>
            {
                 UIScrollView sView = panel.gameObject.GetComponent<UIScrollView>();
                 sView.RestrictWithinBounds(true, sView.canMoveHorizontally, sView.canMoveVertically);
            };
        }
    }
}
