/*
 * Describes an alert in the UIKit style as a Unity component: a title, a message, a preferred
 * style, and ordered lists of text fields, actions and icons. Create instantiates a prefab from
 * Resources and fills in the header fields; callers then append entries with AddAction, AddIcon
 * and AddTextField. The three small classes at the end carry the data for those entries. Nothing
 * here draws anything, and the list properties hand out the live lists, so readers see later
 * additions and can change them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIKit
{
    public class UIAlertController : UIViewController
    {
        private string _title;
        private string _message;
        private UIAlertControllerStyle _preferredStyle;

        /// <summary>
        /// The lists start empty and stay non-null until Dispose sets them to null.
        /// </summary>
        private List<UIAlertTextField> _textFields = new List<UIAlertTextField>();
        private List<UIAlertAction> _actions = new List<UIAlertAction>();
        private List<UIAlertIcon> _icons = new List<UIAlertIcon>();

        public List<UIAlertTextField> TextFields
        {
            get { return _textFields; }
        }

        public List<UIAlertAction> Actions
        {
            get { return _actions; }
        }

        public List<UIAlertIcon> Icons
        {
            get { return _icons; }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public UIAlertControllerStyle PreferredStyle
        {
            get
            {
                return _preferredStyle;
            }
            set
            {
                _preferredStyle = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Dispose(bool disposing)
        {
            // Only a disposing call releases the lists; afterwards the list properties return null
            // and any Add method throws NullReferenceException.
            if (disposing)
            {
                // Release objects...
                _icons.Clear();
                _actions.Clear();
                _textFields.Clear();
                _icons = null;
                _actions = null;
                _textFields = null;
            }

            // Always call base class Dispose method on child as last step 
            base.Dispose(disposing);
        }

        public static UIAlertController Create(string resourcePath, string title, string message, UIAlertControllerStyle preferredStyle = UIAlertControllerStyle.Alert)
        {
            // Resources.Load returns null when nothing exists at the path, and the as cast gives
            // null when the asset is not a GameObject.
            GameObject resource = Resources.Load(resourcePath) as GameObject;
            GameObject newGameObject = GameObject.Instantiate (resource, Vector3.zero, Quaternion.identity);
            // The prefab may already carry the component; otherwise one is added here, so a
            // controller is returned either way.
            UIAlertController alertController = newGameObject.GetComponent<UIAlertController>();
            if (alertController == null)
            {
                alertController = newGameObject.AddComponent<UIAlertController>();
            }
            alertController.Title = title;
            alertController.Message = message;
            alertController.PreferredStyle = preferredStyle;
            return alertController;
        }

        public void AddAction(UIAlertAction action)
        {
            _actions.Add(action);
        }

        public void AddIcon(UIAlertIcon icon)
        {
            _icons.Add(icon);
        }

        public void AddTextField(UIAlertTextField textField)
        {
            // Goes through the TextFields property, which returns the same list as _textFields.
            TextFields.Add(textField);
        }
    }


    /// <summary>
    /// Immutable pair of a title and a sprite name, both fixed at construction.
    /// </summary>
    public class UIAlertIcon
    {
        private string _title;
        private string _spriteName;

        public UIAlertIcon(string title, string spriteName)
        {
            _title = title;
            _spriteName = spriteName;
        }

        public string Title
        {
            get { return _title; }
        }

        public string SpriteName
        {
            get { return _spriteName; }
        }
    }

    public class UIAlertAction
    {
        private string _title;
        private UIAlertActionStyle _style;
        private Action<object> _handler;
        /// <summary>
        /// Not set by the constructor, so a new action starts disabled until Enabled is assigned.
        /// </summary>
        private bool _enabled;

        public UIAlertAction(string title, UIAlertActionStyle style, Action<object> handler)
        {
            _title = title;
            _style = style;
            // The handler is stored as given; nothing here checks it for null or invokes it.
            _handler = handler;
        }

        public string Title
        {
            get { return _title; }
        }

        public UIAlertActionStyle Style
        {
            get { return _style; }
        }

        public Action<object> Handler
        {
            get { return _handler; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    public class UIAlertTextField
    {
        private string _title;
        private UITextFieldStyle _style;
        /// <summary>
        /// Value and Input start null and change only through their public setters.
        /// </summary>
        private string _value;
        private UIInput _input;

        public UIAlertTextField(string title, UITextFieldStyle style)
        {
            _title = title;
            _style = style;
        }

        public string Title
        {
            get { return _title; }
        }

        public UITextFieldStyle Style
        {
            get { return _style; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public UIInput Input
        {
            get { return _input; }
            set { _input = value; }
        }
    }
}
