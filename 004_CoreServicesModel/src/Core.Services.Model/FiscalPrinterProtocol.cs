/*
 * Small enums for text casing, criteria kind and fiscal printer protocol, with explicit values
 * only on CharacterCasing.
 */
namespace Ellenia.Core.Services.Model
{
	public enum CharacterCasing
	{
		None = 0,
		FirstUpper = 1,
		AllUpper = 2
	}

	public enum CrtieriaType
	{
		FilterCount,
		FilterWhere
	}

	public enum FiscalPrinterProtocol
	{
		POSNET_Thermal,
		POSNET_Posnet
	}
}
