using UnityEngine;
using Assets.Scripts.Utils;

public class AddCoinsController : MonoBehaviour
{
    private static AddCoinsController mInstance;

    public ParticleSystem[] particles;

    public static AddCoinsController instance
    {
        get
        {
            if (mInstance == null)
            {
                // try to find an instance in the scene
                mInstance = FindObjectOfType(typeof(AddCoinsController)) as AddCoinsController;

                // if failed to find an instance, create it
                if (mInstance == null)
                {
                    var instanceGameObject = new GameObject("_" + typeof(AddCoinsController));
                    mInstance = instanceGameObject.AddComponent<AddCoinsController>();
                }
            }
            return mInstance;
        }
    }
 
    public void Init()
    {
        // The first SKU is the baseline for every discount label, so skuIds must be ordered with
        // the reference pack at index 0.
        float basePricePerCoin = GetPricePerCoin(ServiceController.skuIds[0]);
        // Exactly five lot wrappers are expected under Grid, named LotWrapper1 to LotWrapper5;
        // skuIds and the price tables need at least five entries.
        for(int i = 0; i<5; i++)
        {
            LotController lot = gameObject.transform.FindChild("Grid/LotWrapper" + (i+1) + "/Lot").GetComponent<LotController>();
            lot.productId = ServiceController.skuIds[i];
            // Only the first word of the store title is shown, so "500 coins (Game)" becomes
            // "500".
            lot.title.text = ServiceController.instance.GoogleSkuInfos[lot.productId].title.Split(' ')[0];
            lot.price.text = ServiceController.instance.GoogleSkuInfos[lot.productId].price;
            float pricePerCoin = GetPricePerCoin(lot.productId);
            // Discount is one minus the ratio of this pack's price per coin to the baseline's, as a
            // whole percent: baseline 0.99, this pack 0.79 gives round(20.2) = 20. The first lot
            // shows no discount.
            lot.discount.text = i == 0? string.Empty : string.Format(Localization.instance.Get("save_percent"), System.Math.Round((1-(pricePerCoin/basePricePerCoin))*100, 0));
        }
    }
    
    private static float GetPricePerCoin(string key)
    {
        // The pack's price divided by its coins gives the figure compared across packs; a missing
        // key throws KeyNotFoundException.
        long price = ServiceController.skusPrices[key];
        int coins = ServiceController.skusValues[key];
        return (float) price / coins;
    }

    /// <summary>
    /// Toggles every particle system listed in the inspector together.
    /// </summary>
    public void EnableShining(bool isEnabled)
    {
        foreach (ParticleSystem system in particles)
        {
            system.gameObject.SetActive(isEnabled);            
        }
    }
}
