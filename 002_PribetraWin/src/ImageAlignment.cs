/*
 * Six image placement choices numbered 0 to 5; Left is zero, the default.
 */
namespace Pribetra.Win
{
    public enum ImageAlignment
	{
		Left,
		Right,
		Top,
		Middle,
		Bottom,
		None
	}
}
