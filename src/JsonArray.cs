/*
 * Serializable wrapper holding an array of any element type in DataArray.
 */
using System;

[Serializable]
public class JsonArray<T> {
	public T[] DataArray;
}
