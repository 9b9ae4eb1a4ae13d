/*
 * Shop lot button. A click starts a Google Play purchase of its productId. In the editor it also
 * applies the first SKU directly, runs the coin shop's callback and closes the shop.
 */
using Assets.Scripts.NData;

using UnityEngine;

public class LotController : MonoBehaviour
{
	public UILabel title;
    public UILabel price;
	public UILabel discount;

    public string productId { get; set; }

    void OnClick()
    {
        if (Application.isEditor)
        {
            ServiceController.instance.ApplyInAppProduct(ServiceController.skuIds[0]);

            if (ViewModel.UI.AddCoinsView.onCoinsAdded != null)
            {
                ViewModel.UI.AddCoinsView.onCoinsAdded();
            }

            ViewModel.UI.AddCoinsView.Close();
        }

        GoogleIAB.purchaseProduct(productId);
    }
}
