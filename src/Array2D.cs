/*
 * Keeps a width-by-height grid in one flat array, addressed by column and row or by a "col:row"
 * key.
 */
using System;

public class Array2D<T>
{
    public Array2D()
    {
    }
    
    public Array2D(int width, int height)
    {
        _width = width;
        _height = height;
        _array = new T[width * height];
    }

    public T[] _array { get; private set; }
    public int _width { get; private set; }
    public int _height { get; private set; }

    public int Length()
    {
        return _array.Length;
    }
        
    /// <summary>
    /// Index is col + width*row: width 9, (2, 3) gives 2 + 27 = 29.
    /// </summary>
    public void Set(int col, int row, T value)
    {
        _array[col + _width*row] = value;
    }

    public T Get(int col, int row)
    {
        return _array[col + _width * row];
    }

    /// <summary>
    /// Parses keys such as "2:3" as column then row; a key without a colon or with a non-number
    /// part throws.
    /// </summary>
    public T Get(string key)
    {
        return _array[int.Parse(key.Split(':')[0]) + _width * int.Parse(key.Split(':')[1])];
    }

    /// <summary>
    /// Visits all of column 0, then column 1 and so on, passing each item with its column and row.
    /// </summary>
    public void ForEach(Action<T, int, int> action)
    {
        for (var col = 0; col < _width; col++)
            for (var row = 0; row < _height; row++)
                action(Get(col, row), col, row);
    }

    /// <summary>
    /// Null items become the text "null".
    /// </summary>
    public Array2D<string> CloneToStrings()
    {
        var clone = new Array2D<string>(_width, _height);
        for (var col = 0; col < _width; col++)
            for (var row = 0; row < _height; row++)
                clone.Set(col, row, Get(col, row) == null ? "null" : Get(col, row).ToString());
        return clone;
    }
}
