/*
 * Runs the onFinished callback, if set, when an animation finishes.
 */
using System;
using UnityEngine;

public class AnimationController : MonoBehaviour
{
	public Action onFinished;

	public void OnAnimationFinished()
	{
		if (onFinished != null)
			onFinished();
	}
}
