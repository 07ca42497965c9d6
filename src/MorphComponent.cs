/*
 * Deforms a mesh by blending named morph channels into a stored base vertex array, then writes the
 * result into a SkinnedMeshRenderer's shared mesh. Setting parameters, through ApplyMorph with a
 * dictionary or through ResetMorph, leads to CalculateVertices. CalculateVertices clones
 * BaseVertices and lets each channel add its own displacement from the base: linearly for one
 * target, or along cubic Bezier segments otherwise. ApplyVertices then writes the array. Both
 * dictionaries pass through parallel key/value lists in the serialization callbacks, since Unity
 * does not serialize Dictionary fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvdaFen;
using EvdaFen.Solvavo;

public class MorphComponent : MonoBehaviour, ISerializationCallbackReceiver
{
    #region Static Variables

    /// <summary>
    /// When true, ProgressiveMorphing skips a vertex whose segment end points both equal its base
    /// position, so that channel adds nothing to it.
    /// </summary>
    private static bool ShortCircuit = true;

    #endregion


    #region Inspector Variables

    public Renderer Renderer;
    /// <summary>
    /// Rest positions every morph starts from. Each target's Vertices array is read at the same
    /// indices, so it needs at least this many entries.
    /// </summary>
    public Vector3[] BaseVertices = new Vector3[0];
    /// <summary>
    /// Uses the default case-sensitive string comparer, unlike the case-insensitive base-parameter
    /// dictionary below.
    /// </summary>
    public Dictionary<String, MorphChannel> MorphChannels = new Dictionary<string, MorphChannel>();

    #endregion


    #region Dictionary Serialization

    [HideInInspector][SerializeField]
    private List<string> _MorphChannelKeys = new List<string>();
    [HideInInspector][SerializeField]
    private List<MorphChannel> _MorphChannelValues = new List<MorphChannel>();


    /// <summary>
    /// Holds each channel's ParameterValue from when it was first added, which ResetMorph restores.
    /// Names that differ only by case share one entry here.
    /// </summary>
    private Dictionary<String, float> _BaseMorphChannelParameters =
        new Dictionary<String, float>(StringComparer.OrdinalIgnoreCase);
    [HideInInspector][SerializeField]
    private List<string> _BaseMorphChannelParameterKeys = new List<string>();
    [HideInInspector][SerializeField]
    private List<float> _BaseMorphChannelParameterValues = new List<float>();


    public void OnBeforeSerialize()
    {
        SerializeDictionary(MorphChannels, _MorphChannelKeys, _MorphChannelValues);
        SerializeDictionary(_BaseMorphChannelParameters, _BaseMorphChannelParameterKeys, _BaseMorphChannelParameterValues);
    }


    private void SerializeDictionary<TKey, TValue>(
        Dictionary<TKey, TValue> dictionary,
        List<TKey> keys,
        List<TValue> values)
    {
        keys.Clear();
        values.Clear();
        foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
        {
            keys.Add(kvp.Key);
            values.Add(kvp.Value);
        }
    }


    public void OnAfterDeserialize()
    {
        DeserializeDictionary(MorphChannels, _MorphChannelKeys, _MorphChannelValues);
        DeserializeDictionary(_BaseMorphChannelParameters, _BaseMorphChannelParameterKeys, _BaseMorphChannelParameterValues);
    }


    /// <summary>
    /// Rebuilds in place from the first min(keys, values) pairs, so 3 keys with 2 values drop the
    /// third key. A repeated key makes Dictionary.Add throw an ArgumentException.
    /// </summary>
    private void DeserializeDictionary<TKey, TValue>(
        Dictionary<TKey, TValue> dictionary,
        List<TKey> keys,
        List<TValue> values)
    {
        dictionary.Clear();
        int count = Math.Min(keys.Count, values.Count);
        for (int i = 0; i < count; ++i)
            dictionary.Add(keys[i], values[i]);
    }

    #endregion


    #region Bezier Functions

    /// <summary>
    /// Factored cubic Bezier: (1-u)^3 p0 + 3u(1-u)^2 p1 + 3u^2(1-u) p2 + u^3 p3. u = 0 gives p[0],
    /// u = 1 gives p[3], and u = 0.5 gives (p0 + 3p1 + 3p2 + p3) / 8.
    /// </summary>
    public static Vector3 Bez3D(Vector3[] p, float u)
    {
        // NOTE: p.length must be 4
        //       p[0] = 제어점1
        //       p[1] = 제어점2
        //       p[2] = 제어점3
        //       p[3] = 제어점4
        //       u = 매개변수식(Parametric equation)
        float oneMinusU = 1.0f - u;
        float oneMinusU2 = oneMinusU * oneMinusU;
        float u2 = u * u;

        return (oneMinusU2 * (oneMinusU * p[0] + 3.0f * u * p[1]) + u2 * (3.0f * oneMinusU * p[2] + u * p[3]));
    }

    #endregion


    #region Public Methods

    /// <summary>
    /// An existing name is left alone, so the first channel with that name and its starting
    /// parameter are kept. That parameter is what ResetMorph later restores.
    /// </summary>
    public void AddMorphChannel(MorphChannel mc)
    {
        if (!MorphChannels.ContainsKey(mc.Name))
            MorphChannels.Add(mc.Name, mc);
        if (!_BaseMorphChannelParameters.ContainsKey(mc.Name))
            _BaseMorphChannelParameters.Add(mc.Name, mc.ParameterValue);
    }


    [ContextMenu("Dump Info")]
    public void DumpInfo()
    {
        foreach (KeyValuePair<String, MorphChannel> morphChannelPair in MorphChannels)
        {
            for (int j = 0; j < morphChannelPair.Value.TargetCount; j++)
            {
            }
        }
    }


    [ContextMenu("Calculate Difference")]
    public void CalculateDifference()
    {
        foreach (KeyValuePair<String, MorphChannel> morphChannelPair in MorphChannels)
        {
            for (int j = 0; j < morphChannelPair.Value.TargetCount; j++)
            {
                int count = 0;
                for (int i = 0; i < BaseVertices.Length; ++i)
                {
                    var value1 = morphChannelPair.Value.Targets[j].Vertices[i];
                    var value2 = BaseVertices[i];
                    if (value1 != value2)
                        count++;
                }

                if (count > 0)
                {
                }
            }
        }
    }


    [ContextMenu("Reset Morph")]
    public void ResetMorph()
    {
        ResetMorphChannelParameters();
        ApplyMorph();
    }


    public void ResetMorphChannelParameters()
    {
        SetMorphChannelParameters(_BaseMorphChannelParameters);
    }


    /// <summary>
    /// Channels not named in the dictionary keep their current ParameterValue but are still blended
    /// again. A null dictionary just reapplies the current values.
    /// </summary>
    public void ApplyMorph(Dictionary<String, float> morphChannelParameters)
    {
        SetMorphChannelParameters(morphChannelParameters);
        ApplyMorph();
    }


    private void SetMorphChannelParameters(Dictionary<String, float> morphChannelParameters)
    {
        if (morphChannelParameters != null)
        {
            foreach (KeyValuePair<string, float> pair in morphChannelParameters)
            {
                MorphChannel morph;
                if (MorphChannels.TryGetValue(pair.Key, out morph))
                    morph.ParameterValue = pair.Value;
            }
        }
    }


    private void ApplyMorph()
    {
        ApplyVertices(CalculateVertices());
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Cloning keeps BaseVertices untouched, so repeated calls never compound offsets. Only a
    /// channel with exactly one target is blended linearly.
    /// </summary>
    private Vector3[] CalculateVertices()
    {
        Vector3[] resultVertices = BaseVertices.Clone() as Vector3[];
        foreach (MorphChannel morph_channel in MorphChannels.Values)
        {
            if (morph_channel.Targets.Length == 1)
            {
                LinearMorphing(resultVertices, BaseVertices, morph_channel);
            }
            else
            {
                ProgressiveMorphing(resultVertices, BaseVertices, morph_channel);
            }
        }
        return resultVertices;
    }


    /// <summary>
    /// Adds (target - base) * t per vertex, with t = ParameterValue / 100 and no clamping. For base
    /// (0,0,0), target (2,0,0) and parameter 50, t = 0.5 and it adds (1,0,0). A parameter of 150
    /// adds (3,0,0), and a negative value moves away from the target.
    /// </summary>
    private static void LinearMorphing(
        Vector3[] resultVertices,
        Vector3[] baseVertices,
        MorphChannel morphChannel)
    {
        // percentage : 변화 비율 (0 ~ 100)
        float percentage = morphChannel.ParameterValue;
        float t = 0.01f * percentage;

        Vector3[] targetVertices = morphChannel.Targets[0].Vertices;
        for (int i = 0; i < baseVertices.Length; ++i)
        {
            Vector3 offSet = (targetVertices[i] - baseVertices[i]) * t;
            resultVertices[i] += offSet;
        }
    }

    /// <summary>
    /// Treats the base followed by Targets[0], Targets[1], ... as one chain of points and picks the
    /// segment the parameter falls in. It builds Bezier handles scaled by Tension, then adds each
    /// vertex's curve point minus its base position.
    /// </summary>
    private static void ProgressiveMorphing(Vector3[] resultVertices, Vector3[] baseVertices, MorphChannel morphChannel)
    {
        // With three targets: below GetTargetPercentage(-1) the index stays 1; at or above that
        // but below GetTargetPercentage(0) it ends at 2; otherwise it reaches 3, which is
        // Targets.Length.
        int index = 1;
        float percentage = morphChannel.ParameterValue;

        // Advances index until the channel's target percentage at index - 2 exceeds the parameter,
        // or index reaches Targets.Length. The loop has no body; index is the only result, and it
        // selects the curve segment below.
        for (;
            index < morphChannel.Targets.Length && percentage >= morphChannel.GetTargetPercentage(index - 2);
            ++index)
        {
        }

        Vector3[] controllers = new Vector3[4];
        Vector3[] extraControllers = new Vector3[4];
        Vector3[] dirs = new Vector3[2];
        // The unclamped percentage picked the segment; this clamped copy only feeds u, which is
        // measured from prevMCPercentage to mcPercentage.
        float percentageClamped = Mathf.Clamp(percentage, 0.0f, 100.0f);
        float prevMCPercentage = morphChannel.GetTargetPercentage(index - 3);
        float mcPercentage = morphChannel.GetTargetPercentage(index - 2);

        for (int i = 0; i < baseVertices.Length; i++)
        {
            int TargetsLen = morphChannel.Targets.Length;

            // First segment: the first three chain points. controllers[3] is not read on this
            // path.
            if (index == 1)
            {
                controllers[0] = baseVertices[i];
                controllers[1] = morphChannel.Targets[0].Vertices[i];
                controllers[2] = morphChannel.Targets[1].Vertices[i];
            }
            else if (index == TargetsLen)
            {
                // idx is decremented before use; -2 maps to the base and other values to
                // Targets[idx + 1]. So controllers[0..2] get the chain's last three points, for
                // example base, Targets[0], Targets[1] when there are two targets.
                int idx = TargetsLen - 1;
                for (int j = 2; j >= 0; --j)
                {
                    --idx;
                    if (idx == -2)
                    {
                        dirs[0] = baseVertices[i];
                    }
                    else if (idx == -1)
                    {
                        dirs[0] = morphChannel.Targets[0].Vertices[i];
                    }
                    else
                    {
                        dirs[0] = morphChannel.Targets[idx + 1].Vertices[i];
                    }
                    controllers[j] = dirs[0];
                }
            }
            else
            {
                // Four consecutive chain points. With index 2 they are base, Targets[0],
                // Targets[1], Targets[2], and the curve spans controllers[1] to controllers[2].
                int idx = index;
                for (int j = 3; j >= 0; --j)
                {
                    --idx;
                    if (idx == -2)
                    {
                        dirs[0] = baseVertices[i];
                    }
                    else if (idx == -1)
                    {
                        dirs[0] = morphChannel.Targets[0].Vertices[i];
                    }
                    else if (idx >= morphChannel.Targets.Length - 1)
                    {
                        dirs[0].x = 0.0f;
                        dirs[0].y = 0.0f;
                        dirs[0].z = 0.0f;
                    }
                    else
                    {
                        dirs[0] = morphChannel.Targets[idx + 1].Vertices[i];
                    }
                    controllers[j] = dirs[0];
                }
            }

            float sqrmag;
            // The curve runs from the base to Targets[0]. When both equal the base vertex and
            // ShortCircuit is set, this channel adds nothing, even if the inner handles differ.
            if (index == 1)
            {
                extraControllers[0] = controllers[0];
                extraControllers[3] = controllers[1];
                if (extraControllers[0] == extraControllers[3] && extraControllers[0] == baseVertices[i] &&
                    ShortCircuit) continue;

                // Handles come from projecting (Targets[0] - base) onto the chord to Targets[1],
                // scaled by Tension. For base (0,0,0), Targets[0] (1,0,0), Targets[1] (2,0,0) and
                // Tension 0.5, the factor is 2 * 0.5 / 4 = 0.25, so extraControllers[2] =
                // (0.5,0,0) and extraControllers[1] = (0.25,0,0).
                dirs[1] = controllers[2] - controllers[0];
                dirs[0] = controllers[1] - controllers[0];
                sqrmag = dirs[1].sqrMagnitude;
                // A zero-length chord cannot be projected onto, so the handles become the end
                // points and the curve stays on the straight line between them.
                if (sqrmag == 0)
                {
                    extraControllers[1] = controllers[0];
                    extraControllers[2] = controllers[1];
                }
                else
                {
                    extraControllers[2] =
                        controllers[1] - (Vector3.Dot(dirs[0], dirs[1]) * morphChannel.Tension / sqrmag) * dirs[1];
                    extraControllers[1] =
                        controllers[0] + morphChannel.Tension * (extraControllers[2] - controllers[0]);
                }
            }
            else if (index == TargetsLen)
            {
                // Last segment, between the final two chain points; its handles mirror the
                // first-segment case from the other end.
                extraControllers[0] = controllers[1];
                extraControllers[3] = controllers[2];
                if (extraControllers[0] == extraControllers[3] && extraControllers[0] == baseVertices[i] &&
                    ShortCircuit) continue;

                dirs[1] = controllers[2] - controllers[0];
                dirs[0] = controllers[1] - controllers[2];
                sqrmag = dirs[1].sqrMagnitude;
                if (sqrmag == 0)
                {
                    extraControllers[1] = controllers[0];
                    extraControllers[2] = controllers[1];
                }
                else
                {
                    extraControllers[1] =
                        controllers[1] - (Vector3.Dot(dirs[1], dirs[0]) * morphChannel.Tension / sqrmag) * dirs[1];
                    extraControllers[2] =
                        controllers[2] + morphChannel.Tension * (extraControllers[1] - controllers[2]);
                }
            }
            else
            {
                // Middle segment: each handle leans along the chord that skips over its end point,
                // controllers[0] to [2] for the start and [1] to [3] for the end, scaled by
                // Tension.
                dirs[1] = controllers[2] - controllers[0];
                dirs[0] = controllers[1] - controllers[0];
                sqrmag = dirs[1].sqrMagnitude;
                extraControllers[0] = controllers[1];
                extraControllers[3] = controllers[2];
                if (extraControllers[0] == extraControllers[3] && extraControllers[0] == baseVertices[i] &&
                    ShortCircuit) continue;
                // A zero-length chord makes the handle fall back to a neighbouring point instead
                // of dividing by zero.
                if (sqrmag == 0)
                {
                    extraControllers[1] = controllers[0];
                }
                else
                {
                    extraControllers[1] =
                        controllers[1] + (Vector3.Dot(dirs[0], dirs[1]) * morphChannel.Tension / sqrmag) * dirs[1];
                }

                dirs[1] = controllers[3] - controllers[1];
                dirs[0] = controllers[2] - controllers[1];
                sqrmag = dirs[1].sqrMagnitude;
                if (sqrmag == 0)
                {
                    extraControllers[2] = controllers[1];
                }
                else
                {
                    extraControllers[2] =
                        controllers[2] - (Vector3.Dot(dirs[0], dirs[1]) * morphChannel.Tension / sqrmag) * dirs[1];
                }
            }

            // Example: with prevMCPercentage 0, mcPercentage 50 and parameter 20, u = 20 / 50 =
            // 0.4. u leaves 0..1 when the clamped value lies outside the segment.
            float u1 = percentageClamped - prevMCPercentage;
            float u2 = mcPercentage - prevMCPercentage;
            float u = u1 / u2;

            if (extraControllers[0] == extraControllers[3] && extraControllers[0] == baseVertices[i] && ShortCircuit)
                continue;

            Vector3 q_i = Bez3D(extraControllers, u);
            // The offset is measured from the base, not from resultVertices, so it stacks on top
            // of earlier channels.
            Vector3 offSet = q_i - baseVertices[i];

            resultVertices[i] += offSet;
        }
    }


    /// <summary>
    /// Only a SkinnedMeshRenderer receives the vertices, which are written into its sharedMesh, so
    /// other renderers using that mesh asset change too. A null renderer or any other renderer type
    /// only logs an error.
    /// </summary>
    private void ApplyVertices(Vector3[] vertices)
    {
        Mesh sharedMesh = null;
        if (Renderer is SkinnedMeshRenderer)
        {
            sharedMesh = (Renderer as SkinnedMeshRenderer).sharedMesh;
            sharedMesh.vertices = vertices;
        }
        else if (Renderer == null)
        {
            EvdaFenDebugTrace.TaggedError(GetType().Name, "Renderer is null");
        }
        else
        {
            EvdaFenDebugTrace.TaggedError(GetType().Name, "Unable to apply morph to " + Renderer.GetType().Name);
        }
    }

    #endregion
}
