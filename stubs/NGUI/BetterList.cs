// Stand-in for NGUI's BetterList<T> (a list with a public size).
using System;

public class BetterList<T>
{
	public delegate int CompareFunc(T left, T right);

	public T[] buffer = new T[8];
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
	}

	public void Add(T item)
	{
		if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
		buffer[size++] = item;
	}

	public void Clear()
	{
		Array.Clear(buffer, 0, size);
		size = 0;
	}

	public T[] ToArray()
	{
		T[] items = new T[size];
		Array.Copy(buffer, items, size);
		return items;
	}

	/// <summary>Stable: equal items keep their order.</summary>
	public void Sort(CompareFunc comparer)
	{
		for (int i = 1; i < size; i++)
		{
			T item = buffer[i];
			int j = i - 1;
			for (; j >= 0 && comparer(buffer[j], item) > 0; j--) buffer[j + 1] = buffer[j];
			buffer[j + 1] = item;
		}
	}
}
