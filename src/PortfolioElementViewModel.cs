/*
 * Holds display data for one portfolio entry, namely a contest, its URL and its orientation. Taps
 * on the entry are reported to whoever set OnClickEvent, and the entry passes itself as the
 * argument.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using SellaZo.Models.DB;
using SellaZo.Services;

public class PortfolioElementViewModel : BaseViewModel
{
    private Contest _Contest;
    public Contest Contest
    {
        get { return _Contest; }
        set { _Contest = value; RaisePropertyChanged(() => Contest); }
    }

    public string Rank;
    public string Score;
    public string Title;
    public bool HasCup;
    private string _URL;
    public string URL
    {
        get { return _URL; }
        set { _URL = value; RaisePropertyChanged(() => URL); }
    }

    private bool _IsLandscape;
    public bool IsLandscape
    {
        get { return _IsLandscape; }
        set { _IsLandscape = value; RaisePropertyChanged(() => IsLandscape); }
    }

    public delegate void OnClickDelegate(BaseViewModel bvm);
    /// <summary>
    /// Starts as an empty delegate, so the command can invoke it even when no handler has been
    /// assigned.
    /// </summary>
    public OnClickDelegate OnClickEvent = delegate { };

    ICommand _ShowURLClickedCommand;

    public void Init()
    {

    }

    public ICommand ShowURLClickedCommand
    {
        get { return _ShowURLClickedCommand ?? (_ShowURLClickedCommand = new MvxCommand<string>(DoShowURL)); }
    }

    /// <summary>
    /// The string argument from the command is ignored; only the tap matters.
    /// </summary>
    private void DoShowURL(string message)
    {
        OnClickEvent(this);
    }
}
