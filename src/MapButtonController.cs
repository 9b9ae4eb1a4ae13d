/*
 * One level button on the map. LevelsController sets its number or label, icon, enabled state and
 * stars, and a click checks lives before opening the level's start popup. nextNormalLevel links a
 * bonus button to its regular button.
 */
using Assets.Scripts.Domain;
using Assets.Scripts.NData;

using UnityEngine;

public class MapButtonController : MonoBehaviour
{
	public MapButtonController nextNormalLevel;

    public string lvlName { get; set; }

    private int number;

    public void SetNumber(int n)
    {
        this.number = n;
        gameObject.GetComponentInChildren<UILabel>().text = number.ToString();
    }

    public void SetName(string levelName)
    {
        gameObject.GetComponentInChildren<UILabel>().text = levelName;
    }

    public int GetNumber()
    {
        return this.number;
    }

    public void SetClawSprite(string spriteName)
    {
        transform.FindChild("Active").gameObject.GetComponent<UISprite>().spriteName = spriteName;
    }

    public void SetEnabled(bool isEnabled)
    {
        transform.FindChild("Passive").gameObject.SetActive(!isEnabled);
        // A radius of 0 makes the collider too small to be clicked.
        gameObject.GetComponent<SphereCollider>().radius = isEnabled ? 90 : 0;
    }

    public void SetStar(int n)
    {
        var allStars = gameObject.transform.FindChild("Stars");

        // Star k lights when n is at least k, so 2 lights the first two stars and any value above
        // 3 lights all three.
        allStars.FindChild("Star1").GetComponent<UISprite>().spriteName = n > 0 ? "LevelStarActive" : "LevelStarPassive";
        allStars.FindChild("Star2").GetComponent<UISprite>().spriteName = n > 1 ? "LevelStarActive" : "LevelStarPassive";
        allStars.FindChild("Star3").GetComponent<UISprite>().spriteName = n > 2 ? "LevelStarActive" : "LevelStarPassive";
    }

    public void PlayNewLevelOpensAnimation()
    {
        SetClawSprite("LevelIconActive");
        var animation = gameObject.GetComponent<Animation>();
        animation.Play("NewLevelOpens");
    }

    public void OnNewLevelAnimationFinished()
    {
        // Opens the start popup for this button's level, so lvlName must already be set.
        ViewModel.UI.StartLevelView.Open(lvlName);
    }

    void OnClick() // called by NGUI
    {
        // Asks for one life: the first callback opens the level's start popup, the second opens
        // the lives popup.
        ServiceController.instance.CheckLifes(1, () =>
        {
             MapController.StartLevel(lvlName);
        }, () => ViewModel.UI.AddLifesView.OpenIt());
    }
}
