/*
 * Mirrors a UI toggle's state in a sliding dot and a swapped box sprite, animated with DOTween.
 * Start subscribes to the toggle's change event. Each change copies the toggle's value into Value,
 * whose setter runs the on or off tween and sprite swap, and then OnChange is invoked. Value can
 * also be set directly, which animates without touching the toggle.
 */
using DG.Tweening;
using UnityEngine;
using System;


[RequireComponent(typeof(UIToggle))]
public class AnimatedToggle : MonoBehaviour
{
    /// <summary>
    /// Sprite names applied to Box and Dot: the On pair when Value becomes true, the Off pair when
    /// it becomes false.
    /// </summary>
    public string BoxOnSpriteName;
    public string DotOnSpriteName;
    public string BoxOffSpriteName;
    public string DotOffSpriteName;
    /// <summary>
    /// The image that change on ON and OFF
    /// </summary>
    public UISprite Box;
    /// <summary>
    /// The circle that animate
    /// </summary>
    public UISprite Dot;
    /// <summary>
    /// The dot on pose in the ON container
    /// </summary>
    public Transform On;
    /// <summary>
    /// The dot pose in the OFF container
    /// </summary>
    public Transform Off;
    public UIToggle Toggle;
    /// <summary>
    /// Invoked after every toggle change, once Value already holds the new state, so listeners read
    /// the updated value.
    /// </summary>
    public Action OnChange;

    private bool _value; //true = on

    public void Start()
    {
        // Falls back to the UIToggle on this object, which RequireComponent ensures is present.
        if(Toggle == null)
        {
            Toggle = GetComponent<UIToggle>();
        }

        var onValueChange = new EventDelegate(() =>
        { 
            OnValueChange();
        });
        Toggle.onChange.Add(onValueChange); //Add value change event
    }

    private void OnValueChange()
    {
        Value = Toggle.value;
        if(OnChange != null) OnChange();
    }

    public bool Value
    {
        get
        {
            return _value;
        }
        set
        {
            // The animation runs before _value is stored, so assigning the current value again
            // still replays it.
            if(value) AnimateOn();
            else AnimateOff();
            _value = value;
        }
    }

    private void AnimateOn()
    {
        Sequence sq = DOTween.Sequence();
        // The dot pops to 1.5 scale over 0.05 s and settles back to 1 over 0.1 s, while the move
        // inserted at time 0 runs alongside for 0.4 s, so the whole sequence lasts 0.4 s.
        sq.Append(DOTween.To(() => Dot.transform.localScale, x => Dot.transform.localScale = x, new Vector3(1.5f, 1.5f, 1), 0.05f).SetEase(Ease.OutBack));
        sq.Append(DOTween.To(() => Dot.transform.localScale, x => Dot.transform.localScale = x, new Vector3(1, 1, 1), 0.1f));
        sq.Insert(0, DOTween.To(() => Dot.transform.localPosition, x => Dot.transform.localPosition = x, On.localPosition, 0.4f).SetEase(Ease.OutBack));
        Box.spriteName = BoxOnSpriteName;
        Dot.spriteName = DotOnSpriteName;
    }

    private void AnimateOff()
    {
        // Turning off only slides the dot back, with no scale pop.
        DOTween.To(() => Dot.transform.localPosition, x => Dot.transform.localPosition = x, Off.localPosition, 0.4f).SetEase(Ease.OutBack);
        Box.spriteName = BoxOffSpriteName;
        Dot.spriteName = DotOffSpriteName;
    }
}
