  /*
   * Sends the player's save to the backend for the current social network and applies its reply.
   * Post builds a form with a hashed token, the network's client access token and the save as
   * JSON, then a coroutine posts it and hands the body to a handler that may replace the save,
   * store VK profile fields and refresh level buttons and friends. The controller is a scene
   * singleton, created and kept across scene loads when none exists.
   */
  using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.Domain;
using Assets.Scripts.Domain.Social;
using JsonFx.Json;
using UnityEngine;
using System.Collections;

public class BackdropAPIController : MonoBehaviour
{
	private static BackdropAPIController mInstance;

	private static readonly byte[] BACKDROP_TOKEN = Encoding.UTF8.GetBytes("<backdrop-token>");

	public static BackdropAPIController instance
	{
		get
		{
			if (mInstance == null)
			{
				// try to find an instance in the scene
				mInstance = FindObjectOfType(typeof(BackdropAPIController)) as BackdropAPIController;
	
				// if failed to find an instance, create it
				if (mInstance == null)
				{
					var instanceHolderGo = new GameObject("_BackdropAPIController");
					// DontDestroyOnLoad keeps the created holder, and any coroutine it runs, alive
					// across scene loads.
					DontDestroyOnLoad(instanceHolderGo);
					mInstance = instanceHolderGo.AddComponent<BackdropAPIController>();
				}
			}
			return mInstance;
		}
	}

	public void InitAPI()
	{
		Debug.Log("Backdrop controller is started");
	}

	public void Post(Save save)
	{
		// Nothing is sent while the device reports no network.
		if(Application.internetReachability == NetworkReachability.NotReachable)
			return;

		WWWForm form = new WWWForm();
		form.AddField("backdropToken", CalculateMD5Hash(BACKDROP_TOKEN));
		var settings = ServiceController.instance.settings;
		// A null token is sent as an empty field.
		form.AddField("clientAccessToken", (ServiceController.instance.socialNetwork is VKSocialNetwork ? settings.vkClientAccessToken : settings.fbClientAccessToken) ?? string.Empty);
		form.AddField("save", JsonWriter.Serialize(ServiceController.instance.save));

		StartCoroutine(Get(ServiceController.instance.socialNetwork.postUrl, form, s =>
		{
            // Bodies without a brace, such as a plain error text or an empty reply, are ignored.
            if(s.Contains("{"))
            {
                Response response = JsonReader.Deserialize<Response>(s);
                if(response.betterSave != null)
                {
                    ServiceController.instance.save = response.betterSave;
                    ServiceController.instance.SaveGame(false);
                }

                // Applied after any better save, so the VK fields land in the replaced save and
                // are not lost with it.
                if(response.vkProperties != null)
                {
                    ServiceController.instance.save.vkPhotoUrl = response.vkProperties.vkPhotoUrl;
                    ServiceController.instance.save.vkFirstName = response.vkProperties.vkFirstName;
                    ServiceController.instance.save.vkLastName = response.vkProperties.vkLastName;
                    ServiceController.instance.SaveGame(false);
                    // The greeting names the VK player only once the server has told the name.
                    if (ViewModel.UI.SettingsView.IsVisible)
                        ViewModel.UI.SettingsView.Open();
                }

                LevelsController.instance.UpdateLevelButtons(false);
                LevelsController.instance.UpdateFriends(response.friends);
                ServiceController.instance.lastFriendsResponse = response;
            }
		}));
	}

	IEnumerator Get(string url, WWWForm form, System.Action<string> resultProcessor)
	{
		WWW www = new WWW(url, form);
		yield return www;
		Debug.Log("BackdropAPIController: " + www.url);
		Debug.Log("BackdropAPIController: " + www.text);
		if (resultProcessor != null)
			resultProcessor(www.text);

	}

	/// <summary>
	/// Returns the MD5 digest as uppercase hex, two characters per byte: 16 bytes give 32
	/// characters, a byte 10 gives "0A".
	/// </summary>
	public string CalculateMD5Hash(byte[] bytes)
	{
		MD5 md5 = new MD5CryptoServiceProvider();
		byte[] hash = md5.ComputeHash(bytes);
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("X2"));
		}

		return sb.ToString();
	}
}
