using UnityEngine;

/// <summary>
/// Item of a horizontal Scroll; Width must be set, as the scroll reads it for spacing.
/// </summary>
public class ScrolElement : MonoBehaviour {

    // ! Обязательно укажите для работы !//
    public float Width;
    public float Height;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
