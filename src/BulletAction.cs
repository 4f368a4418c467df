/*
 * Moves a bullet across a UI plane at 80 units per second, bouncing it off the edges of the area
 * and optionally homing on a target fish. Hits are reported to Lua, after which the bullet spawns
 * a hit effect and deactivates itself.
 */
using UnityEngine;

public class BulletAction : MonoBehaviour {
    public GameObject TargObj;
    RectTransform my;
    RectTransform targetRect;
    public bool others = false;
    /// <summary>
    /// Sprite 1 is shown for other players' bullets and sprite 0 for the local player's.
    /// </summary>
    public UnityEngine.UI.Image image;
    public Sprite[] bulletSprites;
    FishAction targetFish;
    Vector3 point;

    /// <summary>
    /// Name of the Lua function called on a hit, with the bullet's name and the hit object as
    /// arguments.
    /// </summary>
    public string LuaFuc = "OnBulletHitFish";
    // Use this for initialization
    void Start()
    {
        my = gameObject.transform.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        #region 回转
        // Mirrors the yaw at a side wall: 30 degrees becomes 330.
        if (my.anchoredPosition3D.x > 568f || my.anchoredPosition3D.x < -568f)
        {
            my.transform.localEulerAngles = new Vector3(0, 360 - my.transform.localEulerAngles.y, 0);
        }
        // Mirrors the yaw at the top or bottom wall: 30 degrees becomes 150.
        if (my.anchoredPosition3D.z > 320f || my.anchoredPosition3D.z < -320f)
        {
            my.transform.localEulerAngles = new Vector3(0, 180 - my.transform.localEulerAngles.y, 0);
        }
        if (my.transform.localEulerAngles.x != 0)
            my.transform.localEulerAngles = new Vector3(0, my.transform.localEulerAngles.y, 0);

        // Clamps the bullet back into the area and sets y to 0, so it stays in the x-z plane.
        my.anchoredPosition3D = new Vector3(Mathf.Clamp(my.anchoredPosition3D.x, -568f, 568f), 0, Mathf.Clamp(my.anchoredPosition3D.z, -320f, 320f));

        #endregion
        transform.Translate(Vector3.forward * 80 * Time.deltaTime);
        if (TargObj != null)
        {
            if (targetFish == null)
                targetFish = TargObj.GetComponent<FishAction>();
            if (targetRect == null)
                targetRect = TargObj.GetComponent<RectTransform>();

            // Homing is dropped once the fish dies or leaves the 1 to 1135 by 1 to 639 range, and
            // the bullet then flies straight for the rest of this frame.
            if (targetFish.isDie || targetRect.anchoredPosition3D.x < 1f || targetRect.anchoredPosition3D.x > 1135f || targetRect.anchoredPosition3D.z < 1f || targetRect.anchoredPosition3D.z > 639f)
            {
                TargObj = null;
                targetRect = null;
                targetFish = null;
                return;
            }
            else
                transform.LookAt(new Vector3(TargObj.transform.position.x, transform.position.y, TargObj.transform.position.z));
        }

        if (others)
            image.sprite = bulletSprites[1];
        else
            image.sprite = bulletSprites[0];
    }
    void OnTriggerEnter(Collider hit)
    {
        // With a target, only a collision with that target counts; without one, any collider ends
        // the bullet.
        if (TargObj != null)
        {
            if (hit.gameObject.Equals(TargObj))
            {
                // Only the local player's bullets notify Lua; other players' bullets just
                // disappear.
                if (!others)
                {
                    UnityToLua.CallLua(LuaFuc, my.name, hit.gameObject);
                }
                TargObj = null;
                targetFish = null;
                ToDisable();
            }
        }
        else
        {
            if (!others && hit != null)
            {
                UnityToLua.CallLua(LuaFuc, my.name, hit.gameObject);
            }
            TargObj = null;
            targetFish = null;
            ToDisable();
        }

    }
    void ToDisable()
    {
        // Spawns the hit effect at the bullet's position, passed as a vector string.
        UnityToLuaGCFrame.CreatResouce("TX_bullet", "UIS/Canvas/Panel/Bullets", my.anchoredPosition3D.ToString(), "(1, 1, 1)", "(0,0,0)", true, false);
        gameObject.SetActive(false);
    }
    void OnDisable()
    {
        // Clears the cached target so a reactivated bullet starts without one.
        TargObj = null;
        targetFish = null;
        targetRect = null;
    }
}
