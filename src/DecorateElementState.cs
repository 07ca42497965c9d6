/// <summary>
/// The state of a decorate catalogue element; DecorateElementView shows a group per state.
/// </summary>
public enum DecorateElementState
{
    None,
    Locked,
    Hidden,
    NotDesigned,
    Designed,
    CanBuy,
    HaveStock,
    MaxQuantity
}
