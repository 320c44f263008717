/*
 * Four horizontal text modes; Left is zero, so it is the default.
 */
namespace Pribetra.Win
{
    public enum TextJustification
	{
		Left,
		Center,
		Right,
		Justify
	}
}
