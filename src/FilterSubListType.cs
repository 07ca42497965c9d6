/// <summary>
/// The kind of tag a filter sub element stands for.
/// </summary>
public enum FilterSubListType
{
	Owned,
	Color,
	Feature,
	Category,
	Brand,
	Quest,
	Name,
	Tattoo,
	Used,
	Time,
}
