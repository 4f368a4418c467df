using UnityEngine;

/// <summary>
/// Shared waiting indicator controlled through static calls.
/// </summary>
public class Waiting : MonoBehaviour {
    public GameObject obj;
    private static GameObject tager;

    // Use this for initialization
    void Start() {
        // Calls made before Start runs find tager null and have no effect.
        tager = obj;
    }

    /// <summary>
    /// True shows the indicator and false hides it.
    /// </summary>
    public static void WaitStatus(bool T)
    {
        if (T)
        {
            if (tager!=null)
            {
                tager.SetActive(true);
            }
        }
        else {
            if (tager != null) {
                tager.SetActive(false);
            }
        }
    }
}
