/*
 * Contract for loading a texture from a URL and handing it to a callback.
 */
using System;
using UnityEngine;

public interface IWwwLoader
{
    void LoadTexture(string url, Action<Texture2D> callback);
}
