namespace EvdaFen.CharacterSystem
{
    /// <summary>
    /// One step of an animation sequence: the body and the face animation played together.
    /// </summary>
    public class AnimationSet
    {
        public int BodyAnimationId { get; set; }
        public int FaceAnimationId { get; set; }
    }
}
