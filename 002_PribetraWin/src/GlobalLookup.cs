/*
 * Holds one shared static map from string keys to integers; the field stays null until something
 * assigns it.
 */
using System.Collections.Generic;

internal class GlobalLookup
{
    internal static Dictionary<string, int> Table;
}
