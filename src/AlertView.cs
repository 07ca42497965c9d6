using System;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using UnityEngine;

/// <summary>
/// Shows one alert: its title and text. Closing it removes the view and hands the alert to the
/// one who showed it.
/// </summary>
public class AlertView : MonoBehaviour
{
    public UILabel TitleLabel;
    public UILabel ContentLabel;

    public UIButton ConfirmButton;
    public UIButton CancelButton;

    private Alert _alert;
    private Action<Alert> _onClose;

    void Awake()
    {
        if (ConfirmButton != null)
            EventDelegate.Add(ConfirmButton.onClick, DoConfirm);
        if (CancelButton != null)
            EventDelegate.Add(CancelButton.onClick, DoClose);
    }

    /// <summary>The alert's default action: it closes confirmed.</summary>
    public void DoConfirm()
    {
        if (_alert != null)
            _alert.Confirmed = true;
        DoClose();
    }

    public void Show(Alert alert, Action<Alert> onClose)
    {
        _alert = alert;
        _onClose = onClose;
        if (TitleLabel != null)
            TitleLabel.text = alert.Title;
        if (ContentLabel != null)
            ContentLabel.text = alert.Content;
    }

    public void DoClose()
    {
        Action<Alert> onClose = _onClose;
        _onClose = null;
        Destroy(gameObject);
        if (onClose != null)
            onClose(_alert);
    }
}
