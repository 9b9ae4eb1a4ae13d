/*
 * Static entry point that opens the start popup for a named level.
 */
using Assets.Scripts.Domain;
using Assets.Scripts.NData;

using UnityEngine;

public class MapController : MonoBehaviour
{
    public static void StartLevel(string levelName)
    {
        ViewModel.UI.StartLevelView.Open(levelName);
    }
}
