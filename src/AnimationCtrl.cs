/*
 * Destroys its own GameObject once OnAnimationEnd is invoked; Start and Update do nothing.
 */
using UnityEngine;

public class AnimationCtrl : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    void OnAnimationEnd()
    {
        Destroy(gameObject);
    }
}
