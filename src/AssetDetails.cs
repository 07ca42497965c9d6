/*
 * Holds references for an asset details panel and shows or hides its container through IsShow. The
 * setter ignores values equal to the current one, so Show or Hide runs only on a real change.
 * Since _IsShow starts false, setting false first does nothing and leaves the container as the
 * scene set it.
 */
using UnityEngine;

public class AssetDetails : MonoBehaviour 
{
    private bool _IsShow;
    public bool IsShow
    {
        get
        {
            return _IsShow;
        }
        set
        {
            if(_IsShow == value) return;
            _IsShow = value;

            if (_IsShow)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }
    public UIWidget UIContainer;
    public UILabel BrandTitleLabel;
    public UILabel ProductTitleLabel;
    public UILabel QuantityLabel;
    public UISprite StockFurnitureTypeSprite;
    public UILabel CoinGainLabel;
    public UILabel XpGainLabel;

    public StyleScore StyleScore1;
    public StyleScore StyleScore2;

    // Use this for initialization
    public void Start () 
    {
	
	}

    private void Show()
    {
        UIContainer.gameObject.SetActive(true);
    }

    private void Hide()
    {
        UIContainer.gameObject.SetActive(false);
    }
}
