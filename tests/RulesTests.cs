/*
 * Cell (2, 1) of a 3 by 2 grid fills the last of its six slots, index 5, and is found again by the
 * key "2:1".
 */
using Xunit;

public class RulesTests
{
    [Fact]
    public void Array2DKeysAreColonRowAndItsStringCloneWritesNullForNoCat()
    {
        var grid = new Array2D<string>(3, 2);
        grid.Set(2, 1, "Cat");

        Assert.Equal("Cat", grid.Get("2:1"));
        Assert.Equal("Cat", grid._array[5]);
        var clone = grid.CloneToStrings();
        Assert.Equal("null", clone.Get(0, 0));
        Assert.Equal("Cat", clone.Get(2, 1));
    }
}
