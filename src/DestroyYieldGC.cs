/*
 * Enable starts a coroutine that waits timer seconds, then deactivates the object if hide is set
 * or destroys it otherwise; Disable cancels a pending wait.
 */
using System.Collections;
using UnityEngine;

public class DestroyYieldGC : MonoBehaviour {
    public float timer = 0f;
    public bool hide = false;
    void OnEnable() {
    }
    void OnDisable() {
    }
    public void Enable() {
        StartCoroutine("yieldDo");
    }
    public void Disable() {
        StopCoroutine("yieldDo");
    }

    IEnumerator yieldDo() {
        yield return new WaitForSeconds(timer);
        if (hide) {
            gameObject.SetActive(false);
        } else {
            Destroy(gameObject);
        }
    }
}
