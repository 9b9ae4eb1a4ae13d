/*
 * Singleton component that passes an animation-finished event on to the optional onFinished
 * callback; if no instance exists in the scene, the accessor creates a GameObject named "_" plus
 * the type name.
 */
using UnityEngine;
using System;

public class OutOfMovesViewController : MonoBehaviour
{
	public Action onFinished {
		get;
		set;
	}
	
	private static OutOfMovesViewController mInstance = null;

	public static OutOfMovesViewController instance
	{
		get
		{   
			if (mInstance == null) 
			{
				mInstance = FindObjectOfType(typeof (OutOfMovesViewController)) as OutOfMovesViewController;
				if (mInstance == null)
				{
					GameObject singleton = new GameObject("_" + typeof(OutOfMovesViewController));
					mInstance = singleton.AddComponent<OutOfMovesViewController>();
				}
			}
			
			return mInstance;
		}
	}

	public void OnAnimationFinished(){
		InvokeOnFinished();
	}
	
	/// <summary>
	/// Does nothing when no callback is set.
	/// </summary>
	public void InvokeOnFinished(){
		if(onFinished != null)
			onFinished();
	}
}
