/*
 * Scene singleton with no behavior of its own; instance finds the existing component or creates a
 * game object holding one.
 */
using Assets.Scripts;
using Assets.Scripts.Domain;

using UnityEngine;

public class MovesBarController : MonoBehaviour
{
    private static MovesBarController mInstance = null;

    public static MovesBarController instance {
        get {
			if (mInstance == null) {
				mInstance = FindObjectOfType(typeof(MovesBarController)) as MovesBarController;
				if (mInstance == null) {
					GameObject obj = new GameObject("_"+typeof(MovesBarController));
					mInstance = obj.AddComponent<MovesBarController>();				
				}
			}
			return mInstance;
		}
    }
}
