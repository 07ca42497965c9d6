/*
 * Builds and drives an animated avatar on a Unity game object. A body and a head are loaded from
 * template files, cloned from shared preloaded loaders when those exist, joined at the head bone
 * and given capsule colliders. Extra items are then loaded, applied, bound to the skeleton and
 * unloaded through per-character loaders keyed by path. Until both template loaders report back,
 * item callbacks wait in a queue that setting CharacterLoaded drains. Each frame, Update turns
 * heel and shoe changes into pending flags and differences, and LateUpdate then moves eyes, teeth
 * and tongue and applies those flagged adjustments. Imported clips are kept per asset and layer
 * and added to the legacy Animation component, whose end events route through EndClip to per-layer
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using EvdaFen.Threading;

namespace EvdaFen.Solvavo
{
    public class Character : MonoBehaviour
    {
		/// <summary>
		/// The male and female head names are the same string, so the one head preload in
		/// PreloadAll is also found by LoadMale when it looks up sharedSolvavoLoaders.
		/// </summary>
		public static readonly string MaleHeadTemplateFileName = "UniversalHead_new.solvavo";
		public static readonly string MaleBodyTemplateFileName = "Male_body_new.solvavo";

		public static readonly string FemaleHeadTemplateFileName = "UniversalHead_new.solvavo";
		public static readonly string FemaleBodyTemplateFileName = "Female_body_new.solvavo";

        /// <summary>
        /// Cached SolvavoLoaders for faster preloading.
        /// </summary>
		private static Dictionary<string, SolvavoLoader> sharedSolvavoLoaders = new Dictionary<string, SolvavoLoader>();

        /// <summary>
        /// SolvavoReadyCallback
        /// </summary>
        public class SolvavoReadyCallback
        {
            /// <summary>
            /// The loader is stored next to its callback so that RemoveCallback can drop every
            /// queued entry for a loader that is unloaded before the character finishes loading.
            /// </summary>
            public SolvavoLoader SolvavoLoader;
            public Action<SolvavoLoader> Callback;
        }

        /// <summary>
        /// First-in, first-out list of callbacks held back until CharacterLoaded is set true.
        /// InvokeOrEnqueueCallback fills it and RemoveCallback prunes it. It is a linked list so
        /// that entries can be removed from the middle by node.
        /// </summary>
        public LinkedList<SolvavoReadyCallback> SolvavoReadyQueue = new LinkedList<SolvavoReadyCallback>();

        /// <summary>
        /// The sex of this character.
        /// </summary>
        public Character.CharacterSex Sex;

        /// <summary>
        /// Delegate for running code on the main thread
        /// </summary>
        public Action<IEnumerator> MainThreadDispatch = null;
        /// <summary>
        /// Callback function used when all encapsulated EFAs are loaded.
        /// </summary>
        public Action<Character> CharacterLoadedCallback = null;

        /// <summary>
        /// Solvavo body.
        /// </summary>
        public SolvavoLoader Body;
        /// <summary>
        /// Solvavo head.
        /// </summary>
        public SolvavoLoader Head;
        /// <summary>
        /// Solvavo clip.
        /// </summary>
        public SolvavoLoader idle;
        /// <summary>
        /// The <see cref="UnityEngine.Transform"/> target where the eyes look at.
        /// </summary>
        public Transform EyesLookAt; //used to help with the direction of the eyes

        /// <summary>
        /// Height for camera to see a full-body.
        /// </summary>
        public float CameraFullBodyHeight = 0.0f;

        /// <summary>
        /// Fade time in seconds for every CrossFade in this class, both when ApplyAnimation starts
        /// clips and when ReturnIdleCallback fades a layer back to the idle clip.
        /// </summary>
        private float crossfadetime = 0.5f;

        private bool _CharacterLoaded = false;
        public bool CharacterLoaded
        {
            get
            {
                return _CharacterLoaded;
            }
            // Setting true drains SolvavoReadyQueue front to back and calls each non-null
            // callback. Setting false only stores the flag. DefaultCallback sets this after it
            // adds the Animation component, so queued callbacks can already apply animations.
            set
            {
                _CharacterLoaded = value;

                if (value == true)
                {
                    // invoke the remaining queued callbacks 
                    while (SolvavoReadyQueue.Count > 0)
                    {
                        // Each entry is taken off the queue before its callback runs. If a
                        // callback throws, the setter stops, and the entries still queued wait for
                        // the next true assignment.
                        SolvavoReadyCallback item = SolvavoReadyQueue.First.Value;
                        SolvavoReadyQueue.RemoveFirst();

                        if (item.Callback != null)
                        {
                            item.Callback(item.SolvavoLoader);
                        }
                    }
                }
            }
        }

        public bool ItemThreaded;

        /// <summary>
        /// DefaultCallback sets one of these as each template loader reports in. The finishing
        /// steps run only once both are true, whichever loader finishes first.
        /// </summary>
        private bool HeadLoaded = false;
        private bool BodyLoaded = false;

        /// <summary>
        /// Mouth transforms that CacheBones finds in the head skeleton. UpdateToothPosition moves
        /// them only when all three were found.
        /// </summary>
        private UnityEngine.Transform UpperTooth = null;
        private UnityEngine.Transform LowerTooth = null;
        private UnityEngine.Transform Tongue = null;

        #region Head BoneName
        /// <summary>
        /// Bone names used as keys into the components' Bones dictionaries by CacheBones and
        /// CharacterizeBones. They match the literal names in characterColliderBones.
        /// </summary>
        public const string ROOT = "Bip01";
        public const string PELVIS = "Bip01 Pelvis";
        public const string SPINE = "Bip01 Spine";
        public const string SPINE1 = "Bip01 Spine1";
        public const string SPINE2 = "Bip01 Spine2";
        public const string NECK = "Bip01 Neck";
        public const string HEAD = "Bip01 Head";
        public const string HEAD_NUB = "Bip01 HeadNub";
        public const string BREAST = "Bip01 breast";
        public const string NOSE = "dummy_nose";
        #endregion

        #region Eye BoneName
        public const string LEFT_EYE = "Dummy_Leye";
        public const string RIGHT_EYE = "Dummy_Reye";
        public const string UPPER_TOOTH = "UpperTooth";
        public const string LOWER_TOOTH = "LowerTooth";
        public const string TONGUE = "Dummy_tougue1";
        /// <summary>
        /// These name visual objects, not bones. FindVisualObject matches them case-insensitively
        /// against the head component's VisualObjects.
        /// </summary>
        public const string LEFT_EYE_MESH = "girl_head.0";
        public const string RIGHT_EYE_MESH = "girl_head.1";
        #endregion
        /// <summary>
        /// Eye bones and eye meshes found by CacheBones. The per-frame eye updates run only while
        /// the references they need are non-null.
        /// </summary>
        private UnityEngine.Transform LeftEye = null;
        private UnityEngine.Transform RightEye = null;
        private UnityEngine.GameObject LeftEyeMesh = null;
        private UnityEngine.GameObject RightEyeMesh = null;

        #region Leg BoneName
        public const string LEFT_CLAVICLE = "Bip01 L Clavicle";
        public const string LEFT_UPPER_ARM = "Bip01 L UpperArm";
        public const string LEFT_FOREARM = "Bip01 L Forearm";
        public const string LEFT_HAND = "Bip01 L Hand";
        public const string LEFT_TOE = "Bip01 L Toe0";
        public const string LEFT_FOOT = "Bip01 L Foot";
        public const string LEFT_CALF = "Bip01 L Calf";
        public const string LEFT_CALF_TWIST = "Bip01 LCalfTwist";
        public const string LEFT_THIGH = "Bip01 L Thigh";
        public const string RIGHT_CLAVICLE = "Bip01 R Clavicle";
        public const string RIGHT_UPPER_ARM = "Bip01 R UpperArm";
        public const string RIGHT_FOREARM = "Bip01 R Forearm";
        public const string RIGHT_HAND = "Bip01 R Hand";
        public const string RIGHT_TOE = "Bip01 R Toe0";
        public const string RIGHT_FOOT = "Bip01 R Foot";
        public const string RIGHT_CALF = "Bip01 R Calf";
        public const string RIGHT_CALF_TWIST = "Bip01 RCalfTwist";
        public const string RIGHT_THIGH = "Bip01 R Thigh";
        private UnityEngine.Transform LeftToe = null;
        private UnityEngine.Transform LeftFoot = null;
        private UnityEngine.Transform LeftCalf = null;
        private UnityEngine.Transform LeftCalfTwist = null;
        private UnityEngine.Transform LeftThigh = null;
        private UnityEngine.Transform RightToe = null;
        private UnityEngine.Transform RightFoot = null;
        private UnityEngine.Transform RightCalf = null;
        private UnityEngine.Transform RightCalfTwist = null;
        private UnityEngine.Transform RightThigh = null;
        #endregion
        /// <summary>
        /// Thigh, calf, foot and toe, in that order, for each leg. They are filled only when
        /// CacheBones finds every leg bone, and cleared when the loaders do not exist.
        /// </summary>
        protected UnityEngine.Transform[] leftLegTransforms;
        protected UnityEngine.Transform[] rightLegTransforms;

        /// <summary>
        /// Eye bone positions and eye-mesh bounds centres in the character's local space.
        /// SaveEyesPosition captures them once, and UpdateEyesPosition uses them as the reference
        /// pose.
        /// </summary>
        private Vector3 LeftEye_LocalPos = Vector3.zero;
        private Vector3 LeftEyeMesh_LocalPos = Vector3.zero;
        private Vector3 RightEye_LocalPos = Vector3.zero;
        private Vector3 RightEyeMesh_LocalPos = Vector3.zero;

        /// <summary>
        /// Full tooth and tongue offsets at the ends of the mouth morph. UpdateToothPosition scales
        /// them by (50 - mouth_up) / 50 and by the public factors below.
        /// </summary>
        private Vector3 ToothPos_LocalPos = new Vector3(0f, 0.006f, 0f);
        private Vector3 TonguePos_LocalPos = new Vector3(0f, 0.006f, 0.01f);
        public float LowerMovementScaling = 0.5f;
        public float TongueScalingLower = 1.2f;
        public float TongueScalingUpper = 0.5f;

        /// <summary>
        /// Rest local positions of the teeth and tongue, saved right after loading. Each frame's
        /// offset is added to these rather than to the current position, so the offsets never
        /// accumulate.
        /// </summary>
        private UnityEngine.Vector3 UpperTooth_LocalPos = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 LowerTooth_LocalPos = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 Tongue_LocalPos = UnityEngine.Vector3.zero;

        private UnityEngine.Vector3 leftToeTargetPos;
        private UnityEngine.Vector3 rightToeTargetPos;

        /// <summary>
        /// Heel height per bound item, keyed by AssetId. HeelSize is kept at the largest value, or
        /// 0 when the map is empty or holds only negative values.
        /// </summary>
        private Dictionary<string, float> HeelSizes = new Dictionary<string, float>();
        /// <summary>
        /// Target heel size. Update compares it with _HeelSize and queues angle and height
        /// adjustments by the difference. Example: a change from 0 to 0.04 sets _HeelSizeDiff to
        /// 0.04.
        /// </summary>
        public float HeelSize = 0.0f;

        /// <summary>
        /// Same scheme as HeelSizes for shoe heights. ShoeHeight holds the largest bound value and
        /// Update turns changes into _ShoeHeightDiff.
        /// </summary>
        private Dictionary<string, float> ShoeHeights = new Dictionary<string, float>();
        public float ShoeHeight = 0.0f;

        /// <summary>
        /// The obsolete upper-case names share the values of Ground and Pelvis, so either spelling
        /// compares equal. Only Ground moves the body in UpdateHeelHeight and UpdateShoeHeight;
        /// Pelvis falls into their default case and leaves the body alone.
        /// </summary>
        public enum HeelModes
        {
            [Obsolete("Use Ground instead")]
            GROUND = 0,

            [Obsolete("Use Pelvis instead")]
            PELVIS = 1,

            Ground = 0,

            Pelvis = 1
        }

        /// <summary>
        /// The last heel and shoe values Update has seen, and the latest change in each. LateUpdate
        /// applies the differences, so the body moves by the change, not by the total.
        /// </summary>
        private float _HeelSize = 0.0f;
        private float _ShoeHeight = 0.0f;
        private float _HeelSizeDiff = 0.0f;
        private float _ShoeHeightDiff = 0.0f;
        /// <summary>
        /// When false, UpdateHeelHeight and UpdateShoeHeight return early, but LateUpdate still
        /// clears their pending flags. UpdateHeelAngle does not read this flag.
        /// </summary>
        public bool UpdateHeel = true;
        public HeelModes HeelMode;
        /// <summary>
        /// Pending-work flags. Update sets them (outside code may too), and LateUpdate clears each
        /// one just before the matching adjustment runs. Nothing is applied while the character is
        /// not loaded.
        /// </summary>
        public bool UpdateShoeHeightNow = false;
        public bool UpdateHeelAngleNow = false;
        public bool UpdateHeelHeightNow = false;
        /// <summary>
        /// Length of the first LowerBody animation state found, refreshed every Update. A positive
        /// value, together with a playing Animation component, makes UpdateHeelAngle add the full
        /// heel size instead of the difference.
        /// </summary>
        private float LowerBodyAnimationLength = 0.0f;

        /// <summary>
        /// Body-part bone sets that CharacterizeBones builds with case-insensitive names. They stay
        /// null until the character has loaded.
        /// </summary>
        private Dictionary<string, UnityEngine.Transform> HeadBones = null;
        private Dictionary<string, UnityEngine.Transform> UpperBodyBones = null;
        private Dictionary<string, UnityEngine.Transform> LowerBodyBones = null;
        private Dictionary<string, UnityEngine.Transform> LeftArmBones = null;
        private Dictionary<string, UnityEngine.Transform> RightArmBones = null;

        /// <summary>
        /// Turns off only the iris texture offset. Eye position and rotation are still updated each
        /// frame.
        /// </summary>
        public bool UpdateEyesAnimation = true;

        /// <summary>
        /// Asset ids in the order ApplyAnimation was called, one entry per call. RemoveAnimation
        /// removes one occurrence.
        /// </summary>
        private List<string> AppliedAnimation = new List<string>();
        /// <summary>
        /// Imported clips per asset id, with one container per clip set the importer returned.
        /// ApplyAnimation picks one container by ClipIndex.
        /// </summary>
        private Dictionary<string, List<AnimationContainer>> AnimationContainers = new Dictionary<string, List<AnimationContainer>>();

        /// <summary>
        /// clipLength is the longest clip in the set. CreateAnimationEvent places the end event of
        /// every layer's clip at that time, so all parts of one set end together.
        /// </summary>
        private class AnimationContainer
        {
            public float clipLength;
            public Dictionary<AnimLayers, AnimationClip> Clips = new Dictionary<AnimLayers, AnimationClip>();
        }

        /// <summary>
        /// Bit flags for body parts. Other1 to Other8 are 0x8000 shifted right by 0 to 7, which is
        /// how the loops over TotalOtherAnimationLayers build them. ExceptHead is ~1, an int with
        /// every bit but Head set, Other bits included. The value cast to int also becomes the
        /// AnimationState layer, so each part plays on its own layer.
        /// </summary>
        [Flags]
        /// <summary>
        /// Animation Layers of avatar .
        /// </summary>
        public enum AnimLayers
        {
            Unknown = 0,

            /// <summary> Head </summary>
            Head = 1,                       // -------------------------------- 0000 0001
			/// <summary> UpperBody </summary>
            UpperBody = 2,                  // --------------------------------	0000 0010
			/// <summary> LeftArm </summary>
			LeftArm = 4,                    // --------------------------------	0000 0100
			/// <summary> RightArm </summary>
			RightArm = 8,                   // --------------------------------	0000 1000
			/// <summary> LowerBody </summary>
			LowerBody = 16,                 // --------------------------------	0001 0000
			/// <summary> Arms </summary>
			Arms = LeftArm | RightArm,      // --------------------------------	0000 1100
			/// All except LowerBody.
			UpperBodyFemale = Head | UpperBody | LeftArm | RightArm, // --------	0000 1111
			/// All except head.
			ExceptHead = ~Head,             // --------------------------------	~0000 0001
			/// <summary> Other1 </summary>
			Other1 = 0x8000,                // --------------------------------  1000 0000 0000 0000
			/// <summary> Other2 </summary>
			Other2 = 0x4000,                // --------------------------------  0100 0000 0000 0000
			/// <summary> Other3 </summary>
			Other3 = 0x2000,                // --------------------------------  0010 0000 0000 0000
			/// <summary> Other4 </summary>
			Other4 = 0x1000,                // --------------------------------  0001 0000 0000 0000
			/// <summary> Other5 </summary>
			Other5 = 0x0800,                // --------------------------------  0000 1000 0000 0000
			/// <summary> Other6 </summary>
			Other6 = 0x0400,                // --------------------------------  0000 0100 0000 0000
			/// <summary> Other7 </summary>
			Other7 = 0x0200,                // --------------------------------  0000 0010 0000 0000
			/// <summary> Other8 </summary>
			Other8 = 0x0100,                // --------------------------------  0000 0001 0000 0000
											/// <summary> All </summary>
			All = 0XFFFF                    // --------------------------------  1111 1111 1111 1111
        }

        /// <summary>
        /// Avatar sex.
        /// </summary>
        public enum CharacterSex
        {
            Unknown,
            Male,
            Female
        }

        /// <summary>
        /// Other layers start at 0x8000 (Other1) and step down one bit at a time to 0x0100
        /// (Other8).
        /// </summary>
        private const int TotalOtherAnimationLayers = 8;
        private const int BaseOtherAnimationLayer = 0x8000;
        /// <summary>
        /// Which asset owns each Other layer. A missing key or an empty value marks a free layer
        /// for GetAvailableOtherAnimationLayer.
        /// </summary>
        private Dictionary<AnimLayers, string> OtherAnimationLayers = new Dictionary<AnimLayers, string>();
        /// <summary>
        /// One FSM per layer, created on first use and shared by every clip later played on that
        /// layer. Its EndAction looks up the callback currently stored in AnimationCallbacks, so
        /// replacing a callback needs no new FSM or event.
        /// </summary>
        private Dictionary<AnimLayers, AnimationFSM> AnimationFSMs = new Dictionary<AnimLayers, AnimationFSM>();
        private Dictionary<AnimLayers, Action<AnimationEvent>> AnimationCallbacks = new Dictionary<AnimLayers, Action<AnimationEvent>>();
        /// <summary>
        /// End-event time per clip name, recorded the first time that clip name is set up in
        /// CreateAnimationEvent.
        /// </summary>
        private Dictionary<string, float> AnimationClipLength = new Dictionary<string, float>();

        public Transform cachedTransform { get; private set; }

        /// <summary>
        /// cachedTransform is set here. Instantiate's AddComponent on a new, active object runs
        /// Awake at once, so the property is ready when Instantiate returns.
        /// </summary>
        private void Awake()
        {
			cachedTransform = transform;
        }

        /// <summary>
        /// The returned component has no body, head or Animation component yet; those appear only
        /// after a load through LoadMale or LoadFemale completes.
        /// </summary>
        public static Character Instantiate(string name)
        {
            GameObject characterObject = new GameObject(name);
            Character character = characterObject.AddComponent<Character>();
            return character;
        }

        /// <summary>
        /// Items are removed first, and Unload also removes the animations of each item that has
        /// any. RemoveAllAnimations then clears whatever containers remain.
        /// </summary>
        public void OnDestroy()
        {
            RemoveAllItems();
            RemoveAllAnimations();
        }

        /// <summary>
        /// Sets the layer on this object and every descendant. Body, head and items bound later
        /// take gameObject.layer at bind time, so they follow the current layer.
        /// </summary>
        public void SetCharacterLayer(int layer)
        {
            RecursiveSetLayer(cachedTransform, layer);
        }

        /// <summary>
        /// Depth-first recursion, one call per transform, nested as deep as the hierarchy.
        /// </summary>
        public void RecursiveSetLayer(Transform trans, int layer)
        {
            trans.gameObject.layer = layer;
            if (trans.childCount == 0)
            {
                return;
            }

            for (int i = 0; i < trans.childCount; i++)
            {
                RecursiveSetLayer(trans.GetChild(i), layer);
            }
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Assigning Transform.parent keeps the world pose and so changes the local values. With
        /// preserveLocal they are saved and written back; otherwise the object is snapped to the
        /// parent's origin with identity rotation and unit scale. Nothing happens when the parent
        /// is already the target.
        /// </summary>
        private static void SetParent(Transform t, Transform parent, bool preserveLocal = true)
        {
            if (t.parent != parent)
            {
                if (preserveLocal)
                {
                    Vector3 localPosition = t.localPosition;
                    Vector3 localScale = t.localScale;
                    Quaternion localRotation = t.localRotation;
                    t.parent = parent;
                    t.localPosition = localPosition;
                    t.localScale = localScale;
                    t.localRotation = localRotation;
                }
                else
                {
                    t.parent = parent;
                    t.localPosition = Vector3.zero;
                    t.localRotation = Quaternion.identity;
                    t.localScale = Vector3.one;
                }
            }
        }

		/// <summary>
		/// The five body-part layers and their names. ForEachAnimationLayer matches state-name
		/// suffixes against these names, and ApplyAnimation walks them before the Other layers.
		/// </summary>
		private static Dictionary<AnimLayers, string> baseLayers = 
						new Dictionary<AnimLayers, string>() { { AnimLayers.Head, AnimLayers.Head.ToString() }, 
                                                               { AnimLayers.UpperBody, AnimLayers.UpperBody.ToString() }, 
                                                               { AnimLayers.LowerBody, AnimLayers.LowerBody.ToString() }, 
                                                               { AnimLayers.LeftArm, AnimLayers.LeftArm.ToString() }, 
                                                               { AnimLayers.RightArm, AnimLayers.RightArm.ToString() } };

        /// <summary>
        /// Records each eye bone and its eye mesh's bounds centre in character-local space.
        /// LateUpdate calls this once, on its first run after loading. Renderer.bounds is a
        /// world-space box, so the centre reflects where the mesh is drawn at that moment.
        /// </summary>
        private void SaveEyesPosition()
        {
            if (LeftEye != null)
            {
                LeftEye_LocalPos = cachedTransform.worldToLocalMatrix.MultiplyPoint3x4(LeftEye.position);
                if (LeftEyeMesh != null)
                {
                    Vector3 v = LeftEyeMesh.GetComponent<Renderer>().bounds.center;
                    LeftEyeMesh_LocalPos = cachedTransform.worldToLocalMatrix.MultiplyPoint3x4(v);
                }
            }
            if (RightEye != null)
            {
                RightEye_LocalPos = cachedTransform.worldToLocalMatrix.MultiplyPoint3x4(RightEye.position);
                if (RightEyeMesh != null)
                {
                    Vector3 v = RightEyeMesh.GetComponent<Renderer>().bounds.center;
                    RightEyeMesh_LocalPos = cachedTransform.worldToLocalMatrix.MultiplyPoint3x4(v);
                }
            }
        }

        /// <summary>
        /// Moves each eye bone by however far its eye mesh's centre has moved from the saved
        /// reference, in character-local space, keeping the bone's offset from the mesh centre as
        /// it was when saved. Example: if the left mesh centre is now 0.002 higher locally, the
        /// left eye bone is set 0.002 above its saved local position. All four references are
        /// needed, otherwise nothing moves.
        /// </summary>
        private void UpdateEyesPosition()
        {
            if ((LeftEye != null) && (RightEye != null) && (LeftEyeMesh != null) && (RightEyeMesh != null))
            {
                Vector3 v = LeftEyeMesh.GetComponent<Renderer>().bounds.center;
                Vector3 test = cachedTransform.worldToLocalMatrix.MultiplyPoint3x4(v);
                Vector3 new_LeftEye_LocalPos = LeftEye_LocalPos + (test - LeftEyeMesh_LocalPos);
                LeftEye.position = cachedTransform.localToWorldMatrix.MultiplyPoint3x4(new_LeftEye_LocalPos);

                Vector3 v2 = RightEyeMesh.GetComponent<Renderer>().bounds.center;
                Vector3 test2 = cachedTransform.worldToLocalMatrix.MultiplyPoint3x4(v2);
                Vector3 new_RightEye_LocalPos = RightEye_LocalPos + (test2 - RightEyeMesh_LocalPos);
                RightEye.position = cachedTransform.localToWorldMatrix.MultiplyPoint3x4(new_RightEye_LocalPos);
            }
        }
        /// <summary>
        /// SetLookRotation aims each eye's forward axis along eye position minus target, that is
        /// from the target through the eye, and keeps the eye's current up. The step is skipped
        /// unless both eyes and EyesLookAt are set.
        /// </summary>
        private void UpdateEyesRotation()
        {
            if ((LeftEye != null) && (RightEye != null) && EyesLookAt != null)
            {
                Quaternion left = LeftEye.rotation;
                left.SetLookRotation(LeftEye.position - EyesLookAt.position, LeftEye.up);

                LeftEye.rotation = left;

                Quaternion right = RightEye.rotation;
                right.SetLookRotation(RightEye.position - EyesLookAt.position, RightEye.up);

                RightEye.rotation = right;
            }
        }

        /// <summary>
        /// Turns eye rotation into an offset of the iris textures. It runs after UpdateEyesRotation
        /// in LateUpdate, so it reads this frame's angles. When the iris_size morph value exists it
        /// goes through GetEyeScaling, and eyeScaling starts at (1, 1).
        /// </summary>
        private void UpdateEyesTextureOffset()
        {
            if (!UpdateEyesAnimation)
            {
                return;
            }
            if ((LeftEye != null) && (RightEye != null) && (LeftEyeMesh != null) && (RightEyeMesh != null))
            {
                // Only 60% of the eye angle reaches the texture offset.
                const float multiplier = 0.6f;
                Vector2 eyeScaling = new Vector2(1f, 1f);
                float irisMorph;
				if (Head.SolvavoComponent.MorphChannelParameters.TryGetValue("iris_size", out irisMorph))
                {
					GetEyeScaling(irisMorph, ref eyeScaling);
                }

                UpdateEyesTextureOffset(RightEyeMesh.GetComponentInChildren<MaterialComponent>(), RightEye.localEulerAngles, multiplier, eyeScaling);
                UpdateEyesTextureOffset(LeftEyeMesh.GetComponentInChildren<MaterialComponent>(), LeftEye.localEulerAngles, multiplier, eyeScaling);
            }
        }

        private static void GetEyeScaling(float irisMorph, ref Vector2 eyeScaling)
        {
        }

        /// <summary>
        /// Normalizes the angles from 0..360 to -180..180, scales them, and turns them into a UV
        /// offset of half the angle in radians. Yaw moves U; pitch moves V with the sign flipped.
        /// Example: y = 350 becomes -10, times 0.6 is -6, and offset.x = pi * -6 * 0.5 / 180, about
        /// -0.052. With eyeScaling (1, 1) the scale is 1 and the centring term is 0, so that offset
        /// is used as is.
        /// </summary>
        private static void UpdateEyesTextureOffset(MaterialComponent materialComponent, Vector3 localEularAngles, float multiplier, Vector2 eyeScaling)
        {
            if (materialComponent == null)
            {
                return;
            }
            Material material = materialComponent.Material;
            if (material == null)
            {
                return;
            }
            // Only materials with at least one of the four eye texture slots are touched. Each
            // slot that exists then gets the offset and scale.
            if (material.HasProperty("_MainTex") || material.HasProperty("_EyeTex") || material.HasProperty("_PupilTex") || material.HasProperty("_ContactLensTex"))
            {
                //use localEulerAngles rather than eulerAngles to fix the glitch when left camera.
                //    buf, this depends on the tilt of head (doesn't matter yaw and roll).
                if (localEularAngles.y > 180) localEularAngles.y -= 360;
                if (localEularAngles.x > 180) localEularAngles.x -= 360;

                localEularAngles.x *= multiplier;
                localEularAngles.y *= multiplier;

                // eyeScale is the reciprocal of eyeScaling. repositionToCenter = 0.5 - eyeScale /
                // 2 keeps the texture centred when the scale changes; for example, a scale of 0.8
                // gives 0.1 on each axis.
                Vector2 eyeScale = new Vector2(1f / eyeScaling.x, 1f / eyeScaling.y);
                Vector2 offset;
                offset.x = Mathf.PI * localEularAngles.y * 0.5f / 180;
                offset.y = Mathf.PI * localEularAngles.x * -0.5f / 180;
                offset = Vector2.Scale(offset, eyeScale);
                Vector2 repositionToCenter = -eyeScale / 2 + new Vector2(0.5f, 0.5f);
                Vector2 finalOffset = offset + repositionToCenter;
                if (material.HasProperty("_MainTex"))
                {
                    material.SetTextureOffset("_MainTex", finalOffset);
                    material.SetTextureScale("_MainTex", eyeScale);
                }


                if (material.HasProperty("_EyeTex"))
                {
                    material.SetTextureOffset("_EyeTex", finalOffset);
                    material.SetTextureScale("_EyeTex", eyeScale);
                }

                if (material.HasProperty("_PupilTex"))
                {
                    material.SetTextureOffset("_PupilTex", finalOffset);
                    material.SetTextureScale("_PupilTex", eyeScale);
                }

                if (material.HasProperty("_ContactLensTex"))
                {
                    // The contact lens uses twice the scale, so its centring term is 0.5 - 1 =
                    // -0.5 per axis at eyeScaling (1, 1). The rotation offset added to it is the
                    // same one the other slots get.
                    Vector2 eyeScale_lens = new Vector2(1f / eyeScaling.x * 2.0f, 1f / eyeScaling.y * 2.0f);
                    Vector2 repositionToCenter_lens = -eyeScale_lens / 2 + new Vector2(0.5f, 0.5f);
                    Vector2 finalOffset_lens = offset + repositionToCenter_lens;

                    material.SetTextureOffset("_ContactLensTex", finalOffset_lens);
                    material.SetTextureScale("_ContactLensTex", eyeScale_lens);
                }
            }
        }

        /// <summary>
        /// DefaultCallback runs this once, after CacheBones has found the transforms and before any
        /// animation, so these rest positions are the template pose.
        /// </summary>
        private void SaveToothPosition()
        {
            if (UpperTooth != null)
            {
                UpperTooth_LocalPos = UpperTooth.localPosition;
            }
            if (LowerTooth != null)
            {
                LowerTooth_LocalPos = LowerTooth.localPosition;
            }
            if (Tongue != null)
            {
                Tongue_LocalPos = Tongue.localPosition;
            }
        }

        /// <summary>
        /// Reads the head's mouth_up morph value and offsets the teeth and tongue from their rest
        /// positions. Nothing moves unless all three transforms exist and the value is present.
        /// </summary>
        private void UpdateToothPosition()
        {
            if ((UpperTooth != null) && (LowerTooth != null) && (Tongue != null))
            {
                float mouthpos;
                if (Head.SolvavoComponent.MorphChannelParameters.TryGetValue("mouth_up", out mouthpos))
                {
                    // Below 50 the offset grows toward the full ToothPos_LocalPos at 0. Example:
                    // mouth_up 25 gives factor 0.5, so the teeth move +(0, 0.003, 0) and the
                    // tongue +(0, 0.0036, 0.006) with TongueScalingLower 1.2.
                    if (mouthpos < 50)
                    {
                        this.UpperTooth.localPosition = UpperTooth_LocalPos + (50.0f - mouthpos) / 50.0f * ToothPos_LocalPos;
                        this.LowerTooth.localPosition = LowerTooth_LocalPos + (50.0f - mouthpos) / 50.0f * ToothPos_LocalPos;
                        this.Tongue.localPosition = Tongue_LocalPos + (50.0f - mouthpos) / 50.0f * TonguePos_LocalPos * TongueScalingLower;
                    }
                    else
                    {
                        // At 50 and above the factor is zero or negative and is damped by
                        // LowerMovementScaling, and the tongue's z is flipped first. Example:
                        // mouth_up 100 gives factor -1, so the teeth move +(0, -0.003, 0) and the
                        // tongue -1 * (0, 0.006, -0.01) * 0.5 * 0.5 = (0, -0.0015, 0.0025).
                        this.UpperTooth.localPosition = UpperTooth_LocalPos + (50.0f - mouthpos) / 50.0f * ToothPos_LocalPos * LowerMovementScaling;
                        this.LowerTooth.localPosition = LowerTooth_LocalPos + (50.0f - mouthpos) / 50.0f * ToothPos_LocalPos * LowerMovementScaling;

                        Vector3 newTonguePos = new Vector3(TonguePos_LocalPos.x, TonguePos_LocalPos.y, -1.0f * TonguePos_LocalPos.z);
                        this.Tongue.localPosition = Tongue_LocalPos + (50.0f - mouthpos) / 50.0f * newTonguePos * LowerMovementScaling * TongueScalingUpper;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes both toes along local +X and -Z by the heel size. While a lower-body clip plays,
        /// Update raises the flag every frame and the full _HeelSize is added each time. Otherwise
        /// only _HeelSizeDiff is added. Example: with no animation, heels of 0.04 and then 0.06 add
        /// (0.04, 0, -0.04) and then (0.02, 0, -0.02).
        /// </summary>
        private void UpdateHeelAngle()
        {
            if ((LeftToe != null) && (RightToe != null))
            {
                Animation animationComponent = GetComponent<Animation>();
                if (animationComponent != null && animationComponent.enabled == true && animationComponent.isPlaying == true && LowerBodyAnimationLength > 0.0f)
                {
                    Debug.Log("Update Heel Angle:" + _HeelSize);
                    LeftToe.localPosition += new Vector3(_HeelSize, 0f, -_HeelSize);
                    RightToe.localPosition += new Vector3(_HeelSize, 0f, -_HeelSize);
                }
                else
                {
                    LeftToe.localPosition += new Vector3(_HeelSizeDiff, 0f, -_HeelSizeDiff);
                    RightToe.localPosition += new Vector3(_HeelSizeDiff, 0f, -_HeelSizeDiff);
                }
            }
        }

        /// <summary>
        /// In Ground mode, raises or lowers the body's loader transform by the heel size change.
        /// Both toe bones must exist, although only the body transform is moved.
        /// </summary>
        private void UpdateHeelHeight()
        {
            if (!UpdateHeel)
            {
                return;
            }

			if ((LeftToe != null) && (RightToe != null))
			{
                switch (this.HeelMode)
                {
                    case Character.HeelModes.Ground:
                        this.Body.SolvavoTransform.localPosition += new Vector3(0f, _HeelSizeDiff, 0f);
                        break;

                    default:
                        break;
                }
			}
        }

        /// <summary>
        /// Same as UpdateHeelHeight but with the shoe height change. Both add to the same body
        /// localPosition, so heel and shoe lifts stack.
        /// </summary>
        private void UpdateShoeHeight()
        {
            if (!UpdateHeel)
            {
                return;
            }

			if ((LeftToe != null) && (RightToe != null))
			{
                switch (this.HeelMode)
                {
                    case Character.HeelModes.Ground:
                        this.Body.SolvavoTransform.localPosition += new Vector3(0f, _ShoeHeightDiff, 0f);
                        break;

                    default:
                        break;
                }
			}
        }

        /// <summary>
        /// Runs every frame, even before loading, and only records work. A changed HeelSize sets
        /// both heel flags with the difference, and a changed ShoeHeight sets the shoe flag.
        /// GetAnimationLength is queried on every call.
        /// </summary>
        private void Update()
        {
            if (HeelSize != _HeelSize)
            {
                _HeelSizeDiff = HeelSize - _HeelSize;
                _HeelSize = HeelSize;
                this.UpdateHeelAngleNow = true;
                this.UpdateHeelHeightNow = true;
            }

            this.LowerBodyAnimationLength = this.GetAnimationLength(AnimLayers.LowerBody);

            Animation animationComponent = GetComponent<Animation>();
            // While a lower-body clip plays, this raises the angle flag again every frame; that is
            // the case in which UpdateHeelAngle adds the full heel size rather than the
            // difference.
            if (animationComponent != null && animationComponent.enabled == true && animationComponent.isPlaying == true && this.LowerBodyAnimationLength > 0.0f)
            {
                this.UpdateHeelAngleNow = true;
            }

            if (ShoeHeight != _ShoeHeight)
            {
                _ShoeHeightDiff = ShoeHeight - _ShoeHeight;
                _ShoeHeight = ShoeHeight;
                UpdateShoeHeightNow = true;
            }
        }
        /// <summary>
        /// Makes SaveEyesPosition run only on the first LateUpdate after loading.
        /// </summary>
        private bool firstTimeLateUpdate = true;

        /// <summary>
        /// Order matters. Eye position comes before rotation, which uses the eye positions, and
        /// rotation comes before the texture offset, which reads the new angles. Each heel or shoe
        /// step clears its flag before applying.
        /// </summary>
        private void LateUpdate()
        {
            if (!CharacterLoaded) return;

            if (firstTimeLateUpdate)
            {
                firstTimeLateUpdate = false;
                SaveEyesPosition();
            }

            UpdateEyesPosition();
            UpdateEyesRotation();
            UpdateEyesTextureOffset();

            UpdateToothPosition();

            if (this.UpdateHeelAngleNow)
            {
                this.UpdateHeelAngleNow = false;
                this.UpdateHeelAngle();
            }

            if (this.UpdateHeelHeightNow)
            {
                this.UpdateHeelHeightNow = false;
                this.UpdateHeelHeight();
            }

            if (this.UpdateShoeHeightNow)
            {
                this.UpdateShoeHeightNow = false;
                this.UpdateShoeHeight();
            }
        }

        /// <summary>
        /// Starts from 0, so an empty map or one with only negative heights gives 0.
        /// </summary>
        private float GetMaxHeelSize()
        {
            float result = 0.0f;
			foreach (float v in HeelSizes.Values)
			{
                float v2 = v;
				if (v2 > result)
				{
					result = v2;
				}
			}
            return result;
        }

        /// <summary>
        /// Same maximum rule as GetMaxHeelSize, applied to ShoeHeights.
        /// </summary>
        private float GetMaxShoeHeight()
        {
            float result = 0;
            foreach (float v in ShoeHeights.Values)
            {
                float v2 = v;
                if (v2 > result)
                {
                    result = v2;
                }
            }

            return result;
        }

        /// <summary>
        /// Per-character loaders keyed by path with both slash kinds replaced by ':'.
        /// GetOrCreateSolvavoLoader fills it, and Unload empties it through RemoveSolvavoLoader.
        /// </summary>
        private Dictionary<string, SolvavoLoader> loadedSolvavoLoaders = new Dictionary<string, SolvavoLoader>();

        /// <summary>
        /// Keys turn both slash kinds into ':', so "a/b.solvavo" and "a\\b.solvavo" share one loader per
        /// character.
        /// </summary>
        public SolvavoLoader GetOrCreateSolvavoLoader(string solvavoPath)
        {
            SolvavoLoader solvavo = null;
			Debug.Log("GetOrCreate:" + solvavoPath);
			string key = solvavoPath;
			key = key.Replace('/', ':');
			key = key.Replace('\\', ':');

            if (!this.loadedSolvavoLoaders.TryGetValue(key, out solvavo))
            {
                // The loader is built from the path as given; only the dictionary key is
                // normalized.
                this.loadedSolvavoLoaders.Add(key, solvavo = new SolvavoLoader(solvavoPath));
            }
            return solvavo;
        }

        /// <summary>
        /// Normalizes the path the same way as GetOrCreateSolvavoLoader and returns false when no
        /// loader is stored under it. It only removes the entry; Unload is what disposes.
        /// </summary>
        public bool RemoveSolvavoLoader(string solvavoPath)
        {
            string key = solvavoPath;
            key = key.Replace('/', ':');
            key = key.Replace('\\', ':');
            bool result = loadedSolvavoLoaders.Remove(key);

            Debug.Log("Character Remove SOLVAVOLoader:" + solvavoPath + ":" + result);
            return result;
        }

        /// <summary>
        /// The values are copied to an array first because Unload removes each loader from
        /// loadedSolvavoLoaders, and changing the dictionary while enumerating it would throw. A
        /// null predicate unloads every loader.
        /// </summary>
        public void RemoveItems(Func<SolvavoLoader, bool> predicate)
        {
            IEnumerable<SolvavoLoader> solvavoLoaders = this.loadedSolvavoLoaders.Values.ToArray<SolvavoLoader>();
            if (predicate != null)
            {
                solvavoLoaders = solvavoLoaders.Where(predicate);
            }

            foreach (SolvavoLoader solvavo in solvavoLoaders)
            {
                this.Unload(solvavo);
            }
        }

        public void RemoveAllItems()
        {
            this.RemoveItems(null);
        }

        /// <summary>
        /// The keys are copied first because RemoveAnimation removes entries from
        /// AnimationContainers while the loop runs.
        /// </summary>
        public void RemoveAllAnimations()
        {
            foreach (string solvavoLayerKey in AnimationContainers.Keys.ToArray<string>())
            {
                this.RemoveAnimation(solvavoLayerKey);
            }
        }

        /// <summary>
        /// Starts three lowest-priority threads, one for the shared head and one for each body.
        /// With a callback, the method returns after starting them and each loader is reported
        /// through the callback. Without one, GetResult is called on each of the three handles in
        /// turn.
        /// </summary>
        public static void PreloadAll(Action<SolvavoLoader> callback = null)
        {
            var head = ThreadService.StartThread("Preload Head", () =>
            {
                Preload(FemaleHeadTemplateFileName, callback);
            }, WorkItemPriority.Lowest);

            var female = ThreadService.StartThread("Preload Female", () =>
            {
                Preload(FemaleBodyTemplateFileName, callback);
            }, WorkItemPriority.Lowest);

            var male = ThreadService.StartThread("Preload Male", () =>
            {
                Preload(MaleBodyTemplateFileName, callback);
            }, WorkItemPriority.Lowest);

            if (null == callback)
            {
                head.GetResult();
                female.GetResult();
                male.GetResult();
            }
        }

        /// <summary>
        /// Skips a name already in sharedSolvavoLoaders. The loader is stored only when its Preload
        /// completes, with DefaultTextures on like the templates in LoadCharacter. LoadCharacter
        /// clones from these entries, and a template whose name is not stored yet is loaded from
        /// scratch.
        /// </summary>
        public static void Preload(string templateFileName, Action<SolvavoLoader> callback = null)
        {
            if (sharedSolvavoLoaders.ContainsKey(templateFileName))
            {
                return;
            }

            var solvavo = new SolvavoLoader(templateFileName);
            solvavo.DefaultTextures = true;

            solvavo.Preload(
                solvavoLoader =>
                {
                    sharedSolvavoLoaders.Add(templateFileName, solvavoLoader);

                    if (null != callback)
                    {
                        callback(solvavoLoader);
                    }
                });
        }

        /// <summary>
        /// Obsolete as an error, so calls to these three no longer compile; each one forwards to
        /// Preload with a fixed template name.
        /// </summary>
        [Obsolete("Use Preload(string, Action<SolvavoLoader>) instead", true)]
        public static void PreloadHead(Action<SolvavoLoader> callback = null)
        {
            Preload(FemaleHeadTemplateFileName, callback);
        }

        [Obsolete("Use Preload(string, Action<SolvavoLoader>) instead", true)]
        public static void PreloadMale(Action<SolvavoLoader> callback = null)
        {
            Preload(MaleBodyTemplateFileName, callback);
        }

        [Obsolete("Use Preload(string, Action<SolvavoLoader>) instead", true)]
        public static void PreloadFemale(Action<SolvavoLoader> callback = null)
        {
            Preload(FemaleBodyTemplateFileName, callback);
        }

        /// <summary>
        /// Sex, camera height and the completion callback are stored before loading starts, so
        /// DefaultCallback finds the callback however soon the loaders report back.
        /// </summary>
        public void LoadMale(bool async = false, Action<Character> characterLoadedCallback = null)
        {
            Sex = CharacterSex.Male;
            CameraFullBodyHeight = 0.715f;
            CharacterLoadedCallback = characterLoadedCallback;

            LoadCharacter(MaleBodyTemplateFileName, MaleHeadTemplateFileName, async);
        }

        /// <summary>
        /// Female counterpart of LoadMale, with its own camera height and body template.
        /// </summary>
        public void LoadFemale(bool async = false, Action<Character> characterLoadedCallback = null)
        {
            Sex = CharacterSex.Female;
            CameraFullBodyHeight = 0.8f;
            CharacterLoadedCallback = characterLoadedCallback;

            LoadCharacter(FemaleBodyTemplateFileName, FemaleHeadTemplateFileName, async);
        }

        /// <summary>
        /// Hides the character, then creates fresh body and head loaders, cloned from shared
        /// preloaded ones when available, with DefaultTextures on. Both report to DefaultCallback.
        /// An exception from either Load is logged with the sex; if Body.Load throws, Head.Load is
        /// not reached.
        /// </summary>
        private void LoadCharacter(string bodyTemplateFileName, string headTemplateFileName, bool async)
        {
            SetActive(false);

            Body = new SolvavoLoader(bodyTemplateFileName);

            SolvavoLoader sharedBody;
            if (sharedSolvavoLoaders.TryGetValue(bodyTemplateFileName, out sharedBody))
            {
                Body.CloneFrom(sharedBody);
            }

            Body.DefaultTextures = true;

            Head = new SolvavoLoader(headTemplateFileName);

            SolvavoLoader sharedHead;
            if (sharedSolvavoLoaders.TryGetValue(headTemplateFileName, out sharedHead))
            {
                Head.CloneFrom(sharedHead);
            }
            Head.DefaultTextures = true;

            try
            {
                Body.Load(DefaultCallback, async);
                Head.Load(DefaultCallback, async);
            }
            catch (Exception e)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Exception happened while loading {0}\n{1}", Sex.ToString(), e.ToString());
            }
        }

        /// <summary>
        /// Loaders are compared by reference with Body and Head, so a callback from any other
        /// loader marks nothing.
        /// </summary>
        private void DefaultCallback(SolvavoLoader solvavo)
        {
            if (solvavo == Body)
            {
                BodyLoaded = true;
            }

            if (solvavo == Head)
            {
                HeadLoaded = true;
            }

            // Runs once both templates are in. CacheBones must precede SaveToothPosition, which
            // reads the transforms it found, and binding must precede the Animation component and
            // the load flag.
            if (HeadLoaded && BodyLoaded)
            {
                CacheBones();
                SaveToothPosition();
				BindAndCharacterizeBones();

                // Added before CharacterLoaded becomes true, because queued callbacks run inside
                // that setter and may apply animations through GetComponent<Animation>.
                gameObject.AddComponent<Animation>();
                CharacterLoaded = true;

                if (CharacterLoadedCallback != null)
                {
                    // Runs after the queued item callbacks.
                    CharacterLoadedCallback.Invoke(this);
                }
            }
        }

		/// <summary>
		/// Skin-binds the body, parents it to this object with a reset local transform, and shows
		/// it. The head is then attached under the body's head bone, skin-bound and shown. The bone
		/// sets, a rigid body and the capsule colliders follow, in that order.
		/// </summary>
		private void BindAndCharacterizeBones()
		{
			Body.SolvavoComponent.ApplySkinBind();
			SetParent(Body.SolvavoTransform, cachedTransform, false);
            Body.SolvavoComponent.SetLayer(this.gameObject.layer);
			Body.SolvavoGameObject.SetActive(true);

			// The head attaches under the body bone named like the HEAD constant.
			Head.SolvavoComponent.ParentNode = "Bip01 Head";
			Head.SolvavoComponent.AttachTo(Body.SolvavoComponent, false);

			Head.SolvavoComponent.ApplySkinBind();
            Head.SolvavoComponent.SetLayer(this.gameObject.layer);
			Head.SolvavoGameObject.SetActive(true);

			var headBonesSource = this.Head.SolvavoComponent.Bones;
			var bodyBonesSource = Body.SolvavoComponent.Bones;

            CharacterizeBones(headBonesSource, bodyBonesSource);

            // Kinematic with gravity off, so the child colliders move only with the bones and
            // physics never pushes the character.
            var rigidBody = this.gameObject.AddComponent<Rigidbody>();
            rigidBody.isKinematic = true;
            rigidBody.useGravity = false;

            AddColliderToBones(Body.SolvavoComponent);
            AddColliderToBones(Head.SolvavoComponent);
        }

        /// <summary>
        /// When To is null the capsule runs from the bone to itself. Its length is then 0, so Unity
        /// treats it as a sphere of Radius at the bone.
        /// </summary>
        struct CharacterColliderBone {
            public string From;
            public string To;
            public float Radius;
        }

        private CharacterColliderBone[] characterColliderBones = new CharacterColliderBone[] {
                new CharacterColliderBone { From = "Bip01 Spine" , To = "Bip01 Spine1", Radius = 0.15f},
                new CharacterColliderBone { From = "Bip01 Spine1", To = "Bip01 Spine2", Radius = 0.15f},
                new CharacterColliderBone { From = "Bip01 breast" , Radius = 0.17f},
                new CharacterColliderBone { From = "Bip01 Head", To = "Bip01 HeadNub", Radius = 0.15f},
                new CharacterColliderBone { From = "Bip01 HeadNub", Radius = 0.1f },
                new CharacterColliderBone { From = "Bip01 L UpperArm", To = "Bip01 L Forearm", Radius = 0.05f },
                new CharacterColliderBone { From = "Bip01 L Forearm", To = "Bip01 L Hand", Radius = 0.05f },
                new CharacterColliderBone { From = "Bip01 R UpperArm", To = "Bip01 R Forearm", Radius = 0.05f },
                new CharacterColliderBone { From = "Bip01 R Forearm", To = "Bip01 R Hand", Radius = 0.05f },
                new CharacterColliderBone { From = "Bip01 L Thigh", To = "Bip01 L Calf", Radius = 0.1f },
                new CharacterColliderBone { From = "Bip01 L Calf", To = "Bip01 L Foot", Radius = 0.05f },
                new CharacterColliderBone { From = "Bip01 R Thigh", To = "Bip01 R Calf", Radius = 0.1f },
                new CharacterColliderBone { From = "Bip01 R Calf", To = "Bip01 R Foot", Radius = 0.05f }
            };

        /// <summary>
        /// Called once for the body and once for the head. An entry whose bones are not both in the
        /// given component is skipped, so each collider is built from whichever component holds its
        /// names. Each collider gets its own child object under the From bone, on that bone's
        /// layer.
        /// </summary>
        private void AddColliderToBones(SolvavoRootComponent solvavoRootComponent)
        {
            foreach (var c in characterColliderBones)
            {
                Transform fromBone = null;
                if (!solvavoRootComponent.Bones.TryGetValue(c.From, out fromBone)) {
                    continue;
                }
                Transform toBone = null;
                if (c.To == null)
                {
                    toBone = fromBone;
                }
                else
                {
                    if (!solvavoRootComponent.Bones.TryGetValue(c.To, out toBone))
                    {
                        continue;
                    }
                }

                GameObject boneObj = fromBone.gameObject;
                GameObject colliderObj = new GameObject("Capsule_" + boneObj.name);
                colliderObj.layer = boneObj.layer;
                Transform t = colliderObj.transform;
                SetParent(t, fromBone, false);

                var capsule = colliderObj.AddComponent<CapsuleCollider>();
                Vector3 v = toBone.position - fromBone.position;
                float length = v.magnitude;
                // The capsule lies along the From bone's local X axis and is centred halfway along
                // it. Example: bones 0.3 apart give center (0.15, 0, 0) and height 0.3.
                capsule.center = new Vector3(length * 0.5f, 0, 0);
                capsule.radius = c.Radius;
                capsule.height = length;
                capsule.direction = 0; // X
            }
        }

        /// <summary>
        /// Reuses the per-path loader from GetOrCreateSolvavoLoader. When materialFileName is empty
        /// or equals the template, the same loader supplies the materials. Otherwise a new
        /// materials loader is made on each call and is not stored in loadedSolvavoLoaders. Load is
        /// started whether or not the character has loaded.
        /// </summary>
        public virtual SolvavoLoader LoadItem(string templateFileName,
                                          string materialFileName,
                                          Dictionary<TextureFormat, string> replacementShader = null,
                                          bool async = false,
                                          Action<SolvavoLoader> callback = null,
                                          bool threadedMaterialLoad = false)
        {
            var solvavo = this.GetOrCreateSolvavoLoader(templateFileName);
            solvavo.CanLoadFobs = true;
            solvavo.DefaultTextures = false;

            SolvavoLoader materialsSolvavo = solvavo;

            if (!string.IsNullOrEmpty(materialFileName) && materialFileName != templateFileName)
            {
                materialsSolvavo = new SolvavoLoader(materialFileName);
                materialsSolvavo.CanLoadFobs = false;
                materialsSolvavo.DefaultTextures = true;
            }

            solvavo.Load(materialsSolvavo, callback, async, replacementShader);

            return solvavo;
        }

        /// <summary>
        /// The loader is not added to loadedSolvavoLoaders, so RemoveAllItems does not reach it.
        /// Its callback waits for the character through InvokeOrEnqueueCallback.
        /// </summary>
        public SolvavoLoader LoadFromProperties(string type, Hashtable properties, Action<SolvavoLoader> callback = null)
        {
            var solvavo = SolvavoLoader.LoadFromProperties(type, properties);
            this.InvokeOrEnqueueCallback(solvavo, callback);
            return solvavo;
        }

        /// <summary>
        /// Tears down in a fixed order: queued callbacks, then binding and materials, animations,
        /// the game object, the dictionary entry, and finally Dispose.
        /// </summary>
        public void Unload(SolvavoLoader solvavo)
        {
            // Queued callbacks go first, so none of them can fire later for the disposed loader.
            this.RemoveCallback(solvavo);
            this.UnApply(solvavo);

            if (solvavo.HasAnimations)
                this.RemoveAnimation(solvavo);

            if (solvavo.SolvavoGameObject != null)
            {
                GameObject.Destroy(solvavo.SolvavoGameObject);
            }

            // AssetId is used as the loader key here, so it must be the path GetOrCreateSolvavoLoader
            // was called with for the entry to be found.
            if (solvavo.AssetId != null)
                this.RemoveSolvavoLoader(solvavo.AssetId);

            solvavo.Dispose();
        }

        /// <summary>
        /// Does nothing but log when the character or the solvavo is not loaded yet; callers should
        /// wait for the ready callback.
        /// </summary>
        public void Apply(SolvavoLoader solvavo)
        {
            if (!CharacterLoaded)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Apply failed, character not loaded");
                return;
            }
            if (!solvavo.Loaded)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Apply failed, solvavo not loaded");
                return;
            }

            // The face shape replaces every morph value on the head, because ApplyFaceShape resets
            // all channels first.
            if (solvavo.FaceShape != null)
            {
                this.ApplyFaceShape(solvavo.FaceShape);
            }

            if (solvavo.MaterialCustomizer != null && !solvavo.MaterialCustomizer.IsEmpty)
            {
                // The customizer's decompressed textures are replaced with the solvavo's current set
                // before it is applied.
                AddDecompressedTextures(solvavo);

                this.ApplyMaterialCustomizer(solvavo.MaterialCustomizer);
            }

			// Binding runs last, after the morph and material changes.
			BindSolvavoToCharacter(solvavo);
        }

        private static void AddDecompressedTextures(SolvavoLoader solvavo)
        {
            solvavo.MaterialCustomizer.DecompressedTextures.Clear();

            foreach (var result in solvavo.DecompressedTextures)
            {
                solvavo.MaterialCustomizer.DecompressedTextures.Add(
                    result.Key,
                    result.Value);
            }

        }

        #region bind and unbind

        /// <summary>
        /// Loaders without a game object are skipped entirely, heel and shoe heights included. The
        /// parent node is looked up in the head skeleton first, and any other name goes to the
        /// body. Both skeletons are added as bone sources before ApplySkinBind, so a skinned item
        /// can bind to bones of either.
        /// </summary>
        private void BindSolvavoToCharacter(SolvavoLoader solvavo)
        {
            if (solvavo.SolvavoGameObject != null)
            {
                if (this.Head.SolvavoComponent.Bones.ContainsKey(solvavo.SolvavoComponent.ParentNode))
                {
                    solvavo.SolvavoComponent.AttachTo(this.Head.SolvavoComponent, false);
                }
                else
                {
                    solvavo.SolvavoComponent.AttachTo(this.Body.SolvavoComponent, false);
                }

                solvavo.SolvavoComponent.AddSkinBindBoneSource(this.Head.SolvavoComponent);
                solvavo.SolvavoComponent.AddSkinBindBoneSource(this.Body.SolvavoComponent);
                solvavo.SolvavoComponent.ApplySkinBind();

                solvavo.SolvavoGameObject.SetActive(true);
                solvavo.SolvavoComponent.SetLayer(this.gameObject.layer);

                if (solvavo.SolvavoComponent.HasHeelHeight)
                {
                    // Heights are recorded per AssetId, so binding the same asset again overwrites
                    // its entry. HeelSize becomes the tallest heel among bound items, and Update
                    // turns the change into a move. Example: heels of 0.03 and 0.05 give 0.05.
                    this.HeelSizes[solvavo.AssetId] = solvavo.SolvavoComponent.HeelHeight;
                    this.HeelSize = GetMaxHeelSize();
                }

                if (solvavo.SolvavoComponent.HasShoeHeight)
                {
                    this.ShoeHeights[solvavo.AssetId] = solvavo.SolvavoComponent.ShoeHeight;
                    this.ShoeHeight = GetMaxShoeHeight();
                }
            }

        }

        private void UnbindSolvavoFromCharacter(SolvavoLoader solvavo)
        {
            if (solvavo != null && solvavo.AssetId != null)
            {
                // Removing an entry recomputes the maximum. Example: unbinding the 0.05 heel from
                // {0.03, 0.05} drops HeelSize to 0.03, and Update then moves the body by -0.02.
                if (this.HeelSizes.ContainsKey(solvavo.AssetId))
                {
                    this.HeelSizes.Remove(solvavo.AssetId);
                    this.HeelSize = GetMaxHeelSize();
                }

                if (this.ShoeHeights.ContainsKey(solvavo.AssetId))
                {
                    this.ShoeHeights.Remove(solvavo.AssetId);
                    this.ShoeHeight = GetMaxShoeHeight();
                }
            }

            // This line reads solvavo without the null check above, so a null solvavo throws here.
            if (solvavo.SolvavoGameObject != null)
            {
                // Reverses the binding: hide, detach, drop both bone sources, then reset the skin
                // bind.
                solvavo.SolvavoGameObject.SetActive(false);
                solvavo.SolvavoComponent.Detach();
                solvavo.SolvavoComponent.RemoveSkinBindBoneSource(this.Body.SolvavoComponent);
                solvavo.SolvavoComponent.RemoveSkinBindBoneSource(this.Head.SolvavoComponent);
                solvavo.SolvavoComponent.ResetSkinBind();
            }
        }

        #endregion

        /// <summary>
        /// Runs in reverse of Apply: unbind first, then undo the materials, then reset the face
        /// shape.
        /// </summary>
        public void UnApply(SolvavoLoader solvavo)
        {
            this.UnbindSolvavoFromCharacter(solvavo);

            // undo material customizer
            if (solvavo.MaterialCustomizer != null && !solvavo.MaterialCustomizer.IsEmpty)
            {
                this.ApplyMaterialCustomizer(solvavo.MaterialCustomizer, true);
            }

            // undo face shape.
            if (solvavo.FaceShape != null)
            {
                // Passing null resets all morph channels and applies nothing, which undoes any
                // face shape rather than just this solvavo's.
                this.ApplyFaceShape(null);
            }
        }

        /// <summary>
        /// Starts from an empty box at the origin. The first renderer's bounds replace it rather
        /// than being encapsulated, so the origin is not pulled in. Recalculating shared-mesh
        /// bounds affects every renderer that uses that mesh. The empty box is returned when the
        /// head, its component or its renderers are missing.
        /// </summary>
        public Bounds FaceBounds()
        {
            Bounds faceBounds = new Bounds();

			if ((this.Head != null) && (this.Head.SolvavoComponent != null))
			{
				foreach (SkinnedMeshRenderer skinnedMeshRenderer in this.Head.SolvavoComponent.SkinnedMeshRenderers)
				{
					skinnedMeshRenderer.sharedMesh.RecalculateBounds();
					if (faceBounds.size == Vector3.zero)
					{
						faceBounds = skinnedMeshRenderer.bounds;
					}
					else
					{
						faceBounds.Encapsulate(skinnedMeshRenderer.bounds);
					}
				}
			}

            return faceBounds;
        }

        /// <summary>
        /// Same merging as FaceBounds over the head renderers and then the body renderers. Logs and
        /// returns an empty box at the origin when either component is missing.
        /// </summary>
        public Bounds FullBodyBounds()
		{
			Bounds fullBodyBounds = new Bounds();

			if (this.Head.SolvavoComponent == null || this.Body.SolvavoComponent == null)
			{
				EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Not ready!!!");
				return fullBodyBounds;
			}

			foreach (SkinnedMeshRenderer skinnedMeshRenderer in this.Head.SolvavoComponent.SkinnedMeshRenderers)
			{
				skinnedMeshRenderer.sharedMesh.RecalculateBounds();
				if (fullBodyBounds.size == Vector3.zero)
				{
					fullBodyBounds = skinnedMeshRenderer.bounds;
				}
				else
				{
					fullBodyBounds.Encapsulate(skinnedMeshRenderer.bounds);
				}
			}

			foreach (SkinnedMeshRenderer skinnedMeshRenderer2 in this.Body.SolvavoComponent.SkinnedMeshRenderers)
			{
				skinnedMeshRenderer2.sharedMesh.RecalculateBounds();
				if (fullBodyBounds.size == Vector3.zero)
				{
					fullBodyBounds = skinnedMeshRenderer2.bounds;
				}
				else
				{
					fullBodyBounds.Encapsulate(skinnedMeshRenderer2.bounds);
				}
			}

			return fullBodyBounds;
		}

        /// <summary>
        /// True iff !null(Head) && !null(Body)
        /// </summary>
        public bool IsBoneReady
        {
            // Checks only that both loaders exist, not that they have finished loading.
            get
            {
                return (Body != null) && (Head != null);
            }
        }

        /// <summary>
        /// Returns null when the component has no bone of that exact key.
        /// </summary>
        private UnityEngine.Transform FindBone(string name, SolvavoRootComponent solvavoComponent)
        {
            Transform result;
            if (solvavoComponent.Bones.TryGetValue(name, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Searches the components in the order given and returns the first case-insensitive name
        /// match, or null when none has it.
        /// </summary>
        private UnityEngine.GameObject FindVisualObject(string name, params SolvavoRootComponent[] solvavoComponents)
        {
            GameObject result;
            foreach (var ec in solvavoComponents)
            {
                bool predicate(GameObject x) { return string.Equals(name, x.name, StringComparison.OrdinalIgnoreCase); }
                result = ec.VisualObjects.Find(predicate);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the eye, mouth and leg references. It returns false, after clearing them all, when
        /// a loader is missing, and false when any leg bone is absent. Only a full set of leg bones
        /// builds the two leg arrays and returns true.
        /// </summary>
        private bool CacheBones()
        {
            if (!this.IsBoneReady)
            {
                this.UpperTooth = null;
                this.LowerTooth = null;
                this.Tongue = null;
                this.LeftEye = null;
                this.RightEye = null;
                this.LeftEyeMesh = null;
                this.RightEyeMesh = null;

                this.LeftToe = null;
                this.LeftFoot = null;
                this.LeftCalf = null;
                this.LeftCalfTwist = null;
                this.LeftThigh = null;
                this.RightToe = null;
                this.RightFoot = null;
                this.RightCalf = null;
                this.RightCalfTwist = null;
                this.RightThigh = null;

                this.leftLegTransforms = null;
                this.rightLegTransforms = null;

                return false;
            }

            {
                // Only null fields are looked up, so a repeated call keeps earlier finds and
                // retries just the missing ones. Eye and mouth parts come from the head, legs from
                // the body.
                if (UpperTooth == null) { UpperTooth = this.FindBone(UPPER_TOOTH, this.Head.SolvavoComponent); }
                if (LowerTooth == null) { LowerTooth = this.FindBone(LOWER_TOOTH, this.Head.SolvavoComponent); }
                if (Tongue == null) { Tongue = this.FindBone(TONGUE, this.Head.SolvavoComponent); }
                if (LeftEye == null) { LeftEye = this.FindBone(LEFT_EYE, this.Head.SolvavoComponent); }
                if (RightEye == null) { RightEye = this.FindBone(RIGHT_EYE, this.Head.SolvavoComponent); }
                if (LeftEyeMesh == null) { LeftEyeMesh = this.FindVisualObject(LEFT_EYE_MESH, this.Head.SolvavoComponent); }
                if (RightEyeMesh == null) { RightEyeMesh = this.FindVisualObject(RIGHT_EYE_MESH, this.Head.SolvavoComponent); }

                if (LeftToe == null) { LeftToe = this.FindBone(LEFT_TOE, this.Body.SolvavoComponent); }
                if (LeftFoot == null) { LeftFoot = this.FindBone(LEFT_FOOT, this.Body.SolvavoComponent); }
                if (LeftCalf == null) { LeftCalf = this.FindBone(LEFT_CALF, this.Body.SolvavoComponent); }
                if (LeftCalfTwist == null) { LeftCalfTwist = this.FindBone(LEFT_CALF_TWIST, this.Body.SolvavoComponent); }
                if (LeftThigh == null) { LeftThigh = this.FindBone(LEFT_THIGH, this.Body.SolvavoComponent); }
                if (RightToe == null) { RightToe = this.FindBone(RIGHT_TOE, this.Body.SolvavoComponent); }
                if (RightFoot == null) { RightFoot = this.FindBone(RIGHT_FOOT, this.Body.SolvavoComponent); }
                if (RightCalf == null) { RightCalf = this.FindBone(RIGHT_CALF, this.Body.SolvavoComponent); }
                if (RightCalfTwist == null) { RightCalfTwist = this.FindBone(RIGHT_CALF_TWIST, this.Body.SolvavoComponent); }
                if (RightThigh == null) { RightThigh = this.FindBone(RIGHT_THIGH, this.Body.SolvavoComponent); }
            }

            // check for null
            #region Missing bones check
            List<string> missingBones = new List<string>();

            // Only the leg bones are required. Missing eye or mouth parts just leave those
            // per-frame updates idle, since they check for null.
            if (this.LeftToe == null) { missingBones.Add(LEFT_TOE); }
            if (this.LeftFoot == null) { missingBones.Add(LEFT_FOOT); }
            if (this.LeftCalf == null) { missingBones.Add(LEFT_CALF); }
            if (this.LeftCalfTwist == null) { missingBones.Add(LEFT_CALF_TWIST); }
            if (this.LeftThigh == null) { missingBones.Add(LEFT_THIGH); }
            if (this.RightToe == null) { missingBones.Add(RIGHT_TOE); }
            if (this.RightFoot == null) { missingBones.Add(RIGHT_FOOT); }
            if (this.RightCalf == null) { missingBones.Add(RIGHT_CALF); }
            if (this.RightCalfTwist == null) { missingBones.Add(RIGHT_CALF_TWIST); }
            if (this.RightThigh == null) { missingBones.Add(RIGHT_THIGH); }

            if (missingBones.Count > 0)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Avatar: CacheBones() Cannot find bones: " + string.Join(", ", missingBones.ToArray()));
                return false;
            }
            #endregion

            this.leftLegTransforms = new UnityEngine.Transform[] { this.LeftThigh, this.LeftCalf, this.LeftFoot, this.LeftToe };
            this.rightLegTransforms = new UnityEngine.Transform[] { this.RightThigh, this.RightCalf, this.RightFoot, this.RightToe };

            return true;
        }

        /// <summary>
        /// Before the character loads, callbacks wait in SolvavoReadyQueue and run when CharacterLoaded
        /// becomes true; afterwards they run at once. A null callback is still queued and then
        /// skipped.
        /// </summary>
        protected void InvokeOrEnqueueCallback(SolvavoLoader solvavoLoader, Action<SolvavoLoader> callback)
        {
            if (this.CharacterLoaded)
            {
                if (null != callback)
                {
                    callback(solvavoLoader);
                }
            }
            else
            {
                var item = new SolvavoReadyCallback();
                item.SolvavoLoader = solvavoLoader;
                item.Callback = callback;

                SolvavoReadyQueue.AddLast(item);
            }
        }

        /// <summary>
        /// Drops every queued entry for this loader, compared by reference. The next node is read
        /// before removing, because LinkedList.Remove detaches the node and clears its Next.
        /// </summary>
        protected void RemoveCallback(SolvavoLoader solvavoLoader)
        {
            var current = SolvavoReadyQueue.First;
            LinkedListNode<SolvavoReadyCallback> next;
            while (current != null)
            {
                next = current.Next;
                if (current.Value.SolvavoLoader == solvavoLoader)
                {
                    SolvavoReadyQueue.Remove(current);
                }
                current = next;
            }
        }

        /// <summary>
        /// Resets all head morph channels, then applies the given weights. Keys are cast to string
        /// and values converted with Convert.ToSingle, so a non-string key throws. A null table
        /// only resets the channels.
        /// </summary>
        private void ApplyFaceShape(Hashtable properties)
        {
            if(this.Head.SolvavoComponent == null)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Not ready!!!!!!!!!!!!!!");
                return;
            }

            this.Head.SolvavoComponent.ResetMorphChannelParameters();
            Dictionary<string, float> morphWeights = new Dictionary<string, float>();
            if (properties != null)
            {
                foreach (DictionaryEntry dictionaryEntry in properties)
                {
                    morphWeights.Add((string)dictionaryEntry.Key, Convert.ToSingle(dictionaryEntry.Value));
                }
            }

            this.Head.SolvavoComponent.ApplyMorph(morphWeights);
        }

        /// <summary>
        /// Refreshes all materials. This is useful when creating a CPC from code.
        /// </summary>
        public void RenderMaterials()
        {
            // Re-renders the head and then the body with CosmeticPart.None.
            Head.SolvavoComponent.RenderMaterials(CosmeticPart.None);
            Body.SolvavoComponent.RenderMaterials(CosmeticPart.None);
        }

        /// <summary>
        /// Logs and does nothing before loading. Undo runs body then head, while apply runs head
        /// then body, and both components are re-rendered afterwards in either case.
        /// </summary>
        private void ApplyMaterialCustomizer(MaterialCustomizer materialCustomizer, bool Undo = false)
        {
            if (!CharacterLoaded)
            {
                Debug.Log("Character not loaded!!!!");
                return;
            }
            
            if (Undo)
            {
                Body.SolvavoComponent.ApplyMaterialCustomizers(materialCustomizer, Undo);
                Head.SolvavoComponent.ApplyMaterialCustomizers(materialCustomizer, Undo);
            }
            else
            {
                // avatar CPC name & name are located in the Head solvavo component.
                Head.SolvavoComponent.ApplyMaterialCustomizers(materialCustomizer, Undo);
                Body.SolvavoComponent.ApplyMaterialCustomizers(materialCustomizer, Undo);
            }

            this.Head.SolvavoComponent.RenderMaterials(CosmeticPart.None);
            this.Body.SolvavoComponent.RenderMaterials(CosmeticPart.None);
        }


        /// <summary>
        /// Depth-first traversal with action
        /// </summary>
        private static void Traverse(Transform trans, Dictionary<string, Transform> bones, Action<Transform> action)
        {
            var stack = new Stack<UnityEngine.Transform>();
            stack.Push(trans);
            while (stack.Count > 0)
            {
                var top = stack.Pop();
                if (bones.ContainsKey(top.name))
                {
                    action.Invoke(top);
                }

                foreach (Transform child in top)
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Splits the skeleton into head, lower body, left arm and right arm sets, and makes the
        /// upper body whatever body bones remain.
        /// </summary>
        private void CharacterizeBones(Dictionary<string, UnityEngine.Transform> headBonesSource, Dictionary<string, UnityEngine.Transform> bodyBonesSource)
        {
            #region HeadBones
            HeadBones = new Dictionary<string, UnityEngine.Transform>(StringComparer.OrdinalIgnoreCase);
            // A dummy_head in the body takes priority. Only without it are the head skeleton's
            // dummy_head and dummy_head_new subtrees used, both when both exist. Add throws on a
            // repeated name, so the two head subtrees must not share a name, case-insensitively.
            if (bodyBonesSource.ContainsKey("dummy_head"))
            {
                Traverse(bodyBonesSource["dummy_head"], bodyBonesSource,
                         (bone) =>
                         {
                             HeadBones.Add(bone.name, bone);
                         });
            }
            else
            {
                if (headBonesSource.ContainsKey("dummy_head"))
                {
                    Traverse(headBonesSource["dummy_head"], headBonesSource,
                             (bone) =>
                             {
                                 HeadBones.Add(bone.name, bone);
                             });
                }

                if (headBonesSource.ContainsKey("dummy_head_new"))
                {
                    Traverse(headBonesSource["dummy_head_new"], headBonesSource,
                             (bone) =>
                             {
                                 HeadBones.Add(bone.name, bone);
                             });
                }
            }
            #endregion

            #region LowerBodyBones
            // Takes both thigh subtrees, then the pelvis and root on their own, without their
            // children.
            LowerBodyBones = new Dictionary<string, UnityEngine.Transform>(StringComparer.OrdinalIgnoreCase);
            if (bodyBonesSource.ContainsKey(LEFT_THIGH))
            {
                Traverse(bodyBonesSource[LEFT_THIGH], bodyBonesSource,
                         (bone) =>
                         {
                             LowerBodyBones.Add(bone.name, bone);
                         });
            }

            if (bodyBonesSource.ContainsKey(RIGHT_THIGH))
            {
                Traverse(bodyBonesSource[RIGHT_THIGH], bodyBonesSource,
                         (bone) =>
                         {
                             LowerBodyBones.Add(bone.name, bone);
                         });
            }

            if (bodyBonesSource.ContainsKey(PELVIS))
            {
                LowerBodyBones.Add(PELVIS, bodyBonesSource[PELVIS]);
            }

            if (bodyBonesSource.ContainsKey(ROOT))
            {
                LowerBodyBones.Add(ROOT, bodyBonesSource[ROOT]);
            }
            #endregion

            #region LeftArmBones
            LeftArmBones = new Dictionary<string, UnityEngine.Transform>(StringComparer.OrdinalIgnoreCase);
            if (bodyBonesSource.ContainsKey(LEFT_CLAVICLE))
            {
                Traverse(bodyBonesSource[LEFT_CLAVICLE], bodyBonesSource,
                         (bone) =>
                         {
                             LeftArmBones.Add(bone.name, bone);
                         });
            }
            #endregion

            #region RightArmBones
            RightArmBones = new Dictionary<string, UnityEngine.Transform>(StringComparer.OrdinalIgnoreCase);
            if (bodyBonesSource.ContainsKey(RIGHT_CLAVICLE))
            {
                Traverse(bodyBonesSource[RIGHT_CLAVICLE], bodyBonesSource,
                         (bone) =>
                         {
                             RightArmBones.Add(bone.name, bone);
                         });
            }
            #endregion

            #region UpperBodyBones
            // A case-insensitive copy of all body bones with the other four sets removed. Removing
            // a name that is only in the head skeleton does nothing.
            UpperBodyBones = new Dictionary<string, Transform>(bodyBonesSource, StringComparer.OrdinalIgnoreCase);

            foreach (var k in HeadBones.Keys) { UpperBodyBones.Remove(k); }
            foreach (var k in LowerBodyBones.Keys) { UpperBodyBones.Remove(k); }
            foreach (var k in LeftArmBones.Keys) { UpperBodyBones.Remove(k); }
            foreach (var k in RightArmBones.Keys) { UpperBodyBones.Remove(k); }
            #endregion
        }

        [Obsolete("Use LoopBodyAnimationCallback instead", true)]
        public void LoopAnimationcallback(AnimationEvent evt)
        {
            this.LoopBodyAnimationCallback(evt);
        }

        /// <summary>
        /// When passed as the callback to ApplyAnimation, this restarts clips at 0 each time their
        /// end event fires; the states run under ClampForever and would otherwise hold their last
        /// frame.
        /// </summary>
        public void LoopBodyAnimationCallback(AnimationEvent evt)
        {
            Animation animation = base.GetComponent<Animation>();
            AnimationFSM animationFSM = null;

            // The event's object parameter is the layer's AnimationFSM; only when that FSM was
            // created for the idle solvavo are the other body layers rewound too.
            animationFSM = (AnimationFSM)evt.objectReferenceParameter;

            float time = 0f;

            if (this.idle != null && animationFSM != null && animationFSM.theObject == this.idle)
            {
                // The idle asset's four body layers (not Head) are rewound together so they stay
                // in step. Layers the idle lacks are skipped because the indexer returns null.
                string animationClipName = Character.GetAnimationClipName(this.idle.AssetId, AnimLayers.LowerBody);
                if (animation[animationClipName] != null)
                {
                    animation[animationClipName].time = time;
                }

                animationClipName = Character.GetAnimationClipName(this.idle.AssetId, AnimLayers.UpperBody);
                if (animation[animationClipName] != null)
                {
                    animation[animationClipName].time = time;
                }

                animationClipName = Character.GetAnimationClipName(this.idle.AssetId, AnimLayers.RightArm);
                if (animation[animationClipName] != null)
                {
                    animation[animationClipName].time = time;
                }

                animationClipName = Character.GetAnimationClipName(this.idle.AssetId, AnimLayers.LeftArm);
                if (animation[animationClipName] != null)
                {
                    animation[animationClipName].time = time;
                }
            }

            // The state that raised the event is always rewound, whichever solvavo it belongs to.
            evt.animationState.time = time;
        }

        [Obsolete("Use LoopHeadAnimationCallback instead", true)]
        public void LoopHeadAnimationcallback(AnimationEvent evt)
        {
            this.LoopHeadAnimationCallback(evt);
        }

        /// <summary>
        /// Head counterpart of LoopBodyAnimationCallback: only the idle's Head state is rewound,
        /// along with the state that raised the event.
        /// </summary>
        public void LoopHeadAnimationCallback(AnimationEvent evt)
        {
            Animation animation = base.GetComponent<Animation>();
            AnimationFSM animationFSM = null;

            animationFSM = (AnimationFSM)evt.objectReferenceParameter;

            float time = 0f;

            if (this.idle != null && animationFSM != null && animationFSM.theObject == this.idle)
            {
                string animationClipName = Character.GetAnimationClipName(this.idle.AssetId, AnimLayers.Head);
                if (animation[animationClipName] != null)
                {
                    animation[animationClipName].time = time;
                }
            }

            evt.animationState.time = time;
        }

        [Obsolete("Use ReturnIdleCallback instead", true)]
        public void ReturnIdlecallback(AnimationEvent evt)
        {
            this.ReturnIdleCallback(evt);
        }

        /// <summary>
        /// Fades the layer that just ended back to the idle asset's clip for that layer. The layer
        /// comes from the AnimationState's layer number, which CreateAnimationEvent set to the
        /// AnimLayers value. Only the idle's first container is checked, and the idle must have
        /// been added with AddAnimation or the dictionary lookup throws.
        /// </summary>
        public void ReturnIdleCallback(AnimationEvent evt)
        {
            if (this.idle != null)
            {
                Animation animation = base.GetComponent<Animation>();
                if (animation != null)
                {
                    int clipIndex = 0;
                    AnimLayers layer = (AnimLayers)evt.animationState.layer;
                    if (AnimationContainers[this.idle.AssetId][clipIndex].Clips.ContainsKey(layer))
                    {
                        animation.CrossFade(Character.GetAnimationClipName(this.idle.AssetId, layer), this.crossfadetime);
                    }
                }
            }
        }

        public bool HasAnimationSolvavo(string assetId)
        {
            return AnimationContainers.ContainsKey(assetId);
        }

        public bool HasAnimationSolvavo(SolvavoLoader solvavo)
        {
            return HasAnimationSolvavo(solvavo.AssetId);
        }

        public static string GetAnimationClipName(SolvavoLoader solvavo, AnimLayers layer)
        {
            return Character.GetAnimationClipName(solvavo.AssetId, layer);
        }

        /// <summary>
        /// The same string is the clip's name, its AnimationState name in the Animation component,
        /// and the key in AnimationClipLength.
        /// </summary>
        public static string GetAnimationClipName(string assetId, AnimLayers layer)
        {
            return string.Format("{0}:{1}", assetId, layer.ToString());
        }

        /// <summary>
        /// Each clip with layer Unknown takes the next free Other layer and records the asset as
        /// its owner. On a character with no Other layers in use, two unlayered clips in one
        /// container therefore get Other1 and Other2. Adding a second clip for a layer already in
        /// the container throws from Dictionary.Add.
        /// </summary>
        private AnimLayers AttachAnimation(AnimationClip ueClip, AnimationContainer animationContainer, AnimLayers animationLayer, string assetId)
        {
            if (animationLayer == AnimLayers.Unknown)
            {
                // custom animation doesn't have a AnimationLayer, so
                // custom animation use other layer.
                animationLayer = this.GetAvailableOtherAnimationLayer();
                if (animationLayer != AnimLayers.Unknown)
                {
                    this.OtherAnimationLayers[animationLayer] = assetId;
                }
            }

            // The clip name is "assetId:Layer", for example "shoes.solvavo:LowerBody";
            // ForEachAnimationLayer finds base-layer states by this ":Layer" suffix.
            ueClip.name = Character.GetAnimationClipName(assetId, animationLayer);
            animationContainer.Clips.Add(animationLayer, ueClip);

            return animationLayer;
        }

        /// <summary>
        /// Lists each layer once across all containers of the solvavo, and gives an empty array when
        /// the solvavo has no animation.
        /// </summary>
        public IEnumerable<AnimLayers> GetAnimationLayersBySolvavo(SolvavoLoader solvavo)
        {
            List<AnimLayers> result = new List<AnimLayers>();

            if (this.HasAnimationSolvavo(solvavo))
            {
                foreach (AnimationContainer c in AnimationContainers[solvavo.AssetId])
                {
                    if (c.Clips == null) { continue; }

                    foreach (AnimLayers layer in c.Clips.Keys)
                    {
                        if (result.Contains(layer)) { continue; }

                        result.Add(layer);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Scans Other1 to Other8 and returns the first one with no owner or an empty owner. When
        /// all eight are taken, the first entry the dictionary enumerates is reused, and
        /// AttachAnimation then overwrites its owner.
        /// </summary>
        private AnimLayers GetAvailableOtherAnimationLayer()
        {
            string asset = null;

            for (int i = 0; i < TotalOtherAnimationLayers; ++i)
            {
                AnimLayers animLayer = (AnimLayers)(BaseOtherAnimationLayer >> i);
                if (!this.OtherAnimationLayers.TryGetValue(animLayer, out asset) || string.IsNullOrEmpty(asset))
                {
                    return animLayer;
                }
            }

            if (OtherAnimationLayers.Count > 0)
            {
                return OtherAnimationLayers.First().Key;
            }

            return AnimLayers.Unknown;
        }

        /// <summary>
        /// Linear search by owner, comparing against the asset id that AttachAnimation stored.
        /// </summary>
        public AnimLayers GetAssignedOtherAnimationLayer(string solvavoPath)
        {
            foreach (var item in OtherAnimationLayers)
            {
                if (item.Value == solvavoPath)
                    return item.Key;
            }

            return AnimLayers.Unknown;
        }

        /// <summary>
        /// Does nothing if the asset already has containers. Otherwise it imports the loader's
        /// animation against this character's transform and its body and head components, then
        /// wraps each returned clip set in a container and renames and files its clips through
        /// AttachAnimation.
        /// </summary>
        public void AddAnimation(SolvavoLoader solvavo)
        {
            if (this.HasAnimationSolvavo(solvavo))
            {
                return;
            }

            var assetId = solvavo.AssetId;

            if (solvavo.HasAnimations)
            {
                var importer = new SolvavoAssetImporter();
                importer.Import(
                    solvavo,
                    new SolvavoAssetImporter.ImportOptions
                    {
                        IgnoreAsset = true,
                        AnimationRoot = cachedTransform,

                        BodyComponent = this.Body.SolvavoComponent,
                        HeadComponent = this.Head.SolvavoComponent,

                        SolvavoComponent = solvavo.SolvavoComponent
                    });

                var tempAnimationClipsList = importer.AnimationClips;

                var clipContainers = new List<AnimationContainer>();
                
                // The entry is added before the loop, so it exists even when the importer returns
                // no clip sets, and HasAnimationSolvavo turns true either way.
                AnimationContainers.Add(assetId, clipContainers);

                foreach (var tempAnimationClips in tempAnimationClipsList)
                {
                    var container = new AnimationContainer
                    {
                        clipLength = tempAnimationClips.Max(x => x.Value.length)
                    };


                    clipContainers.Add(container);

                    foreach (var value in tempAnimationClips)
                    {
                        this.AttachAnimation(
                            value.Value,
                            container,
                            value.Key,
                            assetId);
                    }
                }
            }
            else
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "No clips to add " + assetId);
            }
        }

        /// <summary>
        /// Returns false when the asset has no containers. Otherwise each clip is removed from the
        /// Animation component when registered there, then destroyed. The asset's Other layer and
        /// one AppliedAnimation entry are also released.
        /// </summary>
        public bool RemoveAnimation(string solvavoAssetId)
        {
            if (!HasAnimationSolvavo(solvavoAssetId))
            {
                return false;
            }

            Animation animation = base.GetComponent<Animation>();
            foreach (var containersForSolvavo in AnimationContainers[solvavoAssetId])
            {
                if (containersForSolvavo == null)
                {
                    continue;
                }
                if (containersForSolvavo.Clips == null)
                {
                    continue;
                }
                if (containersForSolvavo.Clips.Count == 0)
                {
                    continue;
                }

                AnimationClip[] clips = new AnimationClip[containersForSolvavo.Clips.Values.Count];
                containersForSolvavo.Clips.Values.CopyTo(clips, 0);
                foreach (var clip in clips)
                {
                    if (animation[clip.name] != null)
                    {
                        animation.RemoveClip(clip);
                    }
                    GameObject.Destroy(clip);
                }
                containersForSolvavo.Clips.Clear();
            }

            AnimationContainers.Remove(solvavoAssetId);

            var otherAnimLayer = this.GetAssignedOtherAnimationLayer(solvavoAssetId);
            if (otherAnimLayer != AnimLayers.Unknown)
            {
                this.OtherAnimationLayers.Remove(otherAnimLayer);
            }

            this.AppliedAnimation.Remove(solvavoAssetId);

            return true;
        }

        public bool RemoveAnimation(SolvavoLoader solvavo)
        {
            return RemoveAnimation(solvavo.AssetId);
        }

        /// <summary>
        /// Length of the first matching base-layer state in the Animation component's order, or 0
        /// when none matches. Other layers never match, because ForEachAnimationLayer checks only
        /// the five base names.
        /// </summary>
        public float GetAnimationLength(AnimLayers layer = AnimLayers.All)
        {
            float ret = 0;
            ForEachAnimationLayer((animationState, baseLayer) =>
            {
                ret = animationState.length;

                return false;
            }, layer);

            return ret;
        }

        /// <summary>
        /// Time of the first matching base-layer state, or 0 when none matches.
        /// </summary>
        public float GetAnimationTime(AnimLayers layer = Character.AnimLayers.All)
        {
            float ret = 0;
            ForEachAnimationLayer((animationState, baseLayer) =>
            {
                ret = animationState.time;

                return false;
            }, layer);

            return ret;
        }

        /// <summary>
        /// Speed of the first matching base-layer state, or 0 when none matches; 0 here does not
        /// mean a state is paused.
        /// </summary>
        public float GetAnimationSpeed(AnimLayers layer = Character.AnimLayers.All)
        {
            float ret = 0;
            ForEachAnimationLayer((animationState, baseLayer) =>
            {
                ret = animationState.speed;

                return false;
            }, layer);

            return ret;
        }

        /// <summary>
        /// Sets the time on every matching base-layer state, whichever asset it belongs to.
        /// </summary>
        public void SetAnimationTime(float time, AnimLayers layer = AnimLayers.All)
        {
            ForEachAnimationLayer((animationState, baseLayer) =>
            {
                animationState.time = time;
            }, layer);
        }

        /// <summary>
        /// Sets the speed on every matching base-layer state, whichever asset it belongs to.
        /// </summary>
        public void SetAnimationSpeed(float speed, AnimLayers layer = AnimLayers.All)
        {
            ForEachAnimationLayer((animationState, baseLayer) =>
            {
                animationState.speed = speed;
            }, layer);
        }

        public void ForEachAnimationLayer(Action<AnimationState, AnimLayers> action, AnimLayers layer = AnimLayers.All)
        {
            ForEachAnimationLayer((animationState, baseLayer) =>
            {
                action(animationState, baseLayer);

                return true;
            }, layer);
        }

        /// <summary>
        /// Visits each AnimationState whose name ends with ':' plus a base layer name in the mask,
        /// and stops the whole walk when the action returns false. Example: the mask Arms (12)
        /// matches states ending ':LeftArm' and ':RightArm'. Returns at once when there is no
        /// Animation component or no clip.
        /// </summary>
        public void ForEachAnimationLayer(Func<AnimationState, AnimLayers, bool> action, AnimLayers layer = AnimLayers.All)
        {
            var animation = GetComponent<Animation>();

            if (animation == null || animation.GetClipCount() == 0) { return; }

            foreach (AnimationState animState in animation)
            {
                foreach (var p in baseLayers)
                {
                    if (((layer & p.Key) > 0) && (animState.name.EndsWith(":" + p.Value)))
                    {
                        var result = action(animState, p.Key);
                        if (!result) {
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when the container has a clip for targetLayer and the mask includes it. It
        /// then prepares the layer's FSM and callback, registers the clip with its end event once,
        /// and resets the state.
        /// </summary>
        private bool CreateAnimationEvent(AnimationContainer animationContainer, Animation animationComponent, AnimLayers layer, AnimLayers targetLayer, Action<AnimationEvent> callback, SolvavoLoader solvavo)
        {
            if (animationContainer.Clips.ContainsKey(targetLayer) && (layer & targetLayer) > 0)
            {
                string clipName = GetAnimationClipName(solvavo.AssetId, targetLayer);
                AnimationClip clip = animationContainer.Clips[targetLayer];
                AnimationFSM theFSM = null;

                // One FSM is kept per layer and reused; later calls only swap the callback, so the
                // FSM's theObject stays the solvavo that first used this layer.
                if (!AnimationFSMs.ContainsKey(targetLayer))
                {
                    theFSM = ScriptableObject.CreateInstance<AnimationFSM>();
                    AnimationCallbacks[targetLayer] = callback;
                    theFSM.EndAction = (AnimationEvent evt) =>
                    {
                        Action<AnimationEvent> theCallback = null;
                        if (AnimationCallbacks.TryGetValue(targetLayer, out theCallback) && theCallback != null)
                        {
                            theCallback(evt);
                        }
                    };
                    theFSM.theObject = solvavo;
                    AnimationFSMs[targetLayer] = theFSM;
                }
                else
                {
                    AnimationCallbacks[targetLayer] = callback;
                    theFSM = AnimationFSMs[targetLayer];
                }

                // The event time is the container's longest clip length, recorded on first use of
                // each clip name.
                float length = 0f;
                if (!AnimationClipLength.TryGetValue(clipName, out length))
                {
                    AnimationClipLength[clipName] = length = animationContainer.clipLength;
                }

                // The end event is added only when the clip is first registered under this name,
                // so applying again does not stack events. The event calls EndClip on this
                // component, with the layer's FSM as its object.
                if (animationComponent.GetClip(clipName) == null)
                {
                    {
                        var animationEvent = new AnimationEvent();
                        animationEvent.objectReferenceParameter = theFSM;
                        animationEvent.functionName = "EndClip";
                        animationEvent.time = length;
                        clip.AddEvent(animationEvent);
                    }

                    animationComponent.AddClip(clip, clipName);
                }

                AnimationState targetAnimationState = animationComponent[clipName];
                if (targetAnimationState == null)
                {
                    EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, "AnimationState[{0}] not found", clipName);
                    // A missing state is only warned about, and the layer still counts as set up.
                    return true;
                }

                // The state's layer number is the AnimLayers bit, so each body part has its own
                // layer and CrossFade replaces only clips of that part. ClampForever holds the
                // last frame until a callback rewinds or replaces it.
                targetAnimationState.layer = (int)targetLayer;
                targetAnimationState.time = 0;
                targetAnimationState.wrapMode = WrapMode.ClampForever;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the animation like ApplyAnimation, but calls back once, when every layer set up
        /// has ended, with the end events of all of them.
        /// </summary>
        public int ApplyAnimationWithSingleCallback(SolvavoLoader solvavo, AnimLayers layers, Action<IEnumerable<AnimationEvent>> callback)
        {
            // count is assigned when ApplyAnimation returns, before any end event can arrive, and
            // the callback fires when the number of events equals it. Example: UpperBody |
            // LowerBody with both clips present gives count 2, so the callback runs on the second
            // end event. With count 0 it never runs.
            var events = new List<AnimationEvent>();
            int count = 0;
            count = ApplyAnimation(solvavo, layers, e =>
            {
                events.Add(e);
                if (events.Count == count)
                    callback(events);
            });
            return count;
        }

        /// <summary>
        /// Returns how many layers got a clip set up; 0 when the solvavo has no imported animation.
        /// </summary>
        public int ApplyAnimation(SolvavoLoader solvavo, AnimLayers layer, Action<AnimationEvent> callback = null, int ClipIndex = 0)
        {
            // Attaches and shows the item's object, sets up every requested layer that has a clip,
            // then cross-fades those layers in.
            int result = 0;

            // Unlike BindSolvavoToCharacter, a parent node found in neither skeleton leaves the
            // item unattached, though it is still activated.
            if (solvavo.SolvavoGameObject != null && !string.IsNullOrEmpty(solvavo.SolvavoComponent.ParentNode))
            {
                if (this.Head.SolvavoComponent.Bones.ContainsKey(solvavo.SolvavoComponent.ParentNode))
                {
                    solvavo.SolvavoComponent.AttachTo(this.Head.SolvavoComponent, false);
                }
                else if (this.Body.SolvavoComponent.Bones.ContainsKey(solvavo.SolvavoComponent.ParentNode))
                {
                    solvavo.SolvavoComponent.AttachTo(this.Body.SolvavoComponent, false);
                }
                solvavo.SolvavoGameObject.SetActive(true);
            }

            if (!HasAnimationSolvavo(solvavo))
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "ACK!!!!! unable to find the solvavo?!?!");
                return result;
            }

            // ClipIndex must be within the asset's container list, or the indexer throws.
            AnimationContainer animationContainer = AnimationContainers[solvavo.AssetId][ClipIndex];
            Animation animationComponent = GetComponent<Animation>();
            // Recorded on every call, so applying twice leaves two entries.
            this.AppliedAnimation.Add(solvavo.AssetId);

            foreach (var p in baseLayers)
            {
                if (this.CreateAnimationEvent(animationContainer, animationComponent, layer, p.Key, callback, solvavo))
                {
                    result++;
                }
            }

            for (int i = 0; i < TotalOtherAnimationLayers; ++i)
            {
                if (CreateAnimationEvent(animationContainer, animationComponent, layer, (AnimLayers)(BaseOtherAnimationLayer >> i), callback, solvavo))
                {
                    result++;
                }
            }

            // Cross-fades only the clips registered above. With Unity's default StopSameLayer
            // mode, this fades out other states on the same part layer, including other assets'
            // clips.
            foreach (var p in baseLayers)
            {
                var layerBit = layer & p.Key;

                if (layerBit > 0)
                {
                    var clipName = GetAnimationClipName(solvavo.AssetId, p.Key);
                    if (animationComponent.GetClip(clipName) != null)
                    {
                        animationComponent.CrossFade(clipName, this.crossfadetime);
                    }
                }
            }

            for (int i = 0; i < TotalOtherAnimationLayers; ++i)
            {
                AnimLayers animLayer = (AnimLayers)(BaseOtherAnimationLayer >> i);

                var layerBit = layer & animLayer;

                if (layerBit > 0)
                {
                    var clipName = GetAnimationClipName(solvavo.AssetId, animLayer);
                    if (animationComponent.GetClip(clipName) != null)
                    {
                        animationComponent.CrossFade(clipName, this.crossfadetime);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Target of every end event added in CreateAnimationEvent; Unity calls it by name on this
        /// component. It forwards to the FSM's EndAction, which runs the callback currently stored
        /// for that layer. Exceptions are caught and logged so they do not leave the animation
        /// event.
        /// </summary>
        public void EndClip(AnimationEvent theObject)
        {
            try
            {
                AnimationFSM thisObej = theObject.objectReferenceParameter as AnimationFSM;

                if (thisObej != null && thisObej.EndAction != null)
                {
                    thisObej.EndAction(theObject);
                }
                else if (thisObej == null)
                {
                    EvdaFenDebugTrace.TaggedError(this.GetType().Name, "FSM is null!!!!");
                    if (theObject.objectReferenceParameter == null)
                    {
                        EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Reference is null!!!!");
                    }
                    else
                    {
                        EvdaFenDebugTrace.TaggedError(this.GetType().Name, theObject.objectReferenceParameter.GetType().ToString());
                    }
                }
                else
                {
                    EvdaFenDebugTrace.TaggedError(this.GetType().Name, "No call back!!!!!");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

    }
}
