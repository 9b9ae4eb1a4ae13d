/*
 * Holds one color variant's eyes, highlight, ear and eye animations, and eye sprites.
 */
using UnityEngine;

public class ColorController : MonoBehaviour
{
    public Transform eyes;
    public Transform highlight;

    public Animation earsAnimation;
    public Animation eyesAnimation;

    public UISprite[] colorEyesSprites; 
}
