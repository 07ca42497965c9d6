// Stand-in for NGUI's UIInput (an editable text field shown through a label: value, onChange, onSubmit).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public static UIInput current;
    static UIInput selection;

    public UILabel label;
    public int characterLimit;
    /// <summary>
    /// Nothing in this stub reads this flag; in NGUI, a focused input selects all of its text when
    /// the flag is set.
    /// </summary>
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnValidate onValidate;

    [SerializeField] protected string mValue = "";
    protected string mDefaultText;
    protected int mSelectionEnd;

    // The label's text before anything was typed: shown while the input is empty.
    public string defaultText
    {
        get { if (mDefaultText == null) mDefaultText = label != null ? label.text : ""; return mDefaultText; }
        set { mDefaultText = value; UpdateLabel(); }
    }

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (mDefaultText == null) mDefaultText = label != null ? label.text : "";
            if (mValue == v) { UpdateLabel(); return; }
            mValue = v;
            mSelectionEnd = v.Length;
            UpdateLabel();
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value) selection = this;
            else if (selection == this) selection = null;
            UpdateLabel();
        }
    }

    public int selectionEnd { get { return mSelectionEnd; } set { mSelectionEnd = Mathf.Clamp(value, 0, mValue.Length); } }

    // Typed text replaces the value, each character passing the validation callback and the character limit.
    public void Type(string text)
    {
        string result = "";
        foreach (char c in text ?? "")
        {
            if (characterLimit > 0 && result.Length >= characterLimit) break;
            char ch = onValidate != null ? onValidate(result, result.Length, c) : c;
            if (ch != 0) result += ch;
        }
        value = result;
    }

    public void Submit()
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
    }

    protected virtual void OnSelect(bool selected) { isSelected = selected; }

    void UpdateLabel()
    {
        if (label == null) return;
        if (mDefaultText == null) mDefaultText = label.text;
        // The label only ever shows the value or the default text; NGUI's input also draws a caret
        // and masks password text.
        label.text = string.IsNullOrEmpty(mValue) ? (isSelected ? "" : mDefaultText) : mValue;
    }

    protected virtual void Start() { UpdateLabel(); }
}
