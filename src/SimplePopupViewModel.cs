/*
 * Shows a popup whose OK command closes it. Init hides the scene characters when they can be
 * selected, and closing shows them again. Disposal calls the requester's callback with null.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

public class SimplePopupViewModel : BaseViewModel
{
	public class Parameter
	{
		public string Title;
		public string SubTitle;
		public string Message;

		public string Done;
	}

    public static Parameter Params;
	
	ICommand _OKClickedCommand;
    public SimplePopupViewModel ()
    {
    }

    public void Init()
    {
        if (GameController.Instance.CharacterService.CanSelectCharacter)
        {
            GameController.Instance.CharacterService.HideCharacters();
        }
    }

	public ICommand OKClickedCommand
	{
		get {
			return _OKClickedCommand
				?? (_OKClickedCommand = new MvxCommand(() => {
				DoClose();
			}));
		}
	}

    /// <summary>
    /// ShowCharacters runs before the base close whether or not Init hid the characters.
    /// </summary>
    protected override bool DoClose()
    {
        GameController.Instance.CharacterService.ShowCharacters(true);

        return base.DoClose();
    }

    protected override void Dispose(bool disposing)
    {
        // The callback gets null, so no result value travels back to the requester.
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }

        base.Dispose(disposing);
    }
}
