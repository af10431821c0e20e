/*
 * Forces this object's Renderer onto the configured sorting layer and order, also in edit mode,
 * and reapplies them on any frame where they differ.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LayerMode : MonoBehaviour {

    public string layer;
    public int order;

    public Renderer rend;

    void Start () {
        rend = GetComponent<Renderer>();
        if (rend.sortingLayerName != layer || rend.sortingOrder != order)
        {
            rend.sortingLayerName = layer;
            rend.sortingOrder = order;
        }
    }
	
	// Update is called once per frame
	void Update () {
	    if(rend.sortingLayerName != layer || rend.sortingOrder != order)
        {
            // Re-fetches the Renderer if the component changed, so the values land on the current
            // one.
            if (GetComponent<Renderer>() != rend)
            {
                rend = GetComponent<Renderer>();
            }
            rend.sortingLayerName = layer;
            rend.sortingOrder = order;
        }
    }
}
