// Stand-in for the game's BinarySearchDictionary: a dictionary kept as sorted arrays and searched by halving, which SortedList already is.
using System.Collections.Generic;

public class BinarySearchDictionary<TKey, TValue> : SortedList<TKey, TValue>
{
}
