/*
 * Connects one named NGUI-style input event on a Component's GameObject to a bound ICommand, so
 * the event runs whatever command the view model last supplied. The constructor finds the
 * UIEventListener delegate that matches the event name and adds one handler to it. SetValueImpl
 * stores each new binding value as the current command, and the handler executes that command with
 * the event's own argument when the event fires. Dispose removes the same handler by running the
 * same name switch, guarded by the _subscribed flag. The event name and the listener are fixed at
 * construction, so the command can change freely but the event cannot.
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
	public class MvxComponentOnEventTargetBinding : MvxConvertingTargetBinding
	{
		/// <summary>
		/// Holds the last value pushed by the binding, or null when that value was not an ICommand.
		/// Handlers read it at event time, so a later SetValueImpl takes effect on the next event.
		/// </summary>
		private ICommand _currentCommand;
		/// <summary>
		/// Kept so that Dispose can unsubscribe from exactly the delegate the constructor chose.
		/// </summary>
		private string _eventName;
		private UIEventListener _uiEventListener;
		private IMvxSound _sound;
		private UIEventAudio _uiEventAudio;
		/// <summary>
		/// Becomes true only once the constructor passes its null check. Dispose unsubscribes only
		/// while it is set and then clears it, so a second Dispose does nothing.
		/// </summary>
		private bool _subscribed;

		public MvxComponentOnEventTargetBinding(Component target, string eventName) : base(target)
		{
			_eventName = eventName;
			
			// With no component there is no GameObject to listen on, so the listener stays null
			// and nothing is subscribed. Dispose then skips unsubscribing.
			if (target == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - Component is null in MvxComponentOnEventTargetBinding");
				return;
			}
			
			Mvx.TryResolve(out _sound);
			_uiEventListener = UIEventListener.Get(target.gameObject);
			_uiEventAudio = target.GetComponent<UIEventAudio>();
			_subscribed = true;
			
			// Names must match a case exactly, including letter case. Any other name subscribes
			// nothing, although _subscribed is already true. Each case added here needs a matching
			// removal in Dispose.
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
		
		/// <summary>
		/// Null when the target is missing or is not a Component; Dispose uses it as one of its
		/// guards.
		/// </summary>
		protected Component View
		{
			get { return Target as Component; }
		}
		
		/// <summary>
		/// Each handler returns early when there is no target and otherwise executes the current
		/// command, if one is set. Events that carry no value pass null.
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
			
			if (_currentCommand != null)
			{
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
		/// The isOver flag is boxed and handed to the command as its parameter.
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
		
		/// <summary>
		/// The scroll delta reaches the command as a boxed float.
		/// </summary>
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
		
		/// <summary>
		/// The drag delta reaches the command as a boxed Vector2.
		/// </summary>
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
		
		public void OnDragEnd(UnityEngine.GameObject gameObject)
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
		/// The command receives the second GameObject argument, go, not the listener's own
		/// gameObject.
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
		
		/// <summary>
		/// The KeyCode is boxed and passed to the command as its parameter.
		/// </summary>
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
        /// The as cast turns any non-command value into null, which makes every handler do nothing
        /// until a command arrives. No event subscription changes here.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
			var commandValue = value as ICommand;
			_currentCommand = commandValue;
        }

        /// <summary>
        /// Unsubscribing needs the view, the listener and the flag all to be present. The base
        /// Dispose runs in every case, including when isDisposing is false.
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
