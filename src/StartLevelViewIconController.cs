using UnityEngine;

/// <summary>
/// The picture of the best player of a level, on the start and win screens.
/// </summary>
public class StartLevelViewIconController : MonoBehaviour
{
    public UITexture picture;

    public void SetPicture(Texture2D texture)
    {
        picture.mainTexture = texture;
    }
}
