/*
 * Plays a slideshow of dialog slides grouped by Order, one order per step, showing a speaker
 * model, a background, text and, for prompts, clickable choice lines. Init loads the slides and
 * enters Prepare, and the Prepare handler builds the step and then passes straight through
 * ShowText to FinishTextWaitInput, the only state in which NextMessageCommand may advance.
 * NextSlide moves to the next order or, past the highest one, closes through FinishDialog. A
 * chosen line sets _TargetSubOrder through CreateSingleDialog, and the next RESULT step uses it to
 * pick the matching slide.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using System.Collections.Generic;
using SellaZo.Models.DB;
using EvdaFen.Diagnostics;
using SellaZo.Services;
using DG.Tweening;
using System.Linq;

public class SingleAvatarDialogViewModel : BaseViewModel
{
	/// <summary>
	/// Steps of one dialog turn; ChangeState runs the leave handler of the old state and then the
	/// enter handler of the new one.
	/// </summary>
	enum TalkingState
	{
		None,
		Prepare,
		ShowText,
		FinishTextWaitInput
	}

    /// <summary>
    /// _slideIndex is zero based while slide orders start at 1, so the current step shows the
    /// slides whose Order is _slideIndex + 1.
    /// </summary>
    private int _slideIndex;
    private int _slideshowId;

    private List<Slide> _slideList;

    private DialogCharacter _leftCharacter;

    private string _characterName;
    private string _dialogContent;

    private string _SlideBGTexture;

    private SingleAvatarDialogViewModel.Parameters Params;
    private ICommand _nextMessageCommand;

	/// <summary>
	/// GradientValue and FadeIn are plain fields set per slide by CreateSingleDialog and raise no
	/// change notification.
	/// </summary>
	public float GradientValue;
	public bool FadeIn;
	private TalkingState _state = TalkingState.None;

	private System.Collections.ObjectModel.ObservableCollection<DialogLineElementViewModel> _LineList = new System.Collections.ObjectModel.ObservableCollection<DialogLineElementViewModel>();
	private Slide.SlideType _SelectedType = Slide.SlideType.NORMAL;
	private int _TotalSlideCount = 0;
	/// <summary>
	/// SubOrder of the RESULT slide to show at the next result step; each Prepare reads it and
	/// resets it to 0, and each slide CreateSingleDialog shows sets it to that slide's
	/// NextSubOrder.
	/// </summary>
	private int _TargetSubOrder = 1;
	private Slide.SlideType _LastSlideType = Slide.SlideType.NONE;

	/// <summary>
	/// True only while in FinishTextWaitInput; NextMessageCommand ignores taps otherwise.
	/// </summary>
	private bool _canClick = false;

    public SingleAvatarDialogViewModel (UserDataService userDataService)
	{
		this.UserDataService = userDataService;
	}

	/// <summary>
	/// Splits on '&gt;' and returns the first piece for SHORT or the second for LONG, e.g.
	/// "Hi&gt;Hello there" gives "Hi" or "Hello there"; text without '&gt;' comes back whole, and
	/// later pieces are dropped, so "a&gt;b&gt;c" gives "b" for LONG.
	/// </summary>
	public static string GetLineText(string line, LineFormatEnum format) 
	{
		string result = string.Empty;
		var splitText = line.Split ('>');

		if (splitText.Length < 2) {
			result = line;
			return result;
		}

		switch (format) {
		case LineFormatEnum.SHORT :
			result = splitText [0];
			break;

		case LineFormatEnum.LONG :
			result = splitText [1];
			break;
		}

		return result;
	}



	public System.Collections.ObjectModel.ObservableCollection<DialogLineElementViewModel> LineList {
		get {
			return _LineList;
		}
		set { 
			_LineList = value;
			RaisePropertyChanged(()=>LineList);
		}
	}

	public int SlideIndex {
		get {
			return _slideIndex;
		}
	}


	public string CharacterName {
		get {
			return _characterName;
		}
		set { 
			_characterName = value;
			RaisePropertyChanged(()=>CharacterName);
		}
	}

	public string DialogContent {
		get {
			return _dialogContent;
		}
		set { 
			_dialogContent = value;
			RaisePropertyChanged(()=>DialogContent);
		}
	}

	public string SlideBGTexture {
		get {
			return _SlideBGTexture;
		}
		set { 
			_SlideBGTexture = value;
			RaisePropertyChanged(()=>SlideBGTexture);
		}
	}

	public Slide.SlideType SelectedType {
		get {
			return _SelectedType;
		}
		set { 
			_SelectedType = value;
			RaisePropertyChanged(()=>SelectedType);
		}
	}

    /// <summary>
    /// Marks a dialog as playing, hides the status bar and switches the camera to dialog mode
    /// before loading slides, so an empty or missing slideshow still goes through FinishDialog,
    /// which closes the view and clears the flag.
    /// </summary>
    public void Init(SingleAvatarDialogViewModel.Parameters parameters)
    {
        GameController.Instance.IsDialogPlaying = true;

        this.Params = parameters;

        GameController.Instance.StatusBarViewModel.SwitchStatusBar(false);
        GameController.Instance.TurnOnOrthographicCamera();

        GameController.Instance.OrthographicCameraSetup.ChangeToDialogMode();

        _slideIndex = 0;
        _slideshowId = parameters.SlideShowId;
        _slideList = UserDataService.GetSlideListBySlideshowId(_slideshowId);

		// The highest Order value, so several slides sharing one order (prompt plus choices) make
		// one step and a gap in the orders still reaches the last one.
		_TotalSlideCount = _slideList == null || _slideList.Count == 0 ? 0 : _slideList.Max(x => x.Order);

		if (_slideList == null || _slideList.Count == 0) {
			FinishDialog ();
			return;
		}

		// Entering Prepare shows the slides whose Order is 1.
		ChangeState (TalkingState.Prepare);
		OmgGoogleAnalyticsService.Instance.LogScreen ("Dialog");
       }

    public ICommand NextMessageCommand
    {
        get
        {
            return _nextMessageCommand
                   ?? (_nextMessageCommand = new MvxCommand(() =>
                    {
						// Taps that arrive while a step is being built, before the wait state is
						// reached, are logged and dropped.
						if(_canClick) NextSlide();
						else UnityEngine.Debug.Log("Cannot Click");
                    }));
        }
    }

	/// <summary>
	/// Handlers run synchronously, so an enter handler that calls ChangeState again, as Prepare
	/// does, finishes the nested change before this call returns.
	/// </summary>
	private void ChangeState(TalkingState state)
	{
		switch (_state) {
		case TalkingState.Prepare:
			OnLeaveTalkPrepare ();
			break;

		case TalkingState.ShowText :
			OnLeaveTalkShowingText ();
			break;

		case TalkingState.FinishTextWaitInput :
			OnLeaveTalkingFinishTextWaitInput ();
			break;
		default:
			break;
		}

		_state = state;

		switch (_state) {
		case TalkingState.Prepare:
			OnEnterTalkPrepare ();
			break;

		case TalkingState.ShowText :
			OnEnterTalkShowingText ();
			break;

		case TalkingState.FinishTextWaitInput :
			OnEnterTalkingFinishTextWaitInput ();
			break;
		default:
			break;
		}
	}

	private void OnEnterTalkPrepare() 
	{
		// Orders with no slides are skipped by advancing again, e.g. with orders 1, 2 and 4 the
		// step for order 3 calls NextSlide at once and order 4 is shown.
		var currentOrder = _slideIndex + 1;
		var slideListByOrder = _slideList.Where(x => x.Order == currentOrder).ToList();

		if(slideListByOrder.Count == 0) 
		{
			NextSlide ();
			return;
		}

		// The sub order left by the previously shown slide is taken here and cleared, so only the
		// step right after it can use it.
		var targetedOrder = _TargetSubOrder;
		_TargetSubOrder = 0;

		var lastType = _LastSlideType;
		_LastSlideType = Slide.SlideType.NONE;

		// The type of the first slide with this order decides how the whole group is shown.
		switch (slideListByOrder [0].Type) {
		case Slide.SlideType.NORMAL :
			{
				CreateSingleDialog (slideListByOrder [0], Slide.SlideType.NORMAL);
			}
			break;

		case Slide.SlideType.PROMPT :
		case Slide.SlideType.CHOICE :
			{
				var prompt = slideListByOrder.Where(x=> x.Type == Slide.SlideType.PROMPT).FirstOrDefault();
				var lines = slideListByOrder.Where(x=>x.Type == Slide.SlideType.CHOICE).ToList<Slide>();

				CreateSingleDialog(prompt, Slide.SlideType.PROMPT);
				// Choice lines appear 0.4 seconds after the prompt and are staggered by 0.25
				// seconds each, so the third line gets a 0.5 second offset.
				GameController.Instance.Delay(0.4f, () => 
					{
						var ObservableCollection = new System.Collections.ObjectModel.ObservableCollection<DialogLineElementViewModel>();
						for(int i = 0; i < lines.Count; ++i)
						{
							ObservableCollection.Add(new DialogLineElementViewModel(prompt, lines[i], OnLineClick, i * 0.25f));
						}
						LineList = ObservableCollection;
					});
			}
			break;

		case Slide.SlideType.RESULT :
			{
				// Any choice lines left from the prompt are removed before the result text is
				// shown.
				LineList = new System.Collections.ObjectModel.ObservableCollection<DialogLineElementViewModel>();

				var results = slideListByOrder.Where(x => x.Type == Slide.SlideType.RESULT).ToList();
				// The result whose SubOrder matches the NextSubOrder of the previously shown slide
				// is picked, e.g. a chosen line with NextSubOrder 2 leads to the result with
				// SubOrder 2; with no match the first result is shown.
				var result = results.Where(y => y.SubOrder == targetedOrder).FirstOrDefault ();

				if (result != null) {
					CreateSingleDialog (result, Slide.SlideType.NORMAL);
				} else {
					CreateSingleDialog (results [0], Slide.SlideType.NORMAL);
				}
			}
			break;

		default :
			break;
		}
			
		SelectedType = slideListByOrder[0].Type;

		// Nothing waits for a show animation here: FinishShowAnimation moves straight from
		// ShowText to FinishTextWaitInput and enables taps.
		ChangeState (TalkingState.ShowText);

		FinishShowAnimation ();
    }

	/// <summary>
	/// Marks every line disabled, then after 0.6 seconds shows the chosen line's target slide with
	/// fade in, clears the lines and switches the view to NORMAL; showing that slide sets
	/// _TargetSubOrder for the next result step.
	/// </summary>
	private void OnLineClick(DialogLineElementViewModel vm)
	{
		foreach (var i in LineList)
		{
			i.Disabled = true;
		}

		GameController.Instance.Delay (0.6f, () => 
			{
				CreateSingleDialog(vm.TargetSlide, Slide.SlideType.NORMAL, true);
				LineList = new System.Collections.ObjectModel.ObservableCollection<DialogLineElementViewModel>();
				SelectedType = Slide.SlideType.NORMAL;
				
			});
	}


	/// <summary>
	/// Builds the visible state for one slide (speaker, background, name and text), then records
	/// the slide's NextSubOrder for the next RESULT step.
	/// </summary>
	private void CreateSingleDialog(Slide s, Slide.SlideType type = Slide.SlideType.NORMAL, bool fadeIn = false)
	{
		FadeIn = fadeIn;
		var cha = SetCharacter(s);

		var bgPath = GameController.Instance.QuestService.GetSlidePath(s.SlideBGId);
		// The background changes only when its path differs from the current one; GradientValue is
		// reset to 0 and takes the background record's value only when switching to a file that
		// exists, and a path whose file is missing clears the texture.
		GradientValue = 0;
		if (!string.Equals(SlideBGTexture, bgPath))
		{
			if (string.IsNullOrEmpty(bgPath))
			{
				SlideBGTexture = bgPath;
			}
			else if (EvdaFen.IO.FileRequestManager.FileExists(bgPath))
			{
				var slideBg = UserDataService.GetSlideBG(s.SlideBGId);
				GradientValue = slideBg.GradientValue;
				SlideBGTexture = bgPath;
			}
			else
			{
				SlideBGTexture = null;
			}
		}
		
		CharacterName = cha != null ? cha.DisplayName : string.Empty;
		var content = s.Content != null ? s.Content : string.Empty;
		// NORMAL slides are converted with a colour argument and other types with an empty one,
		// and then only the part after '>' is kept, so "short>long" shows "long".
		if (type == Slide.SlideType.NORMAL)
		{
			content = UserDataService.ConvertToBoldText(content, SlideBGTexture != null ? "ffffff" : "ffffff");
		}
		else
		{
			content = UserDataService.ConvertToBoldText(content, string.Empty);
		}
		content = GetLineText (content, LineFormatEnum.LONG);

		DialogContent = content;

		_TargetSubOrder = s.NextSubOrder;
	}

	/// <summary>
	/// Returns the slide's character, or null, leaving the model and camera as they are. A
	/// character with UnlockLevel above 3 whose level bundle is not downloaded gets no model and
	/// the orthographic camera is turned off; otherwise one left-side model is reused across
	/// slides.
	/// </summary>
	private Character SetCharacter(Slide s)
	{
		var character = UserDataService.GetCharacter(s.TargetCharacterId);
		if (character != null)
		{
			if (character.UnlockLevel > 3 && !GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(character.UnlockLevel))
			{
				GameController.Instance.TurnOffOrthographicCamera();
			}
			else
			{
				GameController.Instance.TurnOnOrthographicCamera();
				DialogCharacter dialogCharacter = null;
				bool alreadyCreated = false;
				if (_leftCharacter == null)
				{
					_leftCharacter = GameController.Instance.CharacterService.CreateOthographicCharacter(s.TargetCharacterId, DialogCharacter.DialogPosition.Left);
				}
				else
				{
					_leftCharacter.ChangeCharacter(s.TargetCharacterId, DialogCharacter.DialogPosition.Left);
					alreadyCreated = true;
				}
				dialogCharacter = _leftCharacter;
				dialogCharacter.PlayIdleAnimation(s.FaceAnimationSolvavoPath, s.BodyAnimationSolvavoPath);
				// Clothes and asset animations are set up only when the model is first created;
				// later slides only swap the character on the existing model.
				if (!alreadyCreated)
				{
					var ch = UserDataService.GetCharacter(s.TargetCharacterId);
					var items = dialogCharacter.GetWearCloth(ch);
					dialogCharacter.EquipmentController.EquipAllItems(items, true);
					dialogCharacter.EquipmentController.ReloadJsonItems(EvdaFen.Solvavo.CosmeticPart.All, true);
					dialogCharacter.EquipmentController.PlayAssetAnimations();
				}
			}
		}
		return character;
	}

	void OnLeaveTalkPrepare()
	{
		return;
	}

	void OnEnterTalkShowingText()
	{
		return;
	}

	void OnLeaveTalkShowingText()
	{
		return;
	}

	/// <summary>
	/// Does nothing unless the current state is ShowText.
	/// </summary>
	public void FinishShowAnimation()
	{
		if (_state == TalkingState.ShowText) {
			ChangeState (TalkingState.FinishTextWaitInput);
			return;
		}
	}

	private void OnEnterTalkingFinishTextWaitInput()
	{
		_canClick = true;
		return;
	}

	private void OnLeaveTalkingFinishTextWaitInput()
	{
		_canClick = false;
		return;
	}



	/// <summary>
	/// Each call advances one order; the breadcrumb records the slideshow id for crash reports.
	/// </summary>
	private void NextSlide()
	{

		_slideIndex++;
		EvdaFenCrashReporter.Instance.LogBreadCrumbs("Slide show id: " + _slideshowId);
		// Ends once the index reaches the highest order, e.g. orders up to three end after
		// the third advance.
		if (_slideList == null || _slideIndex >= _TotalSlideCount)
		{
			FinishDialog();
			return;
		}

		ChangeState (TalkingState.Prepare);
		return;
    }

    /// <summary>
    /// Closes first, then clears the background, the slide list and the playing flag set in Init;
    /// with the list null, a later NextSlide also finishes.
    /// </summary>
    private void FinishDialog()
    {
        DoClose();
        SlideBGTexture = null;
        _slideList = null;
        GameController.Instance.IsDialogPlaying = false;
    }

    /// <summary>
    /// The model is removed only while the GameController still exists, but the reference is always
    /// dropped, so a later SetCharacter call creates a new model.
    /// </summary>
    protected override bool DoClose()
    {
        var newCharActionValue = "0";

        if (GameController.Instance && _leftCharacter != null)
        {
            newCharActionValue = _leftCharacter.CharacterId.ToString();
            GameController.Instance.CharacterService.RemoveDialogCharacter(_leftCharacter);
        }
        _leftCharacter = null;

		return Close(this);
    }

    /// <summary>
    /// Turns off the orthographic camera that Init and SetCharacter turned on, calls the requester
    /// back with null, and shows the status bar again when AutoSwitchStatusBar is set.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (GameController.Instance)
        {
            GameController.Instance.TurnOffOrthographicCamera();
        }
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }

        if (Params.AutoSwitchStatusBar)
        {
            GameController.Instance.StatusBarViewModel.SwitchStatusBar(true);
        }

        base.Dispose(disposing);
    }

    public enum LineFormatEnum
    {
        SHORT,
        LONG
    }

    /// <summary>
    /// Slideshow to play and whether disposal shows the status bar again; the constructor defaults
    /// AutoSwitchStatusBar to true.
    /// </summary>
    public class Parameters
    {
        public Parameters()
        {
            AutoSwitchStatusBar = true;
        }

        public int SlideShowId { get; set; }
        public bool AutoSwitchStatusBar { get; set; }
    }
}
