using SellaZo.Services;

/// <summary>
/// The camera behind the dressup screen: DialogCameraImpl or OthoCameraImpl.
/// </summary>
public abstract class DressupCameraImpl
{
    public abstract DialogCharacter GetDialogCharacter();

    public abstract void OnClose();

    public abstract void PrepareSnapshot();

    public abstract void RestoreAfterSnapshot();
}
