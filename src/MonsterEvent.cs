/*
 * Moves a monster object toward a target given as a string and reports clicks on it to Lua. MoveTo
 * and MoveBy parse the string into a Vector3 target and set needMove. Update then eases
 * localPosition toward that target each frame until it is within 0.1 units.
 * RegisterButtonClickEvent attaches a single PointerClick entry to an EventTrigger, which forwards
 * m_Id and the object to the Lua function OnMonsterClicked.
 */
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;

public class MonsterEvent : MonoBehaviour
{
    public int m_MonsterType = 0;
    public int m_CurHP = 0;
    public float m_MoveSpeed = 10 * 0.001f;
    public int m_Id = 0;
    private bool needMove = false;
    private Vector3 targetPosition;
    /// <summary>
    /// Equals 72; used as the y of the line's lower end for RepelSpider monsters.
    /// </summary>
    private static float m_SpiderOffset = 6 * 12;

    private LineRenderer lr;

    public float waitToEscapeTime = 0f;

    void Awake()
    {
    }

    void Start()
    {
        // Only RepelSpider monsters set up a two-point white line of width 0.1, and only if a
        // LineRenderer is already attached.
        if (m_MonsterType == (int)MonsterTypeEnum.RepelSpider)
        {
            lr = GetComponent<LineRenderer>();
            if (lr != null)
            {
                lr.SetVertexCount(2);
                lr.SetColors(Color.white, Color.white);
                lr.SetWidth(0.1f, 0.1f);
            }
        }

    }

    void Update()
    {
        if (needMove)
        {
            float dist = Vector3.Distance(targetPosition, transform.localPosition);
            if (dist > 0.1f)
            {
                // Each frame the Lerp factor m_MoveSpeed * deltaTime closes that fraction of the
                // remaining gap, so motion slows near the target: at the default 0.01 and 60 fps,
                // each step covers about 0.017% of the gap.
                transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, m_MoveSpeed * Time.deltaTime);
                if (m_MonsterType == (int)MonsterTypeEnum.RepelSpider && lr != null)
                {
                    // The endpoints do not depend on the monster's position; they are rewritten
                    // with the same values on every frame of a move.
                    Vector3 start = new Vector3(0, Screen.height * 2, -100);
                    Vector3 end = new Vector3(0, m_SpiderOffset, -100);
                    lr.SetPosition(0, start);
                    lr.SetPosition(1, end);
                }
            }
            else
            {
                // Stopping within 0.1 can leave the object slightly short of the exact target.
                needMove = false;
            }
        }
    }

    EventTrigger.Entry entry;

    public void RegisterButtonClickEvent()
    {
        // The null check stops repeated calls from adding a second entry, which would fire the Lua
        // callback twice per click.
        if (entry == null)
        {
            EventTrigger trigger = GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<EventTrigger>();
            }
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> action = new UnityEngine.Events.UnityAction<BaseEventData>(this.OnPointerClick);
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }
    }

    public void UnRegisterButtonClickEvent()
    {
        if (entry != null)
        {
            EventTrigger trigger = GetComponent<EventTrigger>();
            // Removes only the entry this component added and leaves other trigger entries in
            // place.
            trigger.triggers.Remove(entry);
            entry = null;
        }
    }

    public void OnPointerClick(BaseEventData eventData)
    {
        UnityToLua.CallLua("OnMonsterClicked", m_Id, gameObject);
    }

    public void MoveTo(string _point)
    {
        Vector3 point = MethodLibrary.StrToVec3(_point);
        // The current z is kept, so only x and y change.
        point.z = transform.localPosition.z;
        float distance = Vector3.Distance(point, transform.localPosition);
        // Targets less than 0.01 away are ignored and leave any move already in progress
        // unchanged.
        if (distance < 0.01)
        {
            return;
        }
        // These types are flipped horizontally when moving right and flipped back when moving
        // left.
        if (m_MonsterType == (int)MonsterTypeEnum.SeaAnimal || m_MonsterType == (int)MonsterTypeEnum.SeaAnimal2)
        {
            Vector3 offset = point - transform.localPosition;
            if (offset.x > 0)
            {
                this.transform.localScale = new Vector3(-1, 1, 1);
            }
            else if (offset.x < 0)
            {
                this.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        targetPosition = point;
        needMove = true;
    }

    public void MoveBy(string _point)
    {
        Vector3 point = MethodLibrary.StrToVec3(_point);
        // Offsets with squared length under 0.01, meaning length under 0.1, are ignored; the new
        // target is relative to the current position, not to a pending target.
        if (point.sqrMagnitude < 0.01f)
        {
            return;
        }
        targetPosition = transform.localPosition + point;
        needMove = true;
    }
}
