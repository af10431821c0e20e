using UnityEngine;

public class ParentRotation : MonoBehaviour {

    public bool freezRotation;

    Quaternion oldRotation;
    // Use this for initialization
    void Start () {
        oldRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
        // Keeps the starting world rotation while the parent turns.
        if(freezRotation == true)
        {
            transform.rotation = oldRotation;
        }
	}
}
