using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A friend's picture on the map, at the friend's level.
/// </summary>
public class FriendOnMapController : MonoBehaviour
{
    public UITexture picture;

    /// <summary>
    /// Loads the picture and hands it to onLoaded; a failed load hands the default picture.
    /// </summary>
    public void SetPicture(string url, Action<Texture2D> onLoaded)
    {
        StartCoroutine(LoadPicture(url, onLoaded));
    }

    private IEnumerator LoadPicture(string url, Action<Texture2D> onLoaded)
    {
        WWW loader = new WWW(url);
        yield return loader;
        var texture = loader.error == null ? loader.texture : LevelsController.instance.defaultPicture;
        picture.mainTexture = texture;
        onLoaded(texture);
    }
}
