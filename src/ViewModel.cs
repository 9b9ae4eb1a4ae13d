/*
 * Component that builds the UI context in Awake and hands it to the NGUI root context; the static
 * UI accessor finds the component lazily.
 */
using UnityEngine;
using EZData;
using System;
using Assets.Scripts.NData;

[Serializable]
public class ViewModel : MonoBehaviour
{
	public NguiRootContext View;
	private static ViewModel mInstance = null;
	private UI _UI { get; set; }
	public static UI UI 
	{ 
		get 
		{
			// Returns null until Awake has run on the found component.
			return instance._UI;
		}
	}
	private static ViewModel instance
	{
		get
		{   
			return mInstance ?? (mInstance = FindObjectOfType(typeof(ViewModel)) as ViewModel);
		}
	}
	private void Awake()
	{
		_UI = new UI();
		View.SetContext( _UI );
	}
}
