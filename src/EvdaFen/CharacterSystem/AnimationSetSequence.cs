/*
 * Generic subclass of AnimationSetSequence that narrows the asset type and hands the asset
 * straight to the base constructor.
 */
using UnityEngine;
using EvdaFen;
using EvdaFen.Diagnostics;

namespace EvdaFen.CharacterSystem
{
    public class AnimationSetSequence<TAnimationSetAsset> : AnimationSetSequence
        where TAnimationSetAsset : IAnimationSetSequence
    {
        public AnimationSetSequence(TAnimationSetAsset asset) : base(asset)
        {
        }
    }
}
