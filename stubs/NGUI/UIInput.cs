// Stand-in for NGUI's UIInput (an editable text field shown through a label: value, onChange, onSubmit).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }
    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }
    public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public static UIInput current;
    public static UIInput selection;

    public UILabel label;
    public InputType inputType = InputType.Standard;
    public KeyboardType keyboardType = KeyboardType.Default;
    public Validation validation = Validation.None;
    public int characterLimit;
    public string savedAs;
    public bool hideInput;
    public bool selectAllTextOnFocus = true;
    public Color activeTextColor = Color.white;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnValidate onValidate;

    [SerializeField] protected string mValue = "";
    protected string mDefaultText;
    protected int mSelectionStart;
    protected int mSelectionEnd;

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
            if (mValue == v) { UpdateLabel(); return; }
            if (mDefaultText == null) mDefaultText = label != null ? label.text : "";
            mValue = v;
            mSelectionStart = mSelectionEnd = v.Length;
            UpdateLabel();
            ExecuteOnChange();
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

    public int cursorPosition { get { return mSelectionEnd; } set { mSelectionStart = mSelectionEnd = Mathf.Clamp(value, 0, mValue.Length); } }
    public int selectionStart { get { return mSelectionStart; } set { mSelectionStart = Mathf.Clamp(value, 0, mValue.Length); } }
    public int selectionEnd { get { return mSelectionEnd; } set { mSelectionEnd = Mathf.Clamp(value, 0, mValue.Length); } }

    // Typed text goes through the validation a keyboard would: the callback and the character limit.
    public void Type(string text)
    {
        string result = "";
        foreach (char c in text ?? "")
        {
            if (characterLimit > 0 && result.Length >= characterLimit) break;
            char ch = onValidate != null ? onValidate(result, result.Length, c) : Validate(result, c);
            if (ch != 0) result += ch;
        }
        value = result;
    }

    protected char Validate(string text, char ch)
    {
        switch (validation)
        {
            case Validation.Integer: return char.IsDigit(ch) || (ch == '-' && text.Length == 0) ? ch : (char)0;
            case Validation.Float: return char.IsDigit(ch) || (ch == '-' && text.Length == 0) || (ch == '.' && !text.Contains(".")) ? ch : (char)0;
            case Validation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : (char)0;
            case Validation.Username: return char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : (char)0;
            case Validation.Name: return char.IsLetter(ch) || ch == ' ' || ch == '\'' ? ch : (char)0;
            case Validation.Filename: return System.Array.IndexOf(System.IO.Path.GetInvalidFileNameChars(), ch) >= 0 ? (char)0 : ch;
            default: return ch;
        }
    }

    public void Submit()
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
    }

    protected void ExecuteOnChange()
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = null; }
    }

    protected virtual void OnSelect(bool selected) { isSelected = selected; }

    public void RemoveFocus() { isSelected = false; }

    public void UpdateLabel()
    {
        if (label == null) return;
        if (mDefaultText == null) mDefaultText = label.text;
        if (string.IsNullOrEmpty(mValue)) label.text = isSelected ? "" : mDefaultText;
        else label.text = inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
    }

    protected virtual void Start() { UpdateLabel(); }
}
