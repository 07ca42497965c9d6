/*
 * Plays the customer's visit to its target furniture. When the character model flags NeedAssist,
 * the customer first holds in a waiting loop. For NeedAssist, Start records a failed assist at the
 * current game time and queues the waiting animation. Execute keeps re-queuing that animation
 * during one of two windows, 18 seconds of needing assist or 60 seconds of waiting for staff, and
 * each window is stretched by the time the character was stopped. A Sync signal, or the end of the
 * window, restores auto pose. The remaining animation is then played out, and the model's
 * VisitFurniture decides the result.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class VisitNextFurnitureAction : RAINAction
{
    // Static variables
    static float needAssistTimer = 18.0f;     // Wait time for the NeedAssist animation to finish
    static float waitAssistTimer = 60.0f;     // Max wait time for staff finishing the assist

    // Member variables
    private AI _ai;     // To know if agent is changed in Start()
    private CustomerModule _customerModule;
    private CharacterModule _characterModule;
    private AnimationModule _animationModule;

    /// <summary>
    /// Each of these three one-shot flags lets its block run only on the first tick of a phase, so
    /// a start time is captured once rather than every tick.
    /// </summary>
    private bool firstNeedAssist;
    private bool firstWaitAssist;
    private bool firstOnNormalLeave;
    /// <summary>
    /// resetAutoToPose asks the next pass of the pose step to re-enable auto pose. That step clears
    /// it again.
    /// </summary>
    private bool resetAutoToPose;
    private bool firstResetAutoToPose;
    /// <summary>
    /// readyToEnd is set by Sync and keeps the need-assist window from re-queuing waiting
    /// animations afterwards.
    /// </summary>
    private bool readyToEnd;
    /// <summary>
    /// The timers hold Time.time seconds. timeStoped is added to the window length, so time spent
    /// stopped does not count against the wait.
    /// </summary>
    private float startNeedAssistTimer;
    private float startWaitAssistTimer;
    private float startStopTimer;
    private float timeStoped;

    public VisitNextFurnitureAction()
    {
    }
    
    public override void Start(AI ai)
    {
        base.Start(ai);
        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
            _characterModule = new CharacterModule(ai);
            _animationModule = new AnimationModule(ai, _customerModule);            
        }
        // Auto pose is off at every Start. Execute turns it back on when waiting ends, or on every
        // tick when NeedAssist is false.
        _animationModule.SetAutoActionToPose(false);

        // OverConfidence & OverShy
        if (_characterModule.AIModel.NeedAssist)
        {
            _customerModule.AIModel.RequestAssist = true;
            if (_characterModule.AIModel.AssistTask)
            {
                // An assist task and a plain assist are recorded in separate fields, both marked
                // unsuccessful and stamped with the game time.
                GameController.Instance.CharacterService.LastAssistTaskSuccessful = false;
                GameController.Instance.CharacterService.LastAssistTaskTime = GameController.Instance.UserDataService.GameTime;
            }
            else
            {
                GameController.Instance.CharacterService.LastAssistSuccessful = false;
                GameController.Instance.CharacterService.LastAssistTime = GameController.Instance.UserDataService.GameTime;
            }

            // Cleared here so Execute reacts only to a re-enter signalled after this Start.
            _characterModule.AIModel.OnNormalEnterAgain = false;
            _animationModule.AnimateAndWait("ShopperWaiting", null, null, null);
            firstNeedAssist = true;
            firstWaitAssist = true;
            firstOnNormalLeave = true;
            resetAutoToPose = false;
            readyToEnd = false;
        }
    }
    
    public override ActionResult Execute(AI ai)
    {
        float now = Time.time;
        // OverConfidence & OverShy
        if (_characterModule.AIModel.NeedAssist)
        {
            // On the first tick of a need-assist run, the 18 second window starts from now and any
            // stopped time is discarded.
            if (firstNeedAssist)
            {
                firstNeedAssist = false;
                firstWaitAssist = true;
                startNeedAssistTimer = now;
                timeStoped = 0;
                firstResetAutoToPose = true;
            }

            // When the character is enabled again, the disabled span becomes timeStoped. For
            // example, disabled at 100 and re-entered at 112 gives 12 seconds added to the window.
            // OnDisableTime is zeroed so the same span is not counted twice.
            if(_characterModule.AIModel.OnNormalEnterAgain)
            {
                firstOnNormalLeave = true;
                _characterModule.AIModel.OnNormalEnterAgain = false;
                if (_characterModule.AIModel.OnDisableTime > 0)
                {
                    timeStoped = now - _characterModule.AIModel.OnDisableTime;
                    _characterModule.AIModel.OnDisableTime = 0;
                }
            }

            // While OnNormalLeave holds, timeStoped grows every tick, measured from the first tick
            // of the leave.
            if(_characterModule.AIModel.OnNormalLeave)
            {
                if(firstOnNormalLeave)
                {
                    startStopTimer = now;
                    firstOnNormalLeave = false;
                }
                timeStoped = now - startStopTimer;
            }
                
            if (_characterModule.AIModel.WaitForAssist)
            {
                // Entering the staff wait starts the 60 second window and discards earlier stopped
                // time.
                if (firstWaitAssist)
                {
                    firstWaitAssist = false;
                    startWaitAssistTimer = now;
                    timeStoped = 0;
                    firstResetAutoToPose = true;
                }
            }

            // Show animation
            if (GameController.Instance.CharacterService.CheckIconEnabled &&
                !_animationModule.IsDoingAction() && _animationModule.GetAnimationQueueCount() == 0 &&
                !_animationModule.IsCurrentTaskExist())
            {
                _animationModule.AnimateAndWait("ShopperWaiting", null, null, null);
            }

            // NeedAssist Sync or sync
            if (_characterModule.AIModel.Sync)
            {
                _characterModule.AIModel.WaitForAssist = false;
                _animationModule.DisposeAnimation();
                _animationModule.AnimateAndWait("ShopperDiscussThenBye", null, null, null);
                _characterModule.AIModel.Sync = false;
                GameController.Instance.CharacterService.CheckIconEnabled = false;
                resetAutoToPose = true;
                readyToEnd = true;
            }

            if (_characterModule.AIModel.WaitForAssist)
            {
                // Example: the wait started at 50 and timeStoped is 5, so the customer stays in
                // this window until now reaches 115. RUNNING is returned here only when a new
                // waiting animation was queued. Otherwise control falls through to PlayAnimation
                // below.
                if (now - startWaitAssistTimer < waitAssistTimer + timeStoped)
                {
                    if (!_animationModule.IsDoingAction() && _animationModule.GetAnimationQueueCount() == 0)
                    {
                        _animationModule.AnimateAndWait("ShopperWaiting", null, null, null);
                        return ActionResult.RUNNING;
                    }
                }
                else
                {
                    // After the window expires, pose is reset only once per window, because
                    // firstResetAutoToPose is re-armed only when a window starts.
                    if(firstResetAutoToPose)
                    {
                        firstResetAutoToPose = false;
                        resetAutoToPose = true;
                    }
                }
            }
            else
            {
                // The need-assist window applies only if Sync has not ended the wait and the check
                // icon is not showing.
                if (!readyToEnd && !GameController.Instance.CharacterService.CheckIconEnabled)
                {
                    if (now - startNeedAssistTimer < needAssistTimer + timeStoped)
                    {
                        if (!_animationModule.IsDoingAction() && _animationModule.GetAnimationQueueCount() == 0)
                        {
                            _animationModule.AnimateAndWait("ShopperWaiting", null, null, null);
                            return ActionResult.RUNNING;
                        }
                    }
                    else
                    {
                        if (firstResetAutoToPose)
                        {
                            firstResetAutoToPose = false;
                            resetAutoToPose = true;
                        }
                    }
                }
            }
        }

        // Play animation
        if (resetAutoToPose || !_characterModule.AIModel.NeedAssist)
        {
            _animationModule.SetAutoActionToPose(true);
            resetAutoToPose = false;
            _animationModule.PlayPose();
        }
            
        // The visit is attempted only after the animation stops running. A false result from
        // VisitFurniture fails the action.
        ActionResult animationResult = _animationModule.PlayAnimation();
        if (animationResult == ActionResult.RUNNING)
        {
            return animationResult;
        }
        if (!_customerModule.AIModel.VisitFurniture())
        {
            return ActionResult.FAILURE;
        }
        return ActionResult.SUCCESS;
    }

    public override void Stop(AI ai)
    {
        // Disposing here keeps animations queued by this action from carrying over into the next
        // node.
        _animationModule.DisposeAnimation();
        base.Stop(ai);
    }
}
