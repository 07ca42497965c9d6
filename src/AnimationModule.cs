/*
 * Sequences a character's animations and side effects as a first-in, first-out queue of tasks that
 * a RAIN behaviour action drives by calling PlayAnimation each tick. Public methods such as
 * AnimateAndWait, AddInterval or EquipProps only enqueue an AnimationTask, and nothing happens
 * until PlayAnimation dequeues it, runs its init step once, then polls its execute step until that
 * returns true. Animation calls go to an AnimationController found under the AI body when one
 * exists, and otherwise fall back to the RAIN animator's named states. DisposeAnimation stops the
 * running animation and drops queued tasks, while equipment and spawning are handed to
 * CharacterModule.
 */
using RAIN.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using SellaZo.Models.DB;
using EvdaFen;
using EvdaFen.Solvavo;
using SellaZo.Services;

public class AnimationModule {
    /// <summary>
    /// One queued step: an optional init action run once, an execute predicate polled until it
    /// returns true, and an optional dispose action used only when the module is disposed mid-task.
    /// </summary>
    private class AnimationTask {
        public Action _initAction = null;
        public Func<bool> _executeAction = null;
        public Action _disposeAction = null;

        private bool _inited = false;

        public AnimationTask() {

        }

        /// <summary>
        /// Runs the init action on the first call rather than at enqueue, so values like start
        /// times are taken when the task actually begins; the returned execute result of true means
        /// the task is finished.
        /// </summary>
        public bool Execute() {
            if (!_inited) {
                _inited = true;
                if (_initAction != null) {
                    _initAction();
                }
            }
            return _executeAction();
        }

        public void Dispose() {
            if (_disposeAction != null) {
                _disposeAction();
            }
        }
    }

    private AI _ai = null;
    private CharacterModule _characterModule = null;
    private RAIN.Motion.CharacterMotor _characterMotor = null;
    /// <summary>
    /// Pending tasks in call order; only PlayAnimation dequeues them.
    /// </summary>
    private Queue<AnimationTask> _animationTasks = null;
    /// <summary>
    /// Task currently being polled; it is null between tasks, which is what lets PlayAnimation pull
    /// the next one.
    /// </summary>
    private AnimationTask _currentAnimationTask = null;
    private AnimationController _animationController;

    public AnimationModule(AI ai, CharacterModule characterModule) {
        _ai = ai;
        _characterModule = characterModule;
        _characterMotor = _ai.Motor as RAIN.Motion.CharacterMotor;
        _animationTasks = new Queue<AnimationTask>();
        // May be null when the body has no controller; the helpers test it with Unity's object
        // truth check and use the RAIN animator instead.
        _animationController = _ai.Body.GetComponentInChildren<AnimationController>();
    }

    #region Public functions

    public CharacterModule CharacterModule {
        get { return _characterModule; }
    }

    public bool IsCurrentTaskExist() {
        return _currentAnimationTask != null;
    }

    public int GetAnimationQueueCount() {
        if (_animationTasks != null) {
            return _animationTasks.Count;
        }

        return 0;
    }

    /// <summary>
    /// Drops pending tasks only; the current task keeps running until it finishes.
    /// </summary>
    public void ClearAnimationQueue() {
        _animationTasks.Clear();
    }

    /// <summary>
    /// Advances at most one task per call and returns SUCCESS only when no task is current and the
    /// queue is empty, so a queue of two instant tasks yields RUNNING, RUNNING, then SUCCESS on the
    /// third call.
    /// </summary>
    public RAIN.Action.RAINAction.ActionResult PlayAnimation() {
        if (_currentAnimationTask == null) {
            if (_animationTasks.Count == 0) {
                return RAIN.Action.RAINAction.ActionResult.SUCCESS;
            }

            _currentAnimationTask = _animationTasks.Dequeue();
        }

        bool isFinished = _currentAnimationTask.Execute();
        if (isFinished) {
            _currentAnimationTask = null;
        }

        return RAIN.Action.RAINAction.ActionResult.RUNNING;
    }

    /// <summary>
    /// Runs the current task's dispose action, which for animation tasks stops the clip if it is
    /// still playing, then empties the queue.
    /// </summary>
    public void DisposeAnimation() {
        if (_currentAnimationTask != null) {
            _currentAnimationTask.Dispose();
        }

        _animationTasks.Clear();
    }

    /// <summary>
    /// Enqueues a task that starts animationName and finishes once the action is no longer playing;
    /// AnimateAndWait builds the same task. Supplying both head and body names also sets the idle
    /// pose around the action, and initActionCallBack receives animationName right after the start.
    /// </summary>
    public void AnimateAndWaitForExitingState(string animationName, string headAnimationName = null, string bodyAnimationName = null,
        Action<string> initActionCallBack = null)
    {
        if (string.IsNullOrEmpty(animationName)) {
            return;
        }
        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            if (headAnimationName != null && bodyAnimationName != null) {
                _DoActionAndPlayIdleAnimation(animationName, headAnimationName, bodyAnimationName);
            } else {
                _DoAction(animationName);
            }
            if (initActionCallBack != null) {
                initActionCallBack(animationName);
            }
        };
        // Polled each tick; with a controller this reads its general doing-action flag rather than
        // checking the named clip.
        task._executeAction = () => {
            return !_IsDoingAction(animationName);
        };
        // Stops only if still playing, so disposing after natural completion does nothing.
        task._disposeAction = () => {
            if (_IsDoingAction(animationName)) {
                _StopAction(animationName);
            }
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Same start, wait and stop behaviour as AnimateAndWaitForExitingState; a null or empty name
    /// enqueues nothing.
    /// </summary>
    public void AnimateAndWait(string animationName, string headAnimationName = null, string bodyAnimationName = null,
        Action<string> initActionCallBack = null)
    {
        if (string.IsNullOrEmpty(animationName)) {
            return;
        }
        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            if (headAnimationName != null && bodyAnimationName != null) {
                _DoActionAndPlayIdleAnimation(animationName, headAnimationName, bodyAnimationName);
            } else {
                _DoAction(animationName);
            }
            if (initActionCallBack != null) {
                initActionCallBack(animationName);
            }
        };
        task._executeAction = () => {
            return !_IsDoingAction(animationName);
        };
        task._disposeAction = () => {
            if (_IsDoingAction(animationName)) {
                _StopAction(animationName);
            }
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Starts the action and equips the named animation props together in init, then waits for the
    /// action to stop; an empty value in either argument enqueues nothing.
    /// </summary>
    public void AnimateAndEquipPropsAndWait(string animationName, string propName) {
        if (string.IsNullOrEmpty(animationName)) {
            return;
        }
        if (string.IsNullOrEmpty(propName)) {
            return;
        }
        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            _DoAction(animationName);
            _characterModule.EquipAnimationProps(propName);
        };
        task._executeAction = () => {
            return !_IsDoingAction(animationName);
        };
        task._disposeAction = () => {
            if (_IsDoingAction(animationName)) {
                _StopAction(animationName);
            }
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Pickup step driven by productBehaviour: the animation, props and spawn parts each run only
    /// when configured, and the task waits only if a pickup animation was started.
    /// </summary>
    public void AnimateAndEquipAndWait(Product product, ProductBehaviour productBehaviour) {
        if (product == null) {
            return;
        }
        if (productBehaviour == null) {
            return;
        }
        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            if (productBehaviour.PickUpAnimation != null) {
                _DoAction(productBehaviour.PickUpAnimation);
            }
            if (productBehaviour.PickUpEquipProps != null) {
                _characterModule.EquipAnimationProps(productBehaviour.PickUpEquipProps);
            }
            if (productBehaviour.IsSpawnProduct || productBehaviour.IsSpawnProps) {
                _SpawnProduct(product, productBehaviour);
            }
        };
        // With no PickUpAnimation the task is done on its first poll.
        task._executeAction = () => {
            return productBehaviour.PickUpAnimation == null || !_IsDoingAction(productBehaviour.PickUpAnimation);
        };
        task._disposeAction = () => {
            if (productBehaviour.PickUpAnimation != null) {
                if (_IsDoingAction(productBehaviour.PickUpAnimation)) {
                    _StopAction(productBehaviour.PickUpAnimation);
                }
            }
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Queued so the Animator bool changes in order with other tasks; it completes immediately and
    /// does nothing without a controller.
    /// </summary>
    public void SetAutoActionToPose(bool value) {
        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            if (_animationController) {
                _animationController.Animator.SetBool("AutoActionToPose", value);
            }
        };
        task._executeAction = () => {
            return true;
        };
        task._disposeAction = () => {
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Loads the same clip path for head and body, so "Wave" becomes Animations/Mecanim/Wave for
    /// both, then triggers the action; without a controller it starts the RAIN state of that name.
    /// </summary>
    private void _DoAction(string animationName) {
        if (_animationController) {
            _animationController.ActionBodyAnimation = new AnimationSettings() {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + animationName
            };
            _animationController.ActionHeadAnimation = new AnimationSettings() {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + animationName
            };
            _animationController.DoAction();
        } else {
            _ai.Animator.StartState(animationName);
        }
    }

    /// <summary>
    /// Like _DoAction but also loads base head and body clips from their own names, then triggers
    /// pose and action together through SetPoseAndDoAction; the fallback ignores the head and body
    /// names.
    /// </summary>
    private void _DoActionAndPlayIdleAnimation(string animationName, string headAnimationName, string bodyAnimationName) {
        if (_animationController) {
            _animationController.ActionBodyAnimation = new AnimationSettings() {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + animationName
            };
            _animationController.ActionHeadAnimation = new AnimationSettings() {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + animationName
            };
            _animationController.BodyAnimation = new AnimationSettings() {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + bodyAnimationName
            };
            _animationController.HeadAnimation = new AnimationSettings() {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + headAnimationName
            };
            _animationController.SetPoseAndDoAction();
        }
        else {
            _ai.Animator.StartState(animationName);
        }
    }

    /// <summary>
    /// The name matters only on the fallback path.
    /// </summary>
    private bool _IsDoingAction(string animationName) {
        if (_animationController) {
            return _animationController.IsDoingAction;
        }
        return _ai.Animator.IsStatePlaying(animationName);
    }

    /// <summary>
    /// False when there is no controller, even if a RAIN state is playing.
    /// </summary>
    public bool IsDoingAction() {
        return _animationController && _animationController.IsDoingAction;
    }

    public bool IsFinishingAction() {
        return _animationController && _animationController.IsFinishingAction;
    }

    private bool _IsFinishingAction(string animationName) {
        if (_animationController) {
            return _animationController.IsFinishingAction;
        }
        return !_ai.Animator.IsStatePlaying(animationName);
    }

    /// <summary>
    /// The controller stop takes no name, so it ends whatever action is running.
    /// </summary>
    private void _StopAction(string animationName) {
        if (_animationController) {
            _animationController.StopAction();
        }
        else {
            _ai.Animator.StopState(animationName);
        }
    }

    /// <summary>
    /// Instant task that jumps to the pose state; it has no dispose action, which
    /// AnimationTask.Dispose tolerates.
    /// </summary>
    public void PlayPose() {
        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            _PlayPose();
        };
        task._executeAction = () => {
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// The controller path plays the Animator state "Pose", while the fallback starts the RAIN
    /// state "Idle".
    /// </summary>
    private void _PlayPose() {
        if (_animationController) {
            _animationController.Animator.Play("Pose");
        }
        else {
            _ai.Animator.StartState("Idle");
        }
    }

    /// <summary>
    /// Product spawning wins over props: the props branch runs only when the product test fails,
    /// for example IsSpawnProduct true but ItemId 0. Position and rotation add the product's own
    /// values to the behaviour's offsets, so Offset (0,0.1,0) plus SpawnOffset (0,0,0.2) gives
    /// (0,0.1,0.2) under the locator.
    /// </summary>
    private void _SpawnProduct(Product product, ProductBehaviour productBehaviour) {
        if (productBehaviour.IsSpawnProduct && product.ItemId > 0) {
            Transform spawnTarget = _characterModule.GetLocator(productBehaviour.SpawnLocator);
            Item item = GameController.Instance.UserDataService.GetItem(product.ItemId);
            string templateSolvavoFilename = item.TemplatePackageFileName;
            string textureSolvavoFilename = item.SolvavoFileName;
            _characterModule.SpawnBakedProduct(templateSolvavoFilename, textureSolvavoFilename, spawnTarget, product.Offset + productBehaviour.SpawnOffset, product.Rotation + productBehaviour.SpawnRotationOffset, productBehaviour.SpawnScale);
        }
        else if (productBehaviour.IsSpawnProps && product.PropsId > 0 && !string.IsNullOrEmpty(productBehaviour.SpawnPropsType)) {
            Transform spawnTarget = _characterModule.GetLocator(productBehaviour.SpawnLocator);
            Props props = GameController.Instance.UserDataService.GetProps(product.PropsId);
            string propBundleName = null;
            string propResourcePath = null;
            // Fills the bundle name and resource path by ref; spawning is skipped unless both come
            // back non-null.
            props.GetPropsOfType(productBehaviour.SpawnPropsType, ref propBundleName, ref propResourcePath);
            if (propBundleName != null && propResourcePath != null) {
                _characterModule.SpawnPropsProduct(propBundleName, propResourcePath, spawnTarget, product.Offset + productBehaviour.SpawnOffset, product.Rotation + productBehaviour.SpawnRotationOffset, productBehaviour.SpawnScale);
            }
        }
    }

    /// <summary>
    /// The work sits in the execute step, which returns true, so it runs once on the first poll.
    /// </summary>
    public void StartHolding(string animationName) {
        if (string.IsNullOrEmpty(animationName)) {
            return;
        }
        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            if (_animationController) {
                _animationController.HoldAnimation = new AnimationSettings() {
                    LoadFrom = AnimationSettingsLoadFrom.Resources,
                    Path = "Animations/Mecanim/" + animationName
                };
                _animationController.StartHold();
            }
            else {
                _ai.Animator.StartState(animationName);
            }
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Stops any hold on the controller; the name is used only by the fallback.
    /// </summary>
    public void StopHolding(string animationName) {
        if (string.IsNullOrEmpty(animationName)) {
            return;
        }
        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            if (_animationController) {
                _animationController.StopHold();
            }
            else {
                _ai.Animator.StopState(animationName);
            }
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Looks up the item when the task runs, not when it is queued, then equips it through
    /// CharacterModule; productBehaviour is only null-checked.
    /// </summary>
    public void EquipItem(Product product, ProductBehaviour productBehaviour) {
        if (product == null || productBehaviour == null) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            Item item = GameController.Instance.UserDataService.GetItem(product.ItemId);
            _characterModule.EquipItem(item);
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    public void UnequipItem(Product product, ProductBehaviour productBehaviour) {
        if (product == null || productBehaviour == null) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            Item item = GameController.Instance.UserDataService.GetItem(product.ItemId);
            _characterModule.UnequipItem(item);
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Skipped when the behaviour spawns neither product nor props; _SpawnProduct still applies its
    /// id and type checks when the task runs.
    /// </summary>
    public void SpawnProduct(Product product, ProductBehaviour productBehaviour) {
        if (product == null || productBehaviour == null || (!productBehaviour.IsSpawnProduct && !productBehaviour.IsSpawnProps)) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            _SpawnProduct(product, productBehaviour);
        };
        task._executeAction = () => {
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Mirrors _SpawnProduct's branch choice, removing whatever hangs under the same locator
    /// instead of spawning.
    /// </summary>
    public void DespawnProduct(Product product, ProductBehaviour productBehaviour) {
        if (product == null || productBehaviour == null || (!productBehaviour.IsSpawnProduct && !productBehaviour.IsSpawnProps)) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._initAction = () => {
            if (productBehaviour.IsSpawnProduct && product.ItemId > 0) {
                Transform spawnTarget = _characterModule.GetLocator(productBehaviour.SpawnLocator);
                _characterModule.DespawnBakedProduct(spawnTarget);
            }
            else if (productBehaviour.IsSpawnProps && product.PropsId > 0 && !string.IsNullOrEmpty(productBehaviour.SpawnPropsType)) {
                Transform spawnTarget = _characterModule.GetLocator(productBehaviour.SpawnLocator);
                _characterModule.DespawnPropsProduct(spawnTarget);

            }
        };
        task._executeAction = () => {
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Instant task; unlike AnimateAndEquipPropsAndWait it plays no animation.
    /// </summary>
    public void EquipProps(string propName) {
        if (string.IsNullOrEmpty(propName)) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            _characterModule.EquipAnimationProps(propName);
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    public void UnequipProps(string propName) {
        if (string.IsNullOrEmpty(propName)) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            _characterModule.UnequipAnimationProps(propName);
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Instant task that clears every animation prop, baked product and props product through
    /// CharacterModule.
    /// </summary>
    public void UnequipAll() {
        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            _characterModule.ClearAllPropsAndBakedProducts();
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Lets callers run code at a fixed point in the sequence, after all earlier tasks finish; null
    /// callbacks are ignored.
    /// </summary>
    public void AddCallback(Action callback) {
        if (callback == null) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            callback();
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Waits time seconds measured from when the task starts, not when it was queued. With time 1.5
    /// reached at Time.time 10, endTime is 11.5 and the task finishes on the first poll at or after
    /// 11.5; zero or negative time finishes on the first poll.
    /// </summary>
    public void AddInterval(float time) {
        AnimationTask task = new AnimationTask();
        // Captured by both lambdas, so each interval task keeps its own end time.
        float endTime = 0;
        task._initAction = () => {
            endTime = Time.time + time;
        };
        task._executeAction = () => {
            return endTime <= Time.time;
        };
        _animationTasks.Enqueue(task);
    }

    /// <summary>
    /// Plays the effect, passing false as the second argument, when the task is reached.
    /// </summary>
    public void PlaySound(string soundName) {
        if (string.IsNullOrEmpty(soundName)) {
            return;
        }

        AnimationTask task = new AnimationTask();
        task._executeAction = () => {
            GameController.Instance.SoundService.PlaySoundEffect(soundName, false);
            return true;
        };
        _animationTasks.Enqueue(task);
    }

    #endregion
}
