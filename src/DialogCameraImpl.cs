/*
 * Runs dressup through the dialog camera. Construction hides the scene characters, turns the
 * dialog camera on and creates a dialog character for the given id, which later methods move or
 * remove. PrepareSnapshot saves the camera's culling mask, position and depth and the character's
 * position, scale and rotation into private fields, then repositions both for a capture.
 * RestoreAfterSnapshot writes those saved values back, so the two must be called as a pair and in
 * that order. OnClose removes the character and switches the camera off.
 */
using System.Linq;

using UnityEngine;
using SellaZo.Services;

/// <summary>
/// A "UI Camera' styled implementation of the the older dreesup camera system
/// </summary>
public class DialogCameraImpl : DressupCameraImpl
{
    #region Construction Methods

    /// <summary>
    /// Constructer for the DialogCamera
    /// </summary>
    public DialogCameraImpl(int characterId)
    {
        GameController baseController = GameController.Instance;

        baseController.CharacterService.HideCharacters();
        GameController.Instance.TurnOnDialogCamera();
        _DialogCharacter = baseController.CharacterService.CreateDialogCharacter(characterId, DialogCharacter.DialogPosition.Dressup);
    }
    #endregion

    protected DialogCharacter _DialogCharacter;

    /// <summary>
    /// Snapshot backups hold real values only after PrepareSnapshot has run. Restoring before that
    /// writes defaults: mask 0 and zero position, scale and rotation.
    /// </summary>
    private int _oldMask;
    private Vector3 _oldCamPos;
    private float _oldCamDepth;
    private Vector3 _oldCharPos;
    private Vector3 _oldCharScale;
    private Quaternion _oldRotation;

    #region IDressupCamera Methods

    public override SellaZo.Services.DialogCharacter GetDialogCharacter()
    {
        return _DialogCharacter;
    }

    #endregion
    #region Methods from Dressup Existing code.
    /// <summary>
    /// Turns on the dressup camera
    /// </summary>
    public void TurnOnCamera()
    {
        GameController.Instance.TurnOnDialogCamera();
    }

    /// <summary>
    /// Turns off the Dialog Camera
    /// </summary>
    public void TurnOffCamera()
    {
        GameController.Instance.TurnOffDialogCamera();
    }

    /// <summary>
    /// Zooms the camera on the chracters face.
    /// </summary>
    public void AvatarZoomToFace()
    {
        // Zooming moves the character's local transform rather than the camera. AvatarResetZoom
        // writes back its own fixed position and rotation.
        _DialogCharacter.CharacterComponent.transform.localPosition = new Vector3(-0.37f, -1.40f, 1.33f);
        _DialogCharacter.CharacterComponent.transform.localRotation = Quaternion.Euler(-5.9f, -10, 0);
    }

    /// <summary>
    /// Resets the camera.
    /// </summary>
    public void AvatarResetZoom()
    {
        _DialogCharacter.CharacterComponent.transform.localPosition = new Vector3(-1.0f, -0.94f, 3.3f);
        _DialogCharacter.CharacterComponent.transform.localRotation = Quaternion.Euler(0, -10, 0);
    }
    /// <summary>
    /// This method is called when the Dressup is being closed. All the cleanup goes here.
    /// </summary>
    public override void OnClose()
    {
        GameController.Instance.CharacterService.RemoveDialogCharacter(_DialogCharacter);
        TurnOffCamera();
    }

    public override void PrepareSnapshot()
    {
        _oldMask = GameController.Instance.DialogCamera.cullingMask;

        _oldCamPos = GameController.Instance.DialogCamera.gameObject.transform.localPosition;
        _oldCamDepth = GameController.Instance.DialogCamera.depth;
        // Shift binds tighter than |, so the mask keeps only the Dialog and UI layers. For
        // example, layers 8 and 5 would give 256 | 32 = 288.
        GameController.Instance.DialogCamera.cullingMask = 1 << LayerMask.NameToLayer("Dialog") | 1 << LayerMask.NameToLayer("UI");
        GameController.Instance.DialogCamera.gameObject.transform.localPosition = new Vector3(0, 10, -3.15f);
        GameController.Instance.DialogCamera.depth = 3f;

        // Character values are saved before being overwritten below, in the same way as the camera
        // backup above.
        _oldCharPos = _DialogCharacter.CharacterComponent.gameObject.transform.localPosition;
        _oldCharScale = _DialogCharacter.CharacterComponent.gameObject.transform.localScale;
        _oldRotation = _DialogCharacter.CharacterComponent.gameObject.transform.localRotation;
        _DialogCharacter.CharacterComponent.gameObject.transform.localPosition = new Vector3(0, -0.715f, 2.85f);
        _DialogCharacter.CharacterComponent.gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
        _DialogCharacter.CharacterComponent.gameObject.transform.localRotation = Quaternion.identity;
    }

    public override void RestoreAfterSnapshot()
    {
        // Restores the character first and then the camera, using the fields filled in by
        // PrepareSnapshot.
        _DialogCharacter.CharacterComponent.gameObject.transform.localPosition = _oldCharPos;
        _DialogCharacter.CharacterComponent.gameObject.transform.localScale = _oldCharScale;
        _DialogCharacter.CharacterComponent.gameObject.transform.localRotation = _oldRotation;

        GameController.Instance.DialogCamera.cullingMask = _oldMask;
        GameController.Instance.DialogCamera.gameObject.transform.localPosition = _oldCamPos;
        GameController.Instance.DialogCamera.depth = _oldCamDepth;
    }
    #endregion
}
