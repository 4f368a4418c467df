/*
 * Replays the animName state on Animator layer 0 every time the object is enabled.
 */
using UnityEngine;

public class TXAnim : MonoBehaviour
{
    private Animator Anim;

    public string animName = string.Empty;

    void OnEnable()
    {
        if (Anim == null)
        {
            Anim = transform.GetComponent<Animator>();
        }

        Anim.Play(animName, 0);
    }
}
