// materialColorTween.cs
using UnityEngine;
using DG.Tweening;

public class MaterialColorTween : MonoBehaviour
{
    public Color From;
    public Color To;
    /// <summary>
    /// Set only by StartColorTween and StopColorTween; it blocks a second tween from starting on
    /// this component.
    /// </summary>
    public bool IsTweening { get; private set; }
    public MaterialChanger MC;

    Tweener _Tweenr;

    void OnDisable()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Starts an endless linear yoyo between From and To, one second per leg, reading and writing
    /// the color through the MaterialChanger.
    /// </summary>
    public void StartColorTween()
    {
        if (MC == null)
        {
            // If no changer is assigned, one is looked up on this object or its parents; if none
            // is found, no tween starts.
            MC = GetComponentInParent<MaterialChanger>();
        }

        if (!IsTweening && MC != null)
        {
            // A random start delay of up to about 0.3 seconds, so several instances end up out of
            // phase.
            float randomDelay = NGUITools.RandomRange(0, 30) / 100.0f;
            // The color is set to From first, so the first leg starts there rather than at the
            // current color.
            MC.SetColor(From);
            DOTween.To(() => MC.GetColor(), x => MC.SetColor(x), To, 1)
                .SetLoops(-1, LoopType.Yoyo)
                .SetDelay(randomDelay)
                .SetAutoKill(true)
                .SetEase(Ease.Linear)
                .SetId(this.transform)
                .Play();

            IsTweening = true;
        }
    }

    public void StopColorTween()
    {

        if (IsTweening)
        {
            DOTween.Pause(this.transform);
            // Rewind returns the color to the tween's start value before the kill; white is then
            // forced.
            DOTween.Rewind(this.transform, true);
            DOTween.Kill(this.transform, false);
            MC.SetColor(Color.white);
        }
        // Cleared even when nothing was running, so calling it again is harmless.
        IsTweening = false;
    }
}
