using UnityEngine;

/// <summary>
/// The flash shown where two pieces hit each other.
/// </summary>
public class Flare : MonoBehaviour
{
    public static Flare Instance;

    public Animator anim;

    void Awake()
    {
        Instance = this;
    }

    public void Set(Vector2 point)
    {
        transform.position = new Vector3(point.x, point.y, transform.position.z);
        anim.SetTrigger("play");
    }
}
