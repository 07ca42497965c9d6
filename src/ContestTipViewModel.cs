/*
 * Tip popup showing a title and an image. When Duration is positive, a counter tweens down to zero
 * while closing is blocked, and the popup then unlocks and closes itself. Otherwise it can be
 * closed right away.
 */
using UnityEngine;
using System.Windows.Input;
using System.Linq.Expressions;
using DG.Tweening;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;


public class ContestTipViewModel : BaseViewModel
{		
	
	
	public class Parameters
	{
		public string Title{get;set;}
		public string TipImagePath{get;set;}
		
		/// <summary>
		/// Used as the tween duration in seconds; zero or a negative value disables the countdown.
		/// </summary>
		public int Duration{ get; set;}
	}	

	public ContestTipViewModel ()
	{		
	}
	
	  private string _Title ;
	  private string _TipImagePath;
	    
	    public string Title
	    {
	        get { return _Title; }
	        set 
			{
				_Title = value;
				this.RaisePropertyChanged( () => Title );
			}
	    }
	
	    public string TipImagePath
	    {
	        get { return _TipImagePath; }
	        set 
			{
				_TipImagePath = value;
				this.RaisePropertyChanged( () => TipImagePath );
			}
	    }	
	
	    private float _Counter;
		
		/// <summary>
		/// Starts true, so a tip without a countdown can be closed immediately.
		/// </summary>
		private bool _CanClose = true;
		public bool CanClose
		{
			get {return _CanClose;}
			set
			{
				_CanClose = value;
				this.RaisePropertyChanged( () => CanClose );
			}
		}
		
	    public float Counter
	    {
	        get { return _Counter; }
	        set 
			{
				_Counter = value;
				this.RaisePropertyChanged( () => Counter );
			}
	    }
	
	
	    private ICommand _CloseViewModelCommand;
	
	    public ICommand CloseViewModelCommand
	    {
	        get 
			{
				_CloseViewModelCommand = _CloseViewModelCommand ?? new MvxCommand
		        (    
		         	()=>
					{
						// Close requests are ignored while the countdown runs.
						if(CanClose)
							DoClose();
					}
		         
		        );
				return _CloseViewModelCommand;
			}
	    }	
	
	public void Init(Parameters param)
	{
		Title = param.Title;
		TipImagePath = param.TipImagePath;
		
		if(param.Duration > 0)
		{
			// One second is added first; for example, Duration 3 makes Counter start at 4 and fall
			// linearly to 0 over 4 seconds before the popup closes.
			param.Duration ++;
			Counter = param.Duration;
			CanClose = false;
			DOTween.To( ()=>Counter,x=>Counter = x,0,param.Duration).SetEase(Ease.Linear).Play().OnComplete(()=>{CanClose = true; DoClose();} );			
			
		}
	}
	
	protected override bool DoClose ()
	{
		return base.DoClose ();
	}
	
	/// <summary>
	/// The requester's callback is invoked with null before base disposal.
	/// </summary>
	protected override void Dispose( bool disposing ) 
	{
		if ( RequestedBy != null ) {
			if ( RequestedBy.CallBack != null )
				RequestedBy.CallBack.Invoke( null );
		}
		
		base.Dispose( disposing );
	}
}
