// Stand-in for NGUI's UITweener (base of tweens: advances a 0..1 factor over frames, then calls its finish callbacks once).
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public GameObject eventReceiver;
    public string callWhenFinished;

    float mFactor;
    float mDirection = 1f;
    bool mStarted;
    float mDelayLeft;

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mDirection = 1f;
        comp.enabled = true;
        return comp;
    }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        mStarted = false;
        enabled = true;
    }

    protected virtual void Update()
    {
        // Time here is always unscaled; NGUI's tweener chooses scaled or unscaled time by its
        // ignoreTimeScale flag.
        float dt = Time.unscaledDeltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= dt;
            return;
        }

        mFactor += duration > 0f ? mDirection * dt / duration : mDirection;
        bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
        mFactor = Mathf.Clamp01(mFactor);
        // OnUpdate gets the factor as a straight line; NGUI first passes it through the tween's
        // animation curve.
        OnUpdate(mFactor, finished);
        if (!finished) return;

        enabled = false;
        EventDelegate.Execute(onFinished);
        if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}
