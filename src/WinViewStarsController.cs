using UnityEngine;

public class WinViewStarsController : MonoBehaviour 
{
	private void Start () 
    {
        // Replaces the array on every Start, so the slots follow the order of the sliders found
        // below.
        ViewModel.UI.WinView.StarAnimations = new Animation[3];

	    var sliders = transform.GetComponentsInChildren<NguiSliderBinding>();

	    // Paths are numbered from 1, while the array index starts at 0.
	    var i = 1;
        foreach (var slider in sliders)
        {
            ViewModel.UI.WinView.StarAnimations[i - 1] = slider.GetComponent<Animation>();
            slider.Path = string.Format("WinView.Star{0}Value", i++);
        }
	}
}
