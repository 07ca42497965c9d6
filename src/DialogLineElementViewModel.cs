/*
 * A single selectable dialog line that ties a prompt slide to a target slide. Clicking calls the
 * callback passed to the constructor with this instance, and does nothing while Disabled is true.
 * Disabled and Delay raise change notifications for binding.
 */
using SellaZo.Models.DB;
using EvdaFen.WebService;
using SellaZo.Services;
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using Cirrious.CrossCore.Platform;

public class DialogLineElementViewModel : BaseViewModel {

	public Slide TargetSlide;
	public Slide PromptSlide;
	
	private bool _Disabled;
	private float _Delay;
	
	private System.Action<DialogLineElementViewModel> OnClicked = delegate(DialogLineElementViewModel vm) {};

	public DialogLineElementViewModel (Slide prompt, Slide slide, System.Action<DialogLineElementViewModel> clickAction, float delay = 0f)
	{
		PromptSlide = prompt;
		TargetSlide = slide;
		Delay = delay;
		OnClicked = clickAction;
	}
	
	public bool Disabled {
		get {
			return _Disabled;
		}
		set {
			_Disabled = value;
			this.RaisePropertyChanged(() => this.Disabled);
		}
	}

	public float Delay {
		get {
			return _Delay;
		}
		set {
			_Delay = value;
			this.RaisePropertyChanged(() => this.Delay);
		}
	}

	public ICommand ClickCommand {
		get {
			// Each read of this property builds a new command object around the same check and
			// callback.
			return new MvxCommand(()=>{
				if (Disabled) {
					return;
				}
				OnClicked(this);
			});
		}
	}
	
	private static System.Action<DialogLineElementViewModel> els;

}
