/*
 * Tutorial finger pointer that traces a path of board points and loops. RunPointer stores the
 * points and fades the object out, then calls Run after 3 seconds. Run moves to the first point
 * and fades in with the finger pressed, and DoNext tweens between points while advancing cursor.
 * At the last point FingerUp shows the raised finger, holds, fades out, and calls Run again after
 * 0.1 seconds. Stop removes the tweens and hides the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PointerController : MonoBehaviour 
{
	private static PointerController mInstance = null;

	public static PointerController instance
	{
		get
		{   
			if (mInstance == null) 
			{
				mInstance = FindObjectOfType(typeof (PointerController)) as PointerController;
				if (mInstance == null)
				{
					GameObject singleton = new GameObject("_" + typeof(PointerController));
					mInstance = singleton.AddComponent<PointerController>();
				}
			}
			
			return mInstance;
		}
	}

	public int cursor{
		get;
		set;
	}

	public GameObject fingerDown;
	public GameObject fingerUp;

	public List<string> points = new List<string>();

	public void RunPointer(List<string> pPoints)
	{
		points = pPoints;
		gameObject.SetActive(true);


		// Tweens left over from an earlier run are removed so they cannot fire callbacks into the
		// new one.
		DestroyTweens();

		TweenAlpha.Begin(gameObject, 0.5f, 0.0f);

		Invoke("Run",3f);
		
	}

	public void Stop()
	{
		DestroyTweens();
		gameObject.SetActive(false);
		// Moves the object off to the side besides deactivating it.
		gameObject.transform.localPosition = new Vector3(-2000, 0,0);
	}

	private void DestroyTweens()
	{
		var tween = gameObject.GetComponent<TweenAlpha>();
		if(tween != null)
			Destroy(tween);
		var pos = gameObject.GetComponent<TweenPosition>();
		if(pos != null)
			Destroy(pos);
	}

	public void Run()
	{
		FingerDown(DoNext);
	}

	/// <summary>
	/// Each position tween calls DoNext again when it finishes. With three points, cursor goes 0→1,
	/// then 1→2, and at 2 (Count-1) the finger lifts.
	/// </summary>
	public void DoNext()
	{
		if(cursor == points.Count-1)
		{
			FingerUp(delegate{
				Invoke("Run",0.1f);
			});
		}
		else{
			TweenPosition posTween = UITweener.Begin<TweenPosition>(gameObject, 0.4f);
			posTween.from = GameboardController.instance.GetPosition(points[cursor]);
			posTween.style = UITweener.Style.Once;
			posTween.to = GameboardController.instance.GetPosition(points[cursor+1]);
			// cursor is advanced after both ends of the tween are read, so the next call starts
			// from the point just reached.
			this.cursor++;
			posTween.onFinished.Clear();
			posTween.onFinished.Add(new EventDelegate(DoNext));
		}
	}

	public void FingerDown(Action callback)
	{
		// Every loop restarts at the first point, so points must not be empty.
		this.cursor = 0;
		gameObject.transform.localPosition = GameboardController.instance.GetPosition(points[0]);


		TweenAlpha tw = UITweener.Begin<TweenAlpha>(gameObject, 1f);
		tw.from = 0;
		tw.to = 1;
		tw.onFinished.Clear();
		tw.onFinished.Add(new EventDelegate(delegate {
			fingerDown.SetActive(true);
			fingerUp.SetActive(false);
			callback();
		}));

	}

	public void FingerUp(EventDelegate.Callback onFinished)
	{
		gameObject.transform.localPosition = GameboardController.instance.GetPosition(points[points.Count-1]);
		fingerDown.SetActive(false);
		fingerUp.SetActive(true);
		// A 1-to-1 alpha tween changes nothing visible and works as a 0.3-second pause before the
		// fade-out.
		TweenAlpha delay = UITweener.Begin<TweenAlpha>(gameObject, 0.3f);
		delay.from = 1;
		delay.to = 1;
		delay.onFinished.Clear();
		delay.onFinished.Add(new EventDelegate(delegate{
			TweenAlpha tw = UITweener.Begin<TweenAlpha>(gameObject, 0.3f);
			tw.from = 1;
			tw.to = 0;
			tw.onFinished.Clear();
			tw.onFinished.Add(new EventDelegate(onFinished));
		}));
	}
}
