/*
 * Describes one staff job aimed at a furniture item and, optionally, a shopper. It is built
 * through Create and chained Add*Action calls, and it can carry start, success and failure
 * callbacks. It counts unreachable attempts and reports when the task has failed.
 */
using System;

public class StaffTask {

    /// <summary>
    /// Defaults to 0, so Failed is already true until SetMaxUnreachableCount sets a positive limit.
    /// </summary>
    private int _maxUnreachableCount;
    private int _unreachableCount;
    private bool _hasAttachment;

    private Action _start;
    private Action _success;
    private Action _failure;

    private StaffTask(HandleActionType handleActionType, int targetUserFurnitureId, int targetShopperId = 0) {
        HandleActionType = handleActionType;
        TargetUserFurnitureId = targetUserFurnitureId;
        TargetShopperId = targetShopperId;
        _unreachableCount = 0;
    }

    public static StaffTask Create(HandleActionType handleActionType, int targetFurnitureId, int targetShopperId = 0) {
        return new StaffTask(handleActionType, targetFurnitureId, targetShopperId);
    }

    /// <summary>
    /// Each Add call replaces any earlier action of the same kind rather than adding to it.
    /// </summary>
    public StaffTask AddStartAction(Action start) {
        _start = start;
        return this;
    }

    public StaffTask AddSuccessAction(Action success) {
        _success = success;
        return this;
    }

    public StaffTask AddFailureAction(Action failure) {
        _failure = failure;
        return this;
    }

    public void SetMaxUnreachableCount(int maxFailureCount) {
        _maxUnreachableCount = maxFailureCount;
    }

    public void MarkUnreachable() {
        _unreachableCount++;
    }

    public void MarkHasAttachment() {
        _hasAttachment = true;
    }

    /// <summary>
    /// True once an attachment is marked or once unreachable marks reach the limit: with a limit of
    /// 3, the third MarkUnreachable makes it true.
    /// </summary>
    public bool Failed {
        get {
            return _hasAttachment || _unreachableCount >= _maxUnreachableCount;
        }
    }

    public HandleActionType HandleActionType { get; private set; }

    public int TargetUserFurnitureId { get; private set; }

    public int TargetShopperId { get; private set; }

    /// <summary>
    /// Each action is optional; an unset one is skipped.
    /// </summary>
    public void DoStartAction() {
        if (_start != null) {
            _start();
        }
    }

    public void DoSuccessAction() {
        if (_success != null) {
            _success();
        }
    }

    public void DoFailureAction() {
        if (_failure != null) {
            _failure();
        }
    }
}
