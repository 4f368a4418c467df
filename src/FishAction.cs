/*
 * Moves a pooled fish forward each frame and eases its rotation toward tagerRotation while it is
 * alive. When it leaves the map bounds or dies, the fish is deactivated so the pool can reuse it.
 * OnEnable resets the collider and the die animation when it is reused. Pointer events go to Lua,
 * and the GameObject's name is parsed as the fish's integer id.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class FishAction : MonoBehaviour,IPointerClickHandler,IPointerDownHandler,IPointerUpHandler
{

    /// <summary>
    /// Starts true, so a fish does not move until something sets it false; BeDie sets it back to
    /// true.
    /// </summary>
    public bool isDie = true;

    public float moveSpeed = 0.01f;

    public float rotateSpeed = 0.01f;

    public Vector3 tagerRotation;

    private Vector3 rotation;

    private Transform my;

    private Animator animator;

    private float clickWindow=0;

    void Update ()
    {
        Move();        
    }

    public void Move()
    {
        if (isDie)
            return;


        my.Translate (Vector3.forward * moveSpeed * Time.deltaTime);
        // The lerp factor is a small fraction each frame. Example: 0.01 × 0.016 s moves about
        // 0.016% of the remaining angle toward the target.
        my.localRotation = Quaternion.Lerp (my.localRotation, Quaternion.Euler (tagerRotation), rotateSpeed * Time.deltaTime);

        //当鱼的位置超过地图的范围，就移除，使对象池可以回收
        if (my.localPosition.x < -1736 || my.localPosition.x > 2872 || my.localPosition.z < -1280 || my.localPosition.z > 1880)
        {
            // The object name must be an integer string, or int.Parse throws here and in
            // OnPointerClick.
            UnityToLua.CallLua("OnFishDie",int.Parse(my.name),"0");
            this.gameObject.SetActive (false);
        }

        // The click window counts down in unscaled time, and only while the fish is alive, because
        // Move returns early when isDie is true.
        if (clickWindow > 0)
        {
            clickWindow -=  Time.unscaledDeltaTime;
        }

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The first click opens a 2-second window, and any click inside it counts as a double
        // click. The window is not closed after a double click, so a third click within it fires
        // again.
        if (clickWindow>0)
        {
            UnityToLua.CallLua("OnDoubleClickFish",int.Parse(my.name),this.gameObject);
        }
        else
        {
            clickWindow=2;
        }

    }

    public void OnPointerDown(PointerEventData eventData)
    {        
        UnityToLua.CallLua("CallUIEvent","Down","FightPanel","BackPic/backbutton");
    }
    public void OnPointerUp(PointerEventData eventData)
    {        
        UnityToLua.CallLua("CallUIEvent","Up","FightPanel","BackPic/backbutton");
    }

    void OnEnable ()
    {
        // Caches the transform and the child Animator on first enable only; later enables reuse
        // them.
        if (my == null)
        {
            my = this.transform;
            animator = my.GetComponentInChildren<Animator> ();
        }if (animator != null && animator.parameters.Length>0)
        {
            animator.SetBool ("die", false);
        }
        this.GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// Disables the collider first so the dead fish takes no more pointer events. With animator
    /// parameters it plays the die state and deactivates after 1 second; otherwise it deactivates
    /// at once.
    /// </summary>
    public void BeDie ()
    {
            this.GetComponent<Collider> ().enabled = false;
            isDie = true;
            if (animator != null && animator.parameters.Length > 0) 
            {
                animator.SetBool ("die", true);
                StartCoroutine (WaitDisabled ());
            } 
            else 
            {
                this.gameObject.SetActive (false);
            }
    }

    System.Collections.IEnumerator WaitDisabled ()
    {
        yield return new WaitForSeconds (1);
        this.gameObject.SetActive (false);

    }

    /// <summary>
    /// Wraps the angle by at most one turn before clamping. Example: -400 becomes -40, which is
    /// then clamped to the range.
    /// </summary>
    float ClampAngle (float angle, float minAngle, float maxAngle)
    {
        if (angle <= -360)
            angle += 360;
        if (angle >= 360)
            angle -= 360;

        return Mathf.Clamp (angle, minAngle, maxAngle);
    }
}
