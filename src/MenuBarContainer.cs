/*
 * Gathers inspector references for the top menu bar: the XP, VIP, coin and gem counters; the
 * order, quest, map and contest buttons; the boost controls; and the profile, settings and sign-in
 * buttons. Its only behavior is RefreshUI, which lays out the grid again.
 */
using UnityEngine;

public class MenuBarContainer : MonoBehaviour {

    public UIWidget TopRightMenuBar;

    public AnimatedXPContainer XPContainer;
    public AnimatedVIPPointsContainer VIPContainer;
    public AnimatedCoinContainer CoinConainer;
    public AnimatedGemContainer GemConainer;

    public OrderButtonContainer OrderButtonContainer;
    public AnimatedQuestButton AnimatedQuestButton;
    public MapButtonContainer MapButtonContainer;
    public MapButtonContainer ContestButtonContainer;

    public UIButton BoostSoldoutTimeButton;
    public UIButton BoostTipsButton;
    public UILabel BoostSoldoutTimeText;
    public UILabel BoostTipsTimeText;
    public UISprite BoostSprite;
    public UIButton BoostButton;
    public ToggleManager BoostToggle;
    public UILabel BoostText;
    public UISprite BoostDot;

    public UIButton DecorateButton;
    public UIButton SettingsButton;
    public UIButton ContestButton;
    public UIButton ProfileButton;
    public UITexture ProfileIcon;
    public UIButton GoogleButton;

    public UIGrid Grid;

    public SpecialDealIndicatorView SpecialDealIndicatorView;

    public void RefreshUI()
    {
        // The grid is optional; without it, RefreshUI does nothing.
        if (Grid != null)
        {
            Grid.Reposition();
        }
    }
}
