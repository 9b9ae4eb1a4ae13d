/*
 * Scene singleton that turns a screen position into coordinates relative to the game board, in UI
 * units. Awake caches the UI camera, the board object and the UI root's manual height, then
 * derives the matching width from the screen aspect. GetMousePosition depends on that cached
 * state.
 */
using UnityEngine;

public class GeometryUtils : MonoBehaviour {

    private static GeometryUtils mInstance = null;

    public static GeometryUtils instance {
        get {
			if (mInstance == null) {
				mInstance = FindObjectOfType(typeof(GeometryUtils)) as GeometryUtils;
				if (mInstance == null) {
					GameObject obj = new GameObject("_GeometryUtils");
					mInstance = obj.AddComponent<GeometryUtils>();				
				}
			}
			return mInstance;
		}
    }

    private Camera _camera;
    private GameObject _gameboard;

    private float _height;
    private float _width;

    void Awake()
    {
        _camera = FindObjectOfType<UICamera>().gameObject.GetComponent<Camera>();
        _gameboard = FindObjectOfType<GameboardController>().gameObject;
        _height = FindObjectOfType<UIRoot>().manualHeight;

        double aspect = (double)UnityEngine.Screen.width / UnityEngine.Screen.height;
        _width = (float)(_height * aspect);
    }

    public Vector2 GetMousePosition(Vector3 mousePosition)
    {
        Vector3 v = _camera.ScreenToViewportPoint(mousePosition); 
        float x = _gameboard.transform.localPosition.x;
        float y = _gameboard.transform.localPosition.y;
        // The viewport point (0..1) is scaled to UI units centred on the screen, then shifted by
        // the board's local position. For example, height 1280 on a 720x1280 screen gives width
        // 720, so viewport (1, 1) with the board at (0, 100) maps to (360, 540).
        return new Vector2(v.x * _width - _width / 2 - x, v.y * _height - _height / 2 - y);
    }
}
