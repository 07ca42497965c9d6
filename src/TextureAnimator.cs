/*
 * While enabled, swaps the texture of a MaterialChanger found in a parent object through a list of
 * textures, advancing once per loop of a repeating tween.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class TextureAnimator : MonoBehaviour {

    public List<Texture> AnimatedTextureList;
    MaterialChanger MC;
	public int Second;

	// Use this for initialization
	void Start () {

       
    }

    int count;

	/// <summary>
	/// The tween's setter ignores its value, so the tween moves nothing and only acts as a
	/// repeating timer that runs the callback every Second seconds. It is tagged with the transform
	/// so that OnDisable and OnDestroy can find and kill it.
	/// </summary>
	void OnEnable()
	{
		//Start changing of animation
		DOTween.To(() => count, x => {} , 1, Second).SetLoops(-1, LoopType.Yoyo).OnStepComplete(()=>{
            if(MC == null)
                MC = GetComponentInParent<MaterialChanger>();

            if(MC != null)
            {
                // The index wraps to zero once it passes the end. With 3 textures the order is 0,
                // 1, 2, 0.
                if(count >= AnimatedTextureList.Count)
                    count = 0;

                MC.TextureToUse = AnimatedTextureList[count];
                MC.UseTexture();
                count++;
            }
        }).SetId(transform);
	}

    void OnDisable()
    {
        DOTween.Kill(transform);
    }

    void OnDestroy()
    {
        DOTween.Rewind(transform);
        DOTween.Kill(transform);
    }

	// Update is called once per frame
	void Update () {
	
	}
}
