/*
 * Each fact opens the coin shop from the map and reads its five lots, or buys one through
 * GoogleIAB and checks the coins both in memory and in save.json. A purchase logs a failure unless
 * PayForNextPurchase was called before it. With billing turned off, opening the shop shows a
 * message in place of the lots.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests : GameTest
{
    static LotController Lot(int number)
    {
        return Player.FindObject("LotWrapper" + number + "/Lot").GetComponent<LotController>();
    }

    [Fact]
    public void TheShopListsFivePacksWithTheirSavings()
    {
        Start();
        Do("do MapView.OpenAddCoins");

        Assert.True(ViewModel.UI.AddCoinsView.IsVisible);
        // Lots 1 to 5 carry the skuIds in their order.
        Assert.Equal(ServiceController.skuIds, Enumerable.Range(1, 5).Select(n => Lot(n).productId));
        Assert.Equal("140", Lot(1).title.text);
        Assert.Equal("$0.99", Lot(1).price.text);
        Assert.Equal(string.Empty, Lot(1).discount.text);
        // 350 coins for 1.99 against 140 for 0.99: 5686 micros a coin against 7071, 20% less.
        Assert.Equal("Save 20%", Lot(2).discount.text);
        // Lot 5's saving comes from the same per-coin comparison against lot 1.
        Assert.Equal("Save 43%", Lot(5).discount.text);
    }

    [Fact]
    public void APaidPurchaseIsCreditedOnceAndConsumedAndAnUnpaidOneChangesNothing()
    {
        Start(MakeSave(10));
        Do("do MapView.OpenAddCoins", "click LotWrapper2/Lot");
        Assert.Equal(10, Service.save.coins);
        Assert.Contains(Debug.lines, l => l.StartsWith("purchaseFailedEvent"));

        // Only the purchase right after this call is paid.
        GoogleIAB.PayForNextPurchase();
        Do("click LotWrapper2/Lot");

        // 10 coins plus the pack's 350, credited and written to the save.
        Assert.Equal(360, Service.save.coins);
        Assert.Equal(360, SavedGame(dataDir).coins);
        Assert.Contains(Debug.lines, l => l.StartsWith("consumePurchaseSucceededEvent") && l.Contains("coins_350"));
        // The payment was for one purchase only, so this click adds nothing.
        Do("click LotWrapper2/Lot");
        Assert.Equal(360, Service.save.coins);
    }

    [Fact]
    public void WithoutBillingTheShopSaysItIsUnavailable()
    {
        Start();
        // Billing is turned off after start, so the check happens when the shop is opened.
        Service.billingSupported = false;

        Do("do MapView.OpenAddCoins");

        Assert.False(ViewModel.UI.AddCoinsView.IsVisible);
        Assert.True(ViewModel.UI.TutorialModalView.IsVisible);
        Assert.EndsWith(Localization.instance.Get("shop_is_unavailable"), ViewModel.UI.TutorialModalView.Text);
    }
}
