/*
 * Manages the dressing-room backgrounds and a zoomable layer. Every frame, Update loads the VIP
 * shop and daily backgrounds from Resources while their objects are active and unloads them once
 * inactive. It also sets canUnloadDressingRoomBg whenever the VIP, contest or daily background is
 * showing. OnZoom and OnPan tween ZoomObject with DOTween and share one _sequence, so each new
 * request first completes and kills the running one. _startPosition, captured in Awake, is the
 * home position used by zoom level 0 and ResetScale.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using UnityEngine;


[MvxUnityView("Views/WorldOverlay/DressupBgView")]
public class DressupBgView : BaseView<DressupViewModel>
{
    public UIPanel Panel;

    public UITexture TextureContestBg;
    public UITexture DressingRoomBg;
    public UITexture VipShopDressupBg;
    public UITexture DailyRoomBg;

    public static readonly string DailyRoomBgName = "dailyspecial_bg";
    public static readonly string VipShopDressupBgName = "VipShopDressingRoom";

    /// <summary>
    /// Only ever set to true within this class.
    /// </summary>
    public bool canUnloadDressingRoomBg = false;

    public Transform ZoomObject;


    private Vector3 _startPosition;
    private Sequence _sequence;

    /// <summary>
    /// _maxPanY is the y used by zoom level 1 and _minPanY the y used by pan level 2.
    /// </summary>
    private const float _maxPanY = -474f;
    private const float _minPanY = 390f;

    protected override void Awake()
    {
        base.Awake();
        this.DelayBind(() => { });
        // Captured before any zoom runs, so level 0 and ResetScale return to the layout position.
        this._startPosition = ZoomObject.localPosition;
    }

    void Update()
    {
        if (VipShopDressupBg.gameObject.activeSelf)
        {
            // Loading only when the texture is empty makes it happen once per activation rather
            // than every frame.
            if (VipShopDressupBg.mainTexture == null)
            {
                Texture texture = Resources.Load<Texture>(VipShopDressupBgName);
                VipShopDressupBg.mainTexture = texture;
                texture = null;
            }
            this.canUnloadDressingRoomBg = true;
        }
        else if (VipShopDressupBg.mainTexture != null)
        {
            // The texture is detached from the widget before UnloadAsset, so the widget holds no
            // reference to the released asset.
            Texture texture = VipShopDressupBg.mainTexture;
            VipShopDressupBg.mainTexture = null;
            Resources.UnloadAsset(texture);
        }

        // The contest background is not loaded or unloaded here; it only raises the flag.
        if (TextureContestBg.gameObject.activeSelf)
        {
            this.canUnloadDressingRoomBg = true;
        }

        if (DailyRoomBg.gameObject.activeSelf)
        {
            if (DailyRoomBg.mainTexture == null)
            {
                Texture texture = Resources.Load<Texture>(DailyRoomBgName);
                DailyRoomBg.mainTexture = texture;
                texture = null;
            }
            this.canUnloadDressingRoomBg = true;
        }
        else if (DailyRoomBg.mainTexture != null)
        {
            Texture texture = DailyRoomBg.mainTexture;
            DailyRoomBg.mainTexture = null;
            Resources.UnloadAsset(texture);
        }
    }

    /// <summary>
    /// Overrides the base Start with nothing, so the base implementation does not run.
    /// </summary>
    protected override void Start()
    {
    }

    /// <param name="level">
    /// 0: 1X的縮放，回到初始位置
    /// 1: 2.2X的縮放，y = -474，可拖拽
    /// 2: 4X的縮放，y = -1120，但無拖拽
    /// </param>
    public void OnZoom(int level, GameObject go = null, float duration = 0.5f)
    {
        if (this._sequence != null)
        {
            // Kill(true) completes the running tween first, so ZoomObject snaps to its previous
            // target and the new tween starts from there.
            this._sequence.Kill(true);
        }
        // An unknown level keeps the current position with scale one, so it tweens the scale back
        // to 1 without moving.
        Vector3 pos = ZoomObject.localPosition;
        Vector3 scale = Vector3.one;
        switch (level)
        {
            case 0:
                pos = this._startPosition;
                scale = Vector3.one;
                break;
            case 1:
                pos.y = _maxPanY;
                scale = new Vector3(2.2f, 2.2f, 2.2f);
                break;
            case 2:
                pos.y = -1120f;
                scale = new Vector3(4f, 4f, 4f);
                break;
            default:
                break;
        }

        this._sequence = DOTween.Sequence();
        // Position and scale are both inserted at time 0, so they animate in parallel over the
        // same duration.
        this._sequence.Insert(0f, DOTween.To(() => ZoomObject.localPosition, x => ZoomObject.localPosition = x, pos, duration));
        this._sequence.Insert(0f, DOTween.To(() => ZoomObject.localScale, x => ZoomObject.localScale = x, scale, duration));
        this._sequence.Play();
    }


    /// <param name="zoomLevel">
    /// 只有 1 (2.2X的縮放) 時可拖拽
    /// </param>
    /// <param name="panLevel">
    /// 0: y = -390, 1: y = -40, 2: y = 390
    /// </param>
    public void OnPan(int zoomLevel, int panLevel, GameObject go = null, float duration = 0.5f)
    {
        // Panning is allowed only at zoom level 1; other levels return without touching the
        // running tween.
        if (zoomLevel != 1)
        {
            return;
        }
        if (this._sequence != null)
        {
            this._sequence.Kill(true);
        }
        // Only y changes, and an unknown panLevel leaves pos as is, so the tween targets the
        // current spot.
        Vector3 pos = ZoomObject.localPosition;

        switch (panLevel)
        {
            case 0:
                pos.y = -390;
                break;
            case 1:
                pos.y = -40;
                break;
            case 2:
                pos.y = _minPanY;
                break;
            default:
                break;
        }

        this._sequence = DOTween.Sequence();
        this._sequence.Insert(0f, DOTween.To(() => ZoomObject.localPosition, x => ZoomObject.localPosition = x, pos, duration));
        this._sequence.Play();
    }


    public void ResetScale()
    {
        // Applied instantly rather than tweened, returning the zoom layer and three backgrounds to
        // unit scale and the home position.
        this.ZoomObject.transform.localScale = Vector3.one;
        this.DressingRoomBg.transform.localScale = Vector3.one;
        this.TextureContestBg.transform.localScale = Vector3.one;
        this.VipShopDressupBg.transform.localScale = Vector3.one;
        this.ZoomObject.localPosition = this._startPosition;
        this.DressingRoomBg.Update();
        this.TextureContestBg.Update();
        this.VipShopDressupBg.Update();
    }
}
