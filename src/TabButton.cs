/*
 * Tab header that marks itself selected by showing a highlight sprite and recoloring its label and
 * icon.
 */
using UnityEngine;

public class TabButton : MonoBehaviour
{
	
	public UIButton Button;
	public UISprite SelectedSprite;
	public UILabel Label;
	public Color LabelSelectedColor;
	public Color LabelColor;
    public UISprite IconSprite;

	public void SetSelected (bool value)
	{
		if (value) {
			// SelectedSprite is required, while Label and IconSprite are optional. The icon always
			// takes the same color as the label.
			this.SelectedSprite.gameObject.SetActive (true);
			if (Label != null) {
                Label.color = LabelSelectedColor;
			}

            if (IconSprite!=null)
            {
                IconSprite.color = LabelSelectedColor;
            }

		} else {
			this.SelectedSprite.gameObject.SetActive (false);

            if (Label != null)
            {
                Label.color = LabelColor;
            }

            if (IconSprite != null)
            {
                IconSprite.color = LabelColor;
            }

		}
	}
}
