using System;

internal class IntList
{
	private int[] items;

	private int count;

	public int Count
	{
		get
		{
			return count;
		}
	}

	public int this[int index]
	{
		get
		{
			return items[index];
		}
	}

	public IntList()
	{
		this.items = new int[16];
	}

	/// <summary>
	/// Grows by doubling when full and returns the index the value was stored at.
	/// </summary>
	public int Add(int value)
	{
		if (this.count == this.items.Length)
		{
			int[] dest = new int[this.count * 2];
			System.Array.Copy(this.items, 0, dest, 0, this.count);
			this.items = dest;
		}
		this.items[this.count] = value;
		return this.count++;
	}

	/// <summary>
	/// Returns a copy trimmed to Count, so later adds do not show up in it.
	/// </summary>
	public int[] ToArray()
	{
		int[] array = new int[this.count];
		System.Array.Copy(this.items, 0, array, 0, this.count);
		return array;
	}
}
