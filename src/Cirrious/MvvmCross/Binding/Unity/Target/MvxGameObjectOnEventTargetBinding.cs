/*
 * Runs a bound ICommand whenever a chosen NGUI-style input event fires on a GameObject, passing
 * the event's argument as the command parameter. The constructor takes the listener from the
 * GameObject, tries to resolve an IMvxSound service and reads an optional UIEventAudio component.
 * It then subscribes one handler chosen by event name. SetValueImpl swaps the command the handlers
 * run, and Dispose unsubscribes the same handler through a mirrored name switch. Only the click
 * handler plays a sound, and it does so just before executing the command.
 */
using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Plugins.Sound;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxGameObjectOnEventTargetBinding : MvxConvertingTargetBinding
	{
		/// <summary>
		/// Swapped by SetValueImpl and read at event time. While it is null, events still arrive
		/// but run nothing.
		/// </summary>
		private ICommand _currentCommand;
		private string _eventName;
		private UIEventListener _uiEventListener;
		/// <summary>
		/// Stays null when no IMvxSound is registered, and clicks are then silent.
		/// </summary>
		private IMvxSound _sound;
		/// <summary>
		/// Read once at construction, so an audio component added to the GameObject later is not
		/// seen.
		/// </summary>
		private UIEventAudio _uiEventAudio;
		/// <summary>
		/// Set once the constructor gets past its null check and cleared in Dispose, so
		/// unsubscribing happens at most once.
		/// </summary>
		private bool _subscribed;
		
		public MvxGameObjectOnEventTargetBinding(GameObject target, string eventName) : base(target)
		{
			_eventName = eventName;
			
			// Without a GameObject the listener stays null and no event is wired, so Dispose has
			// nothing to remove.
			if (target == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - GameObject is null in MvxGameObjectOnEventTargetBinding");
				return;
			}
			
			Mvx.TryResolve(out _sound);
			_uiEventListener = UIEventListener.Get(target);
			_uiEventAudio = target.GetComponent<UIEventAudio>();
			_subscribed = true;
			
			// Matches the event name case-sensitively. An unknown name leaves every delegate
			// untouched even though _subscribed is already true. Every case here needs its mirror
			// in Dispose.
			switch (_eventName)
			{
				case "onSubmit":
					_uiEventListener.onSubmit += OnSubmit;
					break;
				case "onClick":
					_uiEventListener.onClick += OnClick;
					break;
				case "onDoubleClick":
					_uiEventListener.onDoubleClick += OnDoubleClick;
					break;
				case "onHover":
					_uiEventListener.onHover += OnHover;
					break;
				case "onPress":
					_uiEventListener.onPress += OnPress;
					break;
				case "onSelect":
					_uiEventListener.onSelect += OnSelect;
					break;
				case "onScroll":
					_uiEventListener.onScroll += OnScroll;
					break;
				case "onDragStart":
					_uiEventListener.onDragStart += OnDragStart;
					break;
				case "onDrag":
					_uiEventListener.onDrag += OnDrag;
					break;
				case "onDragOver":
					_uiEventListener.onDragOver += OnDragOver;
					break;
				case "onDragOut":
					_uiEventListener.onDragOut += OnDragOut;
					break;
				case "onDrop":
					_uiEventListener.onDrop += OnDrop;
					break;
				case "onKey":
					_uiEventListener.onKey += OnKey;
					break;
				case "onTooltip":
					_uiEventListener.onTooltip += OnTooltip;
					break;
			}
		}
		
		protected GameObject View
		{
			get { return Target as GameObject; }
		}

        /// <summary>
        /// All handlers share one shape: return when the target is gone, then execute the current
        /// command if one is set. Events that carry no value pass null.
        /// </summary>
        public void OnSubmit(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(null);
			}
		}

        public void OnClick(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			// A sound plays only when a command is bound, and always before the command runs.
			if (_currentCommand != null)
			{
				if (_sound != null)
				{
					// With a UIEventAudio set to the OnClick trigger, its audioID is played, and
					// an empty id plays nothing. With no such component, or one set to another
					// trigger, the fixed "button_select" id is played instead.
					if (_uiEventAudio != null && _uiEventAudio.trigger == UIEventAudio.Trigger.OnClick)
					{
				 		if (!string.IsNullOrEmpty(_uiEventAudio.audioID))
						{ 
							_sound.Play(_uiEventAudio.audioID);
						}
					}
					else
					{
						_sound.Play("button_select");
					}
				}
	
				_currentCommand.Execute(null);
			}
		}

        public void OnDoubleClick(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(null);
			}
		}

        /// <summary>
        /// From here on, the event's own value is passed as the command parameter; isOver, for
        /// example, arrives boxed as a bool.
        /// </summary>
        public void OnHover(GameObject gameObject, bool isOver)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(isOver);
			}
		}

        public void OnPress(GameObject gameObject, bool isPressed)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(isPressed);
			}
		}

        public void OnSelect(GameObject gameObject, bool selected)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(selected);
			}
		}

        public void OnScroll(GameObject gameObject, float delta)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(delta);
			}
		}

        public void OnDragStart(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(null);
			}
		}

        public void OnDrag(GameObject gameObject, Vector2 delta)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(delta);
			}
		}

        public void OnDragOver(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(null);
			}
		}

        public void OnDragOut(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(null);
			}
		}

        public void OnDragEnd(GameObject gameObject)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(null);
			}
		}

        /// <summary>
        /// The dropped object go is passed to the command, not the listener's own gameObject.
        /// </summary>
        public void OnDrop(GameObject gameObject, GameObject go)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(go);
			}
		}

        public void OnKey(GameObject gameObject, KeyCode key)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
				_currentCommand.Execute(key);
			}
		}

        public void OnTooltip(GameObject gameObject, bool show)
		{
			if (Target == null)
			{
				return;
			}
			
			if (_currentCommand != null)
			{
                _currentCommand.Execute(show);
			}
		}

        public override Type TargetType
        {
            get { return typeof(ICommand); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        /// <summary>
        /// The as cast turns any value that is not an ICommand into null, which silences every
        /// handler until a command is set again.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
			var commandValue = value as ICommand;
			_currentCommand = commandValue;
        }

        /// <summary>
        /// All three guards must hold before unsubscribing. base.Dispose still runs whether or not
        /// anything was removed.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
				var uiComponent = View;
				if (uiComponent != null && _uiEventListener != null && _subscribed)
				{
					switch (_eventName)
					{
						case "onSubmit":
							_uiEventListener.onSubmit -= OnSubmit;
							break;
						case "onClick":
							_uiEventListener.onClick -= OnClick;
							break;
						case "onDoubleClick":
							_uiEventListener.onDoubleClick -= OnDoubleClick;
							break;
						case "onHover":
							_uiEventListener.onHover -= OnHover;
							break;
						case "onPress":
							_uiEventListener.onPress -= OnPress;
							break;
						case "onSelect":
							_uiEventListener.onSelect -= OnSelect;
							break;
						case "onScroll":
							_uiEventListener.onScroll -= OnScroll;
							break;
						case "onDragStart":
							_uiEventListener.onDragStart -= OnDragStart;
							break;
						case "onDrag":
							_uiEventListener.onDrag -= OnDrag;
							break;
						case "onDragOver":
							_uiEventListener.onDragOver -= OnDragOver;
							break;
						case "onDragOut":
							_uiEventListener.onDragOut -= OnDragOut;
							break;
						case "onDrop":
							_uiEventListener.onDrop -= OnDrop;
							break;
						case "onKey":
							_uiEventListener.onKey -= OnKey;
							break;
						case "onTooltip":
							_uiEventListener.onTooltip -= OnTooltip;
							break;
					}
					_subscribed = false;
				}
			}
			
            base.Dispose(isDisposing);
        }
    }
}
