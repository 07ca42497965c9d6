/*
 * Drives a character Animator by swapping clips into an AnimatorOverrideController. An Init method
 * picks this object's Animator, adding one if absent, and loads a base controller from Resources.
 * SetPose, DoAction, SetPoseAndDoAction and StartHold then replace named placeholder clips with
 * clips located by AnimationSettings, loading each from Resources or through AssetSolvavoService
 * and caching it in ResourcesClips or LoadedClips. Animation-state callbacks move IsDoingAction
 * and IsFinishingAction through an action's phases. Destroy undoes the setup and releases
 * service-loaded clips; the public methods other than Init return early while no Animator is set.
 */
using AdvancedInspector;
using SellaZo.Services;
using System;
using System.Collections.Generic;
using UnityEngine;
using AnimLayers = EvdaFen.Solvavo.Character.AnimLayers;

/// <summary>
/// Locates one override clip by path and source. The clip name it derives is compared with the clip
/// already in the override slot to decide whether a swap is needed.
/// </summary>
[Serializable]
public struct AnimationSettings
{
    public string Path;
    public AnimationSettingsLoadFrom LoadFrom;

    public string GetAnimationClipName(AnimLayers animLayers)
    {
        if (LoadFrom == AnimationSettingsLoadFrom.Resources)
        {
            // For Resources the clip name is the last path segment, e.g. "Animations/Idle/Wave"
            // gives "Wave"; a path with no '/' gives LastIndexOf -1, so the whole path is
            // returned.
            return Path.Substring(Path.LastIndexOf('/') + 1);
        }
        else
        {
            // Other sources derive the name through the service, which also receives the target
            // layers.
            return AssetSolvavoService.GetAnimationClipNameByPath(Path, animLayers);
        }
    }
}

/// <summary>
/// Swaps clips into an AnimatorOverrideController per avatar. Clips loaded through AssetSolvavoService
/// are tracked so Destroy can release them.
/// </summary>
public class AnimationController : MonoBehaviour
{
    /// <summary>
    /// Pairs the name of a placeholder clip in the base controller with the settings of its
    /// replacement and the layers it targets.
    /// </summary>
    private struct SwapOptions
    {
        public string Original;
        public AnimationSettings OverrideSettings;
        public AnimLayers AnimLayers;

        public SwapOptions(string original, AnimationSettings overrideSettings, AnimLayers animLayers)
        {
            Original = original;
            OverrideSettings = overrideSettings;
            AnimLayers = animLayers;
        }
    }

    [AdvancedInspector.Title(FontStyle.Normal, "Settings")]
    public AssetSolvavoService AssetSolvavoService;   // Set by AvatarRequestService from GameController.Instance, and used here if the avatar animations is stored in the app bundle
    public AnimationSettings BodyAnimation;
    public AnimationSettings HeadAnimation;
    public AnimationSettings ActionBodyAnimation;
    public AnimationSettings ActionHeadAnimation;
    public AnimationSettings HoldAnimation;
    [AdvancedInspector.ReadOnly]
    public List<AnimationClip> LoadedClips = new List<AnimationClip>();    // Loaded animation clips that have been loaded from the file system by the asset service, and must be unloaded in order to clear memory
    [AdvancedInspector.ReadOnly]
    public List<AnimationClip> ResourcesClips = new List<AnimationClip>();  // Loaded animation clips that have been loaded from the Unity resources folder, and hence will not be unloaded to clear memory

    [AdvancedInspector.Title(FontStyle.Normal, "Runtime")]
    [AdvancedInspector.Inspect, AdvancedInspector.ReadOnly]
    public Animator Animator { get; private set; }     
    [AdvancedInspector.Inspect, AdvancedInspector.ReadOnly]
    public RuntimeAnimatorController OriginalAnimatorController { get; private set; }
    [AdvancedInspector.Inspect, AdvancedInspector.ReadOnly]
    public bool IsOwnedAnimator { get; private set; }      // Mainly used for calculating whether to destroy the Animator or not when calling Destroy in this script
    /// <summary>
    /// IsDoingAction and IsFinishingAction track an action: DoAction sets doing,
    /// OnActionStateFinishing moves it to finishing, and OnActionStateExit or StopAction clear
    /// both.
    /// </summary>
    [AdvancedInspector.Inspect, AdvancedInspector.ReadOnly]
    public bool IsDoingAction { get; private set; }
    [AdvancedInspector.Inspect, AdvancedInspector.ReadOnly]
    public bool IsFinishingAction { get; private set; }

    private int[] syncedLayers;

    #region Initialize Methods
    [AdvancedInspector.Inspect]

    public void InitDialogCharacter()
    {
        Animator = GetComponent<Animator>();
        // Records whether the Animator had to be added here, so Destroy removes only one this
        // script created and otherwise restores OriginalAnimatorController.
        IsOwnedAnimator = !Animator;
        if (!Animator)
        {
            Animator = gameObject.AddComponent<Animator>();
        }
        OriginalAnimatorController = Animator.runtimeAnimatorController;
        // The original controller is kept above so Destroy can put it back.
        Animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/DialogAnimatorController");
        syncedLayers = new int[] { 1 }; // Just add the head layer for the present, as it is different from the body
    }

    [AdvancedInspector.Inspect]

    public void InitStaffCharacter()
    {
        Animator = GetComponent<Animator>();
        IsOwnedAnimator = !Animator;
        if (!Animator)
        {
            Animator = gameObject.AddComponent<Animator>();
        }
        OriginalAnimatorController = Animator.runtimeAnimatorController;
        // Same setup as InitDialogCharacter, with the staff controller.
        Animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/StaffAvatarAnimatorController");
        syncedLayers = new int[] { 1 }; // Just add the head layer for the present, as it is different from the body
    }

    [AdvancedInspector.Inspect]

    public void InitCustomerCharacter()
    {
        Animator = GetComponent<Animator>();
        IsOwnedAnimator = !Animator;
        if (!Animator)
        {
            Animator = gameObject.AddComponent<Animator>();
        }
        OriginalAnimatorController = Animator.runtimeAnimatorController;
        // Same setup again, with the customer controller.
        Animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/AvatarAnimatorController");
        syncedLayers = new int[] { 1 }; // Just add the head layer for the present, as it is different from the body
    }
    #endregion

    [AdvancedInspector.Inspect]
    public void Destroy()
    {
        if (Animator)
        {
            // Any override controller on the Animator, such as one made by
            // GetAnimatorOverrideController, is destroyed before the Animator is removed or
            // restored.
            AnimatorOverrideController animatorOverrideController = Animator.runtimeAnimatorController as AnimatorOverrideController;
            if (animatorOverrideController)
            {
                DestroyImmediate(animatorOverrideController);
            }
            if (IsOwnedAnimator)
            {
                DestroyImmediate(Animator);
            }
            else
            {
                // If it is an external animator, we reset what we have changed, and leave as it was found
                Animator.runtimeAnimatorController = OriginalAnimatorController;
            }
        }
        IsOwnedAnimator = false;
        IsDoingAction = false;
        IsFinishingAction = false;

        // Service-loaded clips are handed back one by one; Resources clips are only forgotten, not
        // released.
        for (int i = 0; i < LoadedClips.Count; i++)
        {
            AssetSolvavoService.ReleaseAnimationClip(LoadedClips[i]);
        }
        LoadedClips.Clear();

        ResourcesClips.Clear();
    }

    [AdvancedInspector.Inspect]
    public void SetPose()
    {
        if (!Animator)
        {
            return;
        }

        // Swaps only the idle clips and plays no state.
        SwapAnimations(Animator,
           new SwapOptions("IdleBody", BodyAnimation, AnimLayers.ExceptHead), 
            new SwapOptions("IdleHead", HeadAnimation, AnimLayers.Head)
            );
    }

    [AdvancedInspector.Inspect]
    public void DoAction()
    {
        if (!Animator)
        {
            return;
        }
        // Flags are set before swapping so OnActionStateFinishing sees an action in progress.
        IsDoingAction = true;
        IsFinishingAction = false;

        SwapAnimations(Animator,
           new SwapOptions("ActionBody", ActionBodyAnimation, AnimLayers.ExceptHead),
            new SwapOptions("ActionHead", ActionHeadAnimation, AnimLayers.Head));

        // Played after the swap so the Action state uses the new action clips.
        Animator.Play("Action");
    }

    [AdvancedInspector.Inspect]
    public void StopAction()
    {
        // Returns early when no action is flagged, so an action already in its finishing phase,
        // where IsDoingAction is false, is left to play out.
        if (!IsDoingAction)
        {
            return;
        }
        IsDoingAction = false;
        IsFinishingAction = false;

        // Flags are cleared even when no Animator exists.
        if (!Animator)
        {
            return;
        }

        Animator.Play("Pose");

    
    }

    [AdvancedInspector.Inspect]
    public void SetPoseAndDoAction()
    {
        if (!Animator)
        {
            return;
        }
        IsDoingAction = true;
        IsFinishingAction = false;

        // Action and idle clips go in through one ApplyOverrides call, so the new pose is already
        // in place when the action ends.
        SwapAnimations(Animator,
           new SwapOptions("ActionBody", ActionBodyAnimation, AnimLayers.ExceptHead),
            new SwapOptions("ActionHead", ActionHeadAnimation, AnimLayers.Head),
            new SwapOptions("IdleBody", BodyAnimation, AnimLayers.ExceptHead),
            new SwapOptions("IdleHead", HeadAnimation, AnimLayers.Head)
            );

        Animator.Play("Action");
    }

    [AdvancedInspector.Inspect]
    public void StartHold()
    {
        if (!Animator)
        {
            return;
        }

        // Hold replaces a clip across all layers.
        SwapAnimations(Animator, new SwapOptions("Hold", HoldAnimation, AnimLayers.All));
        // StopHold clears this bool but leaves the hold clip in place.
        Animator.SetBool("Hold", true);
    }

    [AdvancedInspector.Inspect]
    public void StopHold()
    {
        if (!Animator)
        {
            return;
        }
        Animator.SetBool("Hold", false);
    }

    // We don't use transition exit to prevent unstable behaviour when multiple animations are playing at once
    public void OnActionStateFinishing()
    {
        // Moves only from doing to finishing; repeated calls, or calls with no action running,
        // change nothing.
        if (IsDoingAction && !IsFinishingAction)
        {
            IsDoingAction = false;
            IsFinishingAction = true;
        }
    }

    public void OnActionStateExit()
    {
        // Clears both flags whatever phase the action was in.
        IsDoingAction = false;
        IsFinishingAction = false;
    }

    private void SwapAnimations(Animator animator, params SwapOptions[] swapOptions)
    {
        if (swapOptions == null || swapOptions.Length == 0)
        {
            return;
        }

        // Ensures the Animator runs an override controller before its slots are read.
        AnimatorOverrideController animatorOverrideController = GetAnimatorOverrideController(animator);

        // Check if it is necessary to make the swap
        bool swapIsNecessary = false;
        bool[] necessarySwaps = new bool[swapOptions.Length];
        string[] animationClipNames = new string[swapOptions.Length];

        for (int i = 0; i < swapOptions.Length; i++)
        {
            // An empty path leaves necessarySwaps[i] false, so that slot keeps its current clip.
            if (string.IsNullOrEmpty(swapOptions[i].OverrideSettings.Path))
            {
                continue;
            }
            animationClipNames[i] = swapOptions[i].OverrideSettings.GetAnimationClipName(swapOptions[i].AnimLayers);
            // A swap is needed when the clip now in slot Original has a different name; e.g. slot
            // IdleBody already holding "Wave" with settings naming "Wave" skips loading entirely.
            necessarySwaps[i] = animatorOverrideController[swapOptions[i].Original].name != animationClipNames[i];
            if (!swapIsNecessary && necessarySwaps[i])
            {
                swapIsNecessary = true;
            }
        }

        if (!swapIsNecessary)
        {
            // No substitutions needed
            return;
        }

        // Reads all current override pairs, edits only the ones needing a swap, and writes them
        // back in a single ApplyOverrides.
        List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(animatorOverrideController.overridesCount);
        animatorOverrideController.GetOverrides(overrides);

        for (int i = 0; i < swapOptions.Length; i++)
        {
            if (!necessarySwaps[i])
            {
                continue;
            }

            // A null result from GetAnimationClip is written into the pair as is.
            AnimationClip animationClip = GetAnimationClip(animationClipNames[i], swapOptions[i]);

            // Apply the new animation
            int overrideIndex = overrides.FindIndex(x => x.Key.name == swapOptions[i].Original);
            // The pair is found by its base clip's name, Original, and keeps that key while its
            // value becomes the new clip.
            overrides[overrideIndex] = new KeyValuePair<AnimationClip, AnimationClip>(overrides[overrideIndex].Key, animationClip);
        }

        animatorOverrideController.ApplyOverrides(overrides);
    }

    /// <summary>
    /// Looks in the cache for the clip's source by name first, and loads and caches only on a miss,
    /// so each clip loads once until Destroy clears the lists.
    /// </summary>
    private AnimationClip GetAnimationClip(string animationClipNameToUse, SwapOptions options)
    {
        AnimationClip animationClip = null;

        // Check if there's a pre-loaded version
        if (options.OverrideSettings.LoadFrom == AnimationSettingsLoadFrom.Resources)
        {
            animationClip = FindAnimationClipByName(ResourcesClips, animationClipNameToUse);
            if (!animationClip)
            {
                animationClip = Resources.Load<AnimationClip>(options.OverrideSettings.Path);
                if (animationClip)
                {
                    // Cache this loaded AnimationClip so we don't load it again next time
                    ResourcesClips.Add(animationClip);
                }
            }
        }
        else
        {
            animationClip = FindAnimationClipByName(LoadedClips, animationClipNameToUse);
            if (!animationClip)
            {
                // When the service reports a missing file, the callback asks the bundle update
                // service to download it; this call still returns whatever the service returned,
                // and only non-null clips are cached.
                animationClip = AssetSolvavoService.GetAnimationClip(options.OverrideSettings.Path, options.AnimLayers, mecanimAnimation: true, exceptionCallback: fileName =>
                 {
                     GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(fileName);
                 });

                if (animationClip)
                {
                    LoadedClips.Add(animationClip);
                }
            }
        }

        return animationClip;
    }

    /// <summary>
    /// Linear search by clip name; the first match wins and null means none.
    /// </summary>
    private AnimationClip FindAnimationClipByName(List<AnimationClip> animationsClips, string animationClipNameToUse)
    {
        for (int i = 0; i < animationsClips.Count; i++)
        {
            if (animationClipNameToUse == animationsClips[i].name)
            {
                return animationsClips[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Reuses an override controller already on the Animator or wraps the current controller in a
    /// new one, named e.g. "AvatarAnimatorController (Instance)", and installs it so later calls
    /// reuse it.
    /// </summary>
    private AnimatorOverrideController GetAnimatorOverrideController(Animator animator)
    {
        RuntimeAnimatorController originalRuntimeAnimatorController = animator.runtimeAnimatorController;
        AnimatorOverrideController animatorOverrideController = originalRuntimeAnimatorController as AnimatorOverrideController;

        // Create our own animator override controller if one doesn't already exist on the animator
        if (!animatorOverrideController)
        {
            animatorOverrideController = new AnimatorOverrideController();
            animatorOverrideController.name = string.Format("{0} (Instance)", originalRuntimeAnimatorController.name);
            animatorOverrideController.runtimeAnimatorController = originalRuntimeAnimatorController;
            animator.runtimeAnimatorController = animatorOverrideController;
        }

        return animatorOverrideController;
    }
}
