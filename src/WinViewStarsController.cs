using UnityEngine;

public class WinViewStarsController : MonoBehaviour 
{
    /// <summary>
    /// Set on the in-game HUD's star bars, which bind to GameboardUIView instead of WinView.
    /// </summary>
    public bool isGameboardUI;

	private void Start () 
    {
        // Replaces the array on every Start, so the slots follow the order of the sliders found
        // below.
        var starAnimations = new Animation[3];
        if (isGameboardUI) ViewModel.UI.GameboardUIView.StarAnimations = starAnimations;
        else ViewModel.UI.WinView.StarAnimations = starAnimations;

	    var sliders = transform.GetComponentsInChildren<NguiSliderBinding>();

	    // Paths are numbered from 1, while the array index starts at 0.
	    var i = 1;
        foreach (var slider in sliders)
        {
            starAnimations[i - 1] = slider.GetComponent<Animation>();
            slider.Path = string.Format((isGameboardUI ? "GameboardUIView" : "WinView") + ".Star{0}Value", i++);
        }
	}
}
