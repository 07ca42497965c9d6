/*
 * Presents one task as a list row. The constructor stores the task, the callback and an optional
 * prerequisite check, then places the icon name in the texture or image slot. It flags occasion
 * icons and calls Update to work out the button state, progress text, lock state, button label and
 * target boutique name. Update can be called again to refresh from the task, and it ends by
 * setting UpdateContent, which raises a notification. The select and skip commands pass the task
 * to the same callback and do nothing while the row is locked.
 */
using System;
using SellaZo.Services;
using UnityEngine;

public class TaskElementViewModel : BaseViewModel
{
    private OmgTask _task;
    public OmgTask Task
    {
        get { return _task; }
    }
    /// <summary>
    /// Receives the task, with true for a gem skip and false for a plain select.
    /// </summary>
    private Action<OmgTask, bool> _selectedCB;

    private System.Windows.Input.ICommand _selectTaskCommand;
    private System.Windows.Input.ICommand _skipTaskCommand;

    private bool _showGoBtn;
    public bool ShowGoBtn
    {
        get { return _showGoBtn; }
    }

    private string _taskDetail;
    public string TaskDetail
    {
        get { return _taskDetail; }
    }
    private string _taskFulFill;
    public string TaskFulFill
    {
        get { return _taskFulFill; }
    }

    private bool _showBaseLine;
    public bool ShowBaseLine
    {
        get { return _showBaseLine; }
    }

    private string _goText;

    public string GoText
    {
        get { return _goText; }
    }

    private bool _showGoText;

    public bool ShowGoText
    {
        get { return _showGoText; }
    }

    public int SkipGems
    {
        get
        {
            // Returns 0 when there is no task.
            return (_task == null) ? 0 : _task.SkipGems;
        }
    }

    /// <summary>
    /// Set only in the constructor, from the user's cheat flag; Update leaves it unchanged, and
    /// SkipTaskCommand does not consult it.
    /// </summary>
    private bool _canSkip;
    public bool CanSkip
    {
        get { return _canSkip; }
    }

    private bool _isLocked;

    /// <summary>
    /// The setter raises no notification, and each Update call overwrites the value from the
    /// prerequisite check.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            return _isLocked;
        }
        set
        {
            _isLocked = value;
        }
    }

    /// <summary>
    /// The setter notifies even when the value is already true, so each Update call produces a
    /// fresh notification. Properties without their own notification, such as GoText and
    /// TaskFulFill, are refreshed alongside it.
    /// </summary>
    private bool _updateContent;
    public bool UpdateContent
    {
        get { return _updateContent; }
        set
        {
            _updateContent = value;
            RaisePropertyChanged(() => UpdateContent);
        }
    }

    /// <summary>
    /// When this returns true for the task, the row is locked. When it is null, the row is never
    /// locked.
    /// </summary>
    private Func<OmgTask, bool> _checkPrereq;

    private string _taskTextureName;
    public string TaskTextureName
    {
        get { return _taskTextureName; }
        set
        {
            _taskTextureName = value;
            RaisePropertyChanged(() => TaskTextureName);
        }
    }

    private string _taskImageName;
    public string TaskImageName
    {
        get { return _taskImageName; }
        set
        {
            _taskImageName = value;
            RaisePropertyChanged(() => TaskImageName);
        }
    }

    private bool _assistTaskBgEnable;
    public bool AssistTaskBgEnable
    {
        get { return _assistTaskBgEnable; }
        set
        {
            _assistTaskBgEnable = value;
            RaisePropertyChanged(() => AssistTaskBgEnable);
        }
    }

    private bool _infoEnable;
    public bool InfoEnable
    {
        get { return _infoEnable; }
        set
        {
            _infoEnable = value;
            RaisePropertyChanged(() => InfoEnable);
        }
    }

    private System.Windows.Input.ICommand _showInfoCommand;

    private string _targetBoutiqueName;
    public string TargetBoutiqueName
    {
        get { return _targetBoutiqueName; }
        set
        {
            _targetBoutiqueName = value;
            RaisePropertyChanged(() => TargetBoutiqueName);
        }
    }

    private Color _spriteColor;

    public Color SpriteColor
    {
        get { return _spriteColor; }
        set { _spriteColor = value; }
    }

    public TaskElementViewModel(Color color, OmgTask t, Action<OmgTask, bool> cb, bool showBaseLine = true, Func<OmgTask, bool> checkPrereq = null, string taskIconName = null, int imageType = 0)
          : base()
    {
        AssistTaskBgEnable = false;
        InfoEnable = false;

        _spriteColor = color;
        _task = t;
        _selectedCB = cb;
        _showBaseLine = showBaseLine;
        // t.TaskInfo is read at once, so a null task fails here.
        _taskDetail = t.TaskInfo.Description;
        _checkPrereq = checkPrereq;
        // imageType 0 puts the icon name in the texture slot and clears the image slot; any other
        // value does the reverse. For example, imageType 1 with "Star" gives TaskTextureName ""
        // and TaskImageName "Star".
        if (imageType == 0)
        {
            TaskTextureName = taskIconName;
            TaskImageName = string.Empty;
        }
        else
        {
            TaskTextureName = string.Empty;
            TaskImageName = taskIconName;
        }

        if (TaskTextureName != null && TaskTextureName.Contains("Occasions"))  // be careful, it's using icon as a work around
        {
            AssistTaskBgEnable = true;
            // InfoEnable turns on only when VariableZ names an occasion with an unlocking quest
            // (UnlockQuestId > 0) and the user does not yet hold that occasion's unlock item.
            if (_task.VariableZ > 0 && GameController.Instance.UserDataService.GetOccasion(_task.VariableZ).UnlockQuestId > 0
              && !this.UserDataService.HasUserUnlockItem(SellaZo.Models.DB.UserUnlockItem.GetUnlockType(this.UserDataService.GetOccasion(_task.VariableZ).UnlockType), _task.VariableZ))
                InfoEnable = true;

            UpdateContent = true;
        }

        Update();
        // Set after Update, so a later Update call cannot change it.
        _canSkip = GameController.Instance.UserDataService.UserData.IsCheating;
    }

    public void Update()
    {
        _showGoBtn = !_task.IsTaskFinish();
        // Type "9" tasks show no count. Other types show fulfilled/required; for example, 3 of 5
        // gives "3/5".
        if (_task.TaskType == "9")
            _taskFulFill = string.Empty;
        else
            _taskFulFill = string.Format("{0}/{1}", _task.GetFulFill(), _task.GetRequireCount());
        // Re-evaluated on every Update, so the lock follows the prerequisite as it changes.
        if (_checkPrereq != null)
            _isLocked = _checkPrereq.Invoke(_task);
        else
            _isLocked = false;

        // Only type "8" gets "GIVE"; type "9" and every other type get "GO".
        switch (_task.TaskType)
        {
            case "8":
                _goText = "GIVE";
                break;
            case "9":
                _goText = "GO";
                break;
            default:
                _goText = "GO";
                break;
        }

        // Cleared first, so it stays empty unless the quest has a boutique, the task uses a
        // boutique filter, and that boutique is found and differs from the current one. For
        // example, with quest boutique 4 and current boutique 2, the row shows boutique 4's name.
        TargetBoutiqueName = string.Empty;
        if (_task.QuestInfo.BoutiqueId > 0 && _task.TaskInfo.HasBoutiqueFilter)
        {
            var b = GameController.Instance.UserDataService.GetBoutique(_task.QuestInfo.BoutiqueId);
            if (b != null && b.BoutiqueId != GameController.Instance.CurrentBoutiqueId)
                TargetBoutiqueName = b.BoutiqueName;
        }

        _showGoText = true;
        UpdateContent = true;
    }

    public System.Windows.Input.ICommand SelectTaskCommand
    {
        get
        {
            return _selectTaskCommand ?? (_selectTaskCommand =
              new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
              {
                  if (_selectedCB != null && _task != null && !IsLocked)
                      _selectedCB(_task, false);
              }));
        }
    }

    public System.Windows.Input.ICommand SkipTaskCommand
    {
        get
        {
            return _skipTaskCommand ?? (_skipTaskCommand =
              new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
              {
                  // Skipping also needs the task's CanSkipByGems.
                  if (_selectedCB != null && _task != null && _task.CanSkipByGems && !IsLocked)
                      _selectedCB(_task, true);
              }));
        }
    }

    public System.Windows.Input.ICommand ShowInfoCommand
    {
        get
        {
            return _showInfoCommand ?? (_showInfoCommand =
              new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
              {
                  var questId = 0;
                  var occasionName = string.Empty;
                  if (_task != null)
                  {
                      // The occasion is looked up from VariableZ each time the command runs, so
                      // the alert reflects current data.
                      questId = this.UserDataService.GetOccasion(_task.VariableZ).UnlockQuestId;
                      occasionName = this.UserDataService.GetOccasion(_task.VariableZ).OccasionName;

                      if (questId > 0 && occasionName != string.Empty)//if occasion is locked by quest, show alert
                          this.ShowAlert(AlertFactory.CreateOccasionLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId), occasionName));

                  }

              }));
        }
    }
}
