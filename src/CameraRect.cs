/*
 * Letterboxes the main camera for three aspect-ratio bands, keeping one static instance and
 * recomputing the viewport only when Camera.main changes.
 */
using UnityEngine;

public class CameraRect : MonoBehaviour {

    public static CameraRect instance;

    public Camera cam;

    void Awake () {
        if (instance != null) {
            DestroyObject(gameObject);
            return;
        }
        instance = this;
    }
	
	// Update is called once per frame
	void Update () {
	    if(cam != Camera.main)
        {
            cam = Camera.main;
            SetRect();
        }
    }

    /// <summary>
    /// Resets to full screen first, so other ratios stay unclipped; e.g. 1600x1000 gives 1.6,
    /// inside 1.58 to 1.62, which yields y 0.05 and height 0.90.
    /// </summary>
    void SetRect() {
        float aspectRatio = (float)Screen.width / Screen.height;

        cam.rect = new Rect(0, 0, 1, 1);

        if (aspectRatio > 1.58 && aspectRatio < 1.62)
        {
            cam.rect = new Rect(0, 0.05f, 1, 0.90f);
        }

        if (aspectRatio > 1.31 && aspectRatio < 1.35)
        {
            cam.rect = new Rect(0, 0.125f, 1, 0.75f);
        }

        if (aspectRatio > 1.48 && aspectRatio < 1.52)
        {
            cam.rect = new Rect(0, 0.0825f, 1, 0.845f);
        }
    }
}
