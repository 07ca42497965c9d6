using SellaZo.Models.DB;
using System.Linq;

using UnityEngine;
using SellaZo.Services;

/// <summary>
/// This class is a UI Camera implemented version of DressupCamera
/// </summary>
public class OthoCameraImpl : DressupCameraImpl
{

    #region Construction Methods

    /// <summary>
    /// Constructer for the OthoCamera
    /// </summary>
    public OthoCameraImpl(int characterId)
    {
        // The orthographic camera is set up for dressup before it is turned on, so the first frame
        // already shows the dressup framing.
        GameController.Instance.OrthographicCameraSetup.SetupDressupCamera();

        GameController baseController = GameController.Instance;

        // Scene characters are hidden first so that only the orthographic dressup character
        // created below is visible.
        baseController.CharacterService.HideCharacters();
        TurnOnCamera();
        _DialogCharacter = baseController.CharacterService.CreateOthographicCharacter(characterId, DialogCharacter.DialogPosition.Dressup);
    }
    #endregion

    protected DialogCharacter _DialogCharacter;

    #region IDressupCamera Methods

    public override SellaZo.Services.DialogCharacter GetDialogCharacter()
    {
        return _DialogCharacter;
    }

    #endregion
    #region Methods from Dressup Existing code.
    /// <summary>
    /// Turns on the Othographic Camera
    /// </summary>
    public void TurnOnCamera()
    {
        GameController.Instance.TurnOnOrthographicCamera();
    }

    /// <summary>
    /// Turns off the orthographic camerea
    /// </summary>
    public void TurnOffCamera()
    {
        GameController.Instance.OrthographicCameraSetup.KillAnimations();
        GameController.Instance.TurnOffOrthographicCamera();
    }

    /// <summary>
    /// Zoom is a no-op for the orthographic camera; callers may still call it through the shared
    /// camera interface.
    /// </summary>
    public void AvatarZoomToFace()
    {
    }

    public void AvatarResetZoom()
    {
    }
    /// <summary>
    /// This method is called when the Dressup is being closed. All the cleanup goes here.
    /// </summary>
    public override void OnClose()
    {
        // The character is removed before the camera is turned off, so nothing created here
        // outlives the dressup screen.
        GameController.Instance.CharacterService.RemoveDialogCharacter(_DialogCharacter);
        TurnOffCamera();
    }

    public override void PrepareSnapshot()
    {
        GameController.Instance.OrthographicCameraSetup.SetupDressupSnapshotCamera();
    }

    public override void RestoreAfterSnapshot()
    {
        // The snapshot settings are reverted and then the dressup setup is reapplied, because
        // reverting alone does not restore the dressup framing.
        GameController.Instance.OrthographicCameraSetup.RevertDressupSnapshotCamera();

        GameController.Instance.OrthographicCameraSetup.SetupDressupCamera();
    }
    #endregion
}
