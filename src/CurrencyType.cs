/// <summary>
/// A kind of money; None is the default, also for empty array cells (Template.cs), and holds no
/// balance.
/// </summary>
public enum CurrencyType
{
	None,
	Trade,
	Voucher,
	Icosphere,
	DarkMatter,
	Flax
}
