/*
 * Plays the UITweeners below this object as numbered phases, one after another. Init groups them
 * by tweenGroup, sets every tweener in a group to the group's longest duration and delay, and has
 * the first tweener of each group call PlayNext when it finishes. Each PlayNext plays the current
 * group forward and advances the counter, so finishing one phase starts the next. Tweeners with a
 * negative group are disabled and left out.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("NGUIExtensions/Tweening/Tween Controller")]
public class TweenController : MonoBehaviour 
{
	public int phases;
	private int currentPhase;
	private bool ready=false;
	private float[] phaseMaxDuration;
	private float[] phaseMaxDelay;
	private ArrayList disabledTweens;
	private ArrayList[] phaseTweens;
	
	public void Init() 
	{
		ready=true;
		phaseMaxDuration = new float[phases];
		phaseMaxDelay = new float[phases];
		phaseTweens = new ArrayList[phases];
		for (int i=0;i<phases;i++) 
		{
			phaseTweens[i]=new ArrayList();
		}
		
		currentPhase=0;
		
		UITweener[] utweeners = GetComponentsInChildren<UITweener>();	
		disabledTweens=new ArrayList();
		foreach (UITweener t in utweeners) 
		{
			int tphase=t.tweenGroup;
			if (tphase<0) 
			{
				disabledTweens.Add(t);
				t.enabled=false;
			} 
			else 
			{
				t.eventReceiver=gameObject;
				// Finding the maximum relies on the arrays starting at zero; a tweenGroup equal to
				// phases or higher makes the index throw here.
				if (t.duration>phaseMaxDuration[tphase]) 
				{
					phaseMaxDuration[tphase]=t.duration;
				}
				if (t.delay>phaseMaxDelay[tphase]) 
				{
					phaseMaxDelay[tphase]=t.delay;
				}								
				phaseTweens[tphase].Add(t);
			}
		}
		foreach (UITweener t in utweeners) 
		{
			// ignore unused
			if (t.tweenGroup<0) 
			{
				continue;
			} 
			t.duration=phaseMaxDuration[t.tweenGroup];
			t.delay=phaseMaxDelay[t.tweenGroup];						
		}
					
		// callbacks
		for (int i=0;i<phases;i++) 
		{
			// Only one tweener per phase gets the callback, so each phase advances once; because
			// the group shares duration and delay, its tweeners finish together.
			if (phaseTweens[i].Count>0 && phaseTweens[i][0]!=null)
			{
				((UITweener)phaseTweens[i][0]).callWhenFinished="PlayNext";	
			}
			else
			{
				Debug.LogError("Missing Tween!");
			}
		}
	}
	
	public void Start() 
	{
		Init();
	}
	
	public void OnEnable()
	{
		Resume();
	}
	
	public void Resume() 
	{
		PlayNext();
	}
	
	public void PlayNext() 
	{
		// Start runs Init, so an OnEnable that fires before Start arrives here with ready false
		// and does nothing.
		if ((!enabled)||(!ready))
		{
			return;		
		}

		// After the last phase the counter wraps to 0 and nothing plays until PlayNext or Resume
		// is called again, for example on re-enable.
		if (currentPhase>=phases) 
		{
			currentPhase=0;
			foreach (UITweener t in disabledTweens) 
			{
				t.enabled=false;
			}
			return;
		}
		
		if (currentPhase==0) 
		{
			foreach (UITweener t in disabledTweens) 
			{
				t.enabled=false;
			}			
		}
		
		try 
		{
			Debug.Log(currentPhase);
			foreach (UITweener t in phaseTweens[currentPhase])
			{		
				t.Play(true);
			}

		}
		catch (System.IndexOutOfRangeException) 
		{
			Debug.LogError("Array out of bounds: Make sure Tween Groups are continuous, starting from 0 up to N, and that phases = N+1");
		}

		
		currentPhase++;
	}
}
