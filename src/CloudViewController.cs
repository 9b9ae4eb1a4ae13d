/*
 * Scene singleton for the cloud transition: on animation end it hides the clouds, shows the level
 * title and runs onFinished if set, and it plays the clouds sound on request.
 */
using System;
using UnityEngine;

public class CloudViewController : MonoBehaviour
{
	private static CloudViewController mInstance;

	public Action onFinished;
	public UILabel levelTitle;

	public static CloudViewController instance
	{
		get
		{
			if (mInstance == null)
			{
				// try to find an instance in the scene
				mInstance = FindObjectOfType(typeof(CloudViewController)) as CloudViewController;
	
				// if failed to find an instance, create it
				if (mInstance == null)
				{
					var instanceGameObject = new GameObject("_" + typeof(CloudViewController));
					mInstance = instanceGameObject.AddComponent<CloudViewController>();
				}
			}
			return mInstance;
		}
	}

	/// <summary>
	/// The view is updated before onFinished runs, so the callback sees the clouds gone.
	/// </summary>
	public void OnAnimationFinished()
	{
		ViewModel.UI.StartLevelView.IsCloudsVisible = false;
		levelTitle.alpha = 1;

		if (onFinished != null)
			onFinished();
	}

	public void PlayCloudsSound()
	{
		SoundManager.instance.PlaySound("clouds", 1,1);
	}
}
