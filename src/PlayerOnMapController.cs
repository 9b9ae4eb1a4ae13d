/*
 * Singleton component that loads a picture from a URL and shows it on its own UITexture or the
 * first one among its children; the accessor finds an existing instance or creates one.
 */
using UnityEngine;
using System.Collections;

public class PlayerOnMapController : MonoBehaviour
{


	private static PlayerOnMapController mInstance = null;

	public static PlayerOnMapController instance
	{
		get
		{   
			if (mInstance == null) 
			{
				mInstance = FindObjectOfType(typeof (PlayerOnMapController)) as PlayerOnMapController;
				if (mInstance == null)
				{
					GameObject singleton = new GameObject("_" + typeof(PlayerOnMapController));
					mInstance = singleton.AddComponent<PlayerOnMapController>();
				}
			}
			
			return mInstance;
		}
	}

	public void SetPicture(string url)
	{
		// Nothing is loaded when the device reports no network.
		if(Application.internetReachability == NetworkReachability.NotReachable)
			return;
		StartCoroutine(GetProfilePicture(url));
	}

	public IEnumerator GetProfilePicture(string url)
	{
		GameObject go = gameObject;
		WWW loader = new WWW(url);
		yield return loader;
		// The texture is looked up only after the download ends, and it is assigned only when the
		// request reports no error.
		UITexture sprite = go.GetComponent<UITexture>() ?? go.GetComponentInChildren<UITexture>();
		
		if(loader.error == null)
		{
			sprite.mainTexture = loader.texture;
			sprite.MakePixelPerfect();
		}
	}
}
