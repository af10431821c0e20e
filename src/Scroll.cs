/*
 * A horizontal drag scroller for ScrolElement children. Start places the children left to right,
 * each one advanced by its width plus padding, and computes the scroll limit maxSeekX. Update
 * tracks drags that begin inside the band between minTouchY and maxTouchY. It turns each frame's
 * movement into a velocity posX, adds that to seekX with decay, clamps seekX, and repositions
 * every child offset by -seekX.
 */
using UnityEngine;
using System.Collections.Generic;

public class Scroll : MonoBehaviour {

    List<ScrolElement> elements;
    
    public float padding;

    public float minX = 0;
    public float maxX = 0;
    public float seekX = 0;
    public float maxSeekX = 0;
    public float minSeekX = 0;
    public float SelectX = 0;
    float posX = 0;

    public float minTouchY = 0;
    public float maxTouchY = 0;

    // Use this for initialization
    void Start () {
        elements = new List<ScrolElement>();

        int cnt = 0;
        float tmpValue = 0;
        // Examin elements
        foreach (var childe in transform.GetComponentsInChildren<ScrolElement>())
        {
            elements.Add(childe);

            // The first child's centre sits half its width plus padding from the origin, and each
            // later one is advanced by its own full width plus padding. With widths of 2 and
            // padding 0.5, the positions are 1.5 and then 4.
            if (cnt > 0) { maxX += childe.Width + padding; }
            else { maxX += childe.Width / 2 + padding; }

            childe.transform.localPosition = new Vector3(maxX, 0);

            tmpValue = childe.Width;

            cnt++;
        }

        float cameraWidth = OrthographicWidth();

        // When all content fits on screen, maxSeekX keeps its inspector value, so no scroll range
        // is computed.
        if(cameraWidth > maxX)
        {
            maxX = 0;
        }

        minX = padding;

        if (maxX > cameraWidth)
        {
            // tmpValue holds the last child's width. With cameraWidth 5, maxX 20, a last width of
            // 2 and padding 0.5, the limit is 20 - 10 + 1 + 0.25 = 11.25.
            maxSeekX = maxX - cameraWidth - cameraWidth + tmpValue / 2 + padding / 2;
        }

        minSeekX = 0;
    }

    /// <summary>
    /// orthographicSize is half the view height, so this returns half the visible width in world
    /// units.
    /// </summary>
    float OrthographicWidth()
    {
        float camaraSize = Camera.main.orthographicSize;
        float aspect = (float)Screen.width / Screen.height;
        float width = camaraSize * aspect;

        return width;
    }
	
	// Update is called once per frame
	void Update () {

	    if(Input.GetMouseButtonDown(0))
        {
            var touchY = Camera.main.ScreenToWorldPoint(Input.mousePosition).y;
            
            // Presses outside the band leave SelectX unchanged, so touches elsewhere do not start
            // a drag.
            if(touchY > minTouchY && touchY < maxTouchY)
            {
                SelectX = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
            }
        }

        if(Input.GetMouseButton(0))
        {
            var touchY = Camera.main.ScreenToWorldPoint(Input.mousePosition).y;
            
            if (touchY > minTouchY && touchY < maxTouchY)
            {
                // posX is the previous X minus the current X, so dragging left gives a positive
                // value that increases seekX.
                posX = SelectX - Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
                SelectX = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
            }
        }

        // This block runs every frame, including after release, so the scroll keeps gliding.
        if(Mathf.Abs(posX) >= 0)
        {
            seekX += posX;

            // Velocity decays by a factor of 1.05 per frame, for example 1.0, then 0.952, then
            // 0.907.
            posX = posX / 1.05f;

            if(seekX > maxSeekX)
            {
                seekX = maxSeekX;
            }

            if(seekX < minSeekX)
            {
                seekX = minSeekX;
            }

            // After clamping, seekX is always in range, and the children are laid out with the
            // same spacing as in Start, shifted left by seekX.
            if (seekX <= maxSeekX && seekX >= minSeekX)
            {
                int cnt = 0;
                float tmpCorrect = -seekX;
                foreach (var childe in elements)
                {
                    if (cnt > 0) { tmpCorrect += childe.Width + padding; }
                    else { tmpCorrect += childe.Width / 2 + padding; }

                    childe.transform.localPosition = new Vector3(tmpCorrect, 0);

                    cnt++;
                }
            }
        }
        
	}
}
