/*
 * Coin-shop popup. Opening first checks that billing is supported and that SKU details were
 * loaded; outside the editor, failing that shows a message and keeps the popup closed. Otherwise
 * it stores an optional callback and turns the shop's shining effect on, and closing turns that
 * effect off again.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class AddCoinsView : ToggleVisibilityView
    {
    	public Action onCoinsAdded{get;set;}

    	public void Open()
        {
    		Open(null);
        }

    	public void Open(Action callback)
    	{
            if (!ServiceController.instance.billingSupported || ServiceController.instance.GoogleSkuInfos.Count == 0)
            {
                if (!Application.isEditor)
                {
                    ServiceController.instance.showMessage(Localization.instance.Get("message"), 
                        Localization.instance.Get("shop_is_unavailable"));
                    return;
                }
            }

    		// Replaced on every open, so calling Open() with no argument clears any earlier
    		// callback.
    		onCoinsAdded = callback;
    		AddCoinsController.instance.EnableShining(true);
            OpenIt();
    	}

    	public void Close()
    	{
    		AddCoinsController.instance.EnableShining(false);
            CloseIt();
    	}
    }
}
