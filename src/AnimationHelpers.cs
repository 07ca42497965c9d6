/*
 * Stores animation curves as plain keyframe arrays keyed by property name and rebuilds them into a
 * playable legacy clip at runtime. AddCurve flattens each curve's keys into ClipKeyFrame values;
 * ToAnimation turns every stored entry back into a curve bound to RelativePath on a Transform and
 * installs the clip. ExtraData only carries a tag value.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable(null, true, false)]
public struct ClipKeyFrame
{
    /// <summary>
    /// Both constructors leave tangentMode at 0, and ToAnimation never reads it.
    /// </summary>
    public float time;
	public float value;
	public float inTangent;
	public float outTangent;
	public int tangentMode;

	public ClipKeyFrame(float time, float value)
	{
		this.time = time;
		this.value = value;

	    inTangent = 0;
	    outTangent = 0;
	    tangentMode = 0;
	}
    
    public ClipKeyFrame(float time, float value, float inTangent, float outTangent)
    {
        this.time = time;
        this.value = value;
        this.inTangent = inTangent;
        this.outTangent = outTangent;

        tangentMode = 0;
    }
}

[RuntimeSerializable(typeof(MonoBehaviour), true, false)]
public class AnimationData : MonoBehaviour
{
    public string RelativePath;
    public string AnimationName;
    public Dictionary<string, ClipKeyFrame[]> FrameList = new Dictionary<string, ClipKeyFrame[]>();

    public void AddCurve(string name, AnimationCurve curve)
    {
        // Dictionary.Add throws if the name is already stored, so each property name can be added
        // only once; time, value and both tangents are copied.
        FrameList.Add(name, curve.keys.Select(x => new ClipKeyFrame(x.time, x.value, x.inTangent, x.outTangent)).ToArray());
    }

    public Animation ToAnimation()
    {
        // Reuses an existing Animation component so repeated calls don't stack components.
        var anim = GetComponent<Animation>();
        if (anim == null)
            anim = gameObject.AddComponent<Animation>();

        // The clip is marked legacy because the Animation component only plays legacy clips.
        var clip = new AnimationClip {name = AnimationName, frameRate = 60, legacy=true };
        foreach (var data in FrameList)
        {
            var curve = new AnimationCurve(data.Value.Select(x=> new Keyframe(x.time, x.value, x.inTangent, x.outTangent)).ToArray());
            // Every entry targets the same RelativePath, and the dictionary key is used as the
            // Transform property name.
            clip.SetCurve(RelativePath, typeof(Transform), data.Key, curve);
        }
        anim.AddClip(clip, AnimationName);
        // Making the new clip the default means the component plays it with no clip name given.
        anim.clip = clip;
        return anim;
    }
}

[RuntimeSerializable(typeof(MonoBehaviour), true, false)]
public class ExtraData : MonoBehaviour
{
    public ElvoriaGameObjectTag Tag;

    void Start()
    {
    }

    void Update()
    {
    }
}
