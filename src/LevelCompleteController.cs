/*
 * Scene singleton, found in the scene or created on demand. When its animation reports completion,
 * it deactivates its own game object and then runs the optional onFinished callback.
 */
using System;
using UnityEngine;

public class LevelCompleteController : MonoBehaviour {

	public Action onFinished;

    private static LevelCompleteController mInstance = null;

    public static LevelCompleteController instance {
        get {
			if (mInstance == null) {
				mInstance = FindObjectOfType(typeof(LevelCompleteController)) as LevelCompleteController;
				if (mInstance == null) {
                    GameObject obj = new GameObject("_" + typeof(LevelCompleteController));
					mInstance = obj.AddComponent<LevelCompleteController>();				
				}
			}
			return mInstance;
		}
    }

    public void OnAnimationFinished()
    {
        gameObject.SetActive(false);

		if (onFinished == null) return;

        onFinished();
    }
}
