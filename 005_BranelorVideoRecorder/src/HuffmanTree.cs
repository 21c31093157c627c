/// <summary>
/// One code entry: the symbol and its bit length, zero meaning unused.
/// </summary>
internal struct HuffmanEntry
{
	public int Symbol;

	public int Length;
}

/// <summary>
/// Binary decode tree node; a clear bit walks Left, a set bit walks Right.
/// </summary>
internal sealed class HuffmanNode
{
	internal bool IsLeaf;

	internal ushort Value;

	internal HuffmanNode Left;

	internal HuffmanNode Right;
}

internal sealed class HuffmanTrees
{
	internal HuffmanNode LiteralTree;

	internal HuffmanNode DistanceTree;
}
