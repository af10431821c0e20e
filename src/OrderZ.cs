/*
 * Sets the sprite's sorting order each frame from its screen y, so sprites lower on screen draw on
 * top; isFlip reverses this.
 */
using UnityEngine;

public class OrderZ : MonoBehaviour {

    public bool isFlip;

    SpriteRenderer sp;
    Camera cam;
    void Start () {
        cam = Camera.main;
        sp = GetComponent<SpriteRenderer>();
    }
	
	// Update is called once per frame
	void Update () {
        int order = (int)cam.WorldToScreenPoint(transform.position).y;
        if (!isFlip)
        {
            order = Screen.height - order;
        }
        sp.sortingOrder = order;
    }
}
