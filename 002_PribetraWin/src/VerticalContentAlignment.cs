/*
 * Three vertical content positions; Top is zero, so it is the default.
 */
namespace Pribetra.Win
{
    public enum VerticalContentAlignment
	{
		Top,
		Center,
		Bottom
	}
}
