/// <summary>
/// The currencies a player spends or collects; the name (ToString) is what popups and
/// parameters pass on.
/// </summary>
public enum CurrencyType
{
	CURRENCY_COIN,
	CURRENCY_GEM,
	CURRENCY_KEY,
	CURRENCY_TICKET,
}
