using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvdaFen.CharacterSystem
{
    /// <summary>
    /// The animation sets of an app library animation set sequence, read from its JSON text (an
    /// array of objects with BodyAnimationId and FaceAnimationId).
    /// </summary>
    public class AnimationSetSequence : IEnumerable<AnimationSet>
    {
        private readonly List<AnimationSet> sets;

        public AnimationSetSequence(IAnimationSetSequence asset)
        {
            AppLibraryAnimationSetId = asset.AppLibraryAnimationSetId;
            sets = string.IsNullOrEmpty(asset.JsonData) ? new List<AnimationSet>() : JsonConvert.DeserializeObject<List<AnimationSet>>(asset.JsonData);
        }

        public int AppLibraryAnimationSetId { get; private set; }

        public IEnumerator<AnimationSet> GetEnumerator()
        {
            return sets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
