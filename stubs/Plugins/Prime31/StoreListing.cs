// The billing stand-in's store listing: the title and price text that the store shows for each
// product id.
using System.Collections.Generic;

static class StoreListing
{
    public static readonly Dictionary<string, string[]> Products = new Dictionary<string, string[]>
    {
        { "coins_140", new[] { "140 coins", "$0.99" } },
        { "coins_350", new[] { "350 coins", "$1.99" } },
        { "coins_800", new[] { "800 coins", "$3.99" } },
        { "coins_1800", new[] { "1800 coins", "$7.99" } },
        { "coins_5000", new[] { "5000 coins", "$19.99" } }
    };
}
