using Assets.Scripts.Domain;
using UnityEngine;

/// <summary>
/// The level designer's inspector fields: the editor mode, playing a named level on start, and
/// the settings and size of the level being made.
/// </summary>
public class EditorController : MonoBehaviour
{
    private static EditorController mInstance;

    public bool isEditor;
    public bool isRunOnStart;
    public string loadFileName;
    public int editorCols = 5;
    public int editorRows = 7;
    public bool disableAutoCount;
    public PuzzleSettings PuzzleSettings = new PuzzleSettings();

    public static EditorController instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType(typeof(EditorController)) as EditorController;
                if (mInstance == null)
                {
                    var obj = new GameObject("_" + typeof(EditorController));
                    mInstance = obj.AddComponent<EditorController>();
                }
            }
            return mInstance;
        }
    }
}
