/*
 * Counts up the win screen's score: SetScore steps the shown score toward the total, recomputes
 * three star fill values and reschedules itself every 0.02 s until the total is reached, playing a
 * star's animation when its value first reaches 1. A lazily found singleton gives access, and
 * OnWinViewAnimationFinished forwards to onFinished if one is set.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class WinViewController : MonoBehaviour 
{
    #region Singleton

    private static WinViewController mInstance;

    public static WinViewController instance
    {
        get
        {
            // Reuses a scene instance if one exists; otherwise it creates one.
            if (mInstance == null)
            {
                mInstance = FindObjectOfType(typeof(WinViewController)) as WinViewController;

                if (mInstance == null)
                {
                    var obj = new GameObject("_" + typeof(WinViewController));
                    mInstance = obj.AddComponent<WinViewController>();
                }
            }
            return mInstance;
        }
    }

    #endregion

	public Action onFinished { get; set; }

	public void OnWinViewAnimationFinished()
	{
		InvokeOnFinished();
	}

	public void InvokeOnFinished()
	{
		if (onFinished == null) return;
		onFinished();
	}

	#region Score
    public void SetScore()
	{
		var winView = ViewModel.UI.WinView;

	    // Clamps and returns without rescheduling, which ends the Invoke loop.
	    if (winView.Score >= winView.scores)
	    {
            winView.Score = winView.scores;
	        return;
	    }

	    // Each tick adds one hundredth of the goal, at least one, so reaching a goal of 10000 takes
	    // about 100 ticks; the last tick stops at the total.
	    winView.Score = Math.Min(winView.scores, winView.Score + Math.Max(1, winView.puzzle.Settings.scoreGoal / 100));

	    // Star 1 fills over the first 60% of the goal, and stars 2 and 3 each fill over the next
	    // 20%; with a goal of 1000 and a score of 700, the values are about 1.17, 0.5 and -0.5.
	    var star1 = winView.puzzle.Settings.scoreGoal * 0.6f;
	    var star2 = winView.puzzle.Settings.scoreGoal * 0.2f;

        var lastValues = new[] { winView.Star1Value, winView.Star2Value, winView.Star3Value };

	    winView.Star1Value = winView.Score/star1;
	    winView.Star2Value = (winView.Score - star1)/star2;
	    winView.Star3Value = (winView.Score - star1 - star2)/star2;

        TryToEmitStars(lastValues, new[] { winView.Star1Value, winView.Star2Value, winView.Star3Value });
        Invoke("SetScore", 0.02f);
    }

    private void TryToEmitStars(float[] prevValues, float[] currValues)
    {
        for (var i = 0; i < 3; i++)
        {
            if (prevValues[i] < 1 && currValues[i] >= 1)
            {
                EmitStars(i);
            }
        }
    }

    private void EmitStars(int starNumber)
    {
        ViewModel.UI.WinView.StarAnimations[starNumber].Play("StarComplete");
    }

    #endregion
}
