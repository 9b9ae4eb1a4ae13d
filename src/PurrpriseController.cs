/*
 * Singleton component that, when its animation finishes, hides its GameObject and then runs the
 * optional onFinished callback; the accessor finds or creates the instance.
 */
using UnityEngine;
using System;

public class PurrpriseController : MonoBehaviour 
{
	private static PurrpriseController mInstance = null;
	
	public Action onFinished;
	
	public static PurrpriseController instance
	{
		get
		{   
			if (mInstance == null) 
			{
				mInstance = FindObjectOfType(typeof (PurrpriseController)) as PurrpriseController;
				if (mInstance == null)
				{
					GameObject singleton = new GameObject("_" + typeof(PurrpriseController));
					mInstance = singleton.AddComponent<PurrpriseController>();
				}
			}
			return mInstance;
		}
	}


	public void OnAnimationFinished(){
		// The object is hidden before the callback runs, so the callback can show it again.
		gameObject.SetActive(false);

		if(onFinished != null)
			onFinished();
	}
}
