using UnityEngine;

/// <summary>
/// Shared waiting indicator controlled through static calls.
/// </summary>
public class Waiting : MonoBehaviour {
    public GameObject obj;
    private static GameObject target;

    // Use this for initialization
    void Start() {
        // Calls made before Start runs find target null and have no effect.
        target = obj;
    }

    /// <summary>
    /// True shows the indicator and false hides it.
    /// </summary>
    public static void WaitStatus(bool show)
    {
        if (show)
        {
            if (target!=null)
            {
                target.SetActive(true);
            }
        }
        else {
            if (target != null) {
                target.SetActive(false);
            }
        }
    }
}
