/*
 * Forwards pointer down, up, click and drag to the Lua CallUIEvent function. It passes the event
 * name and this control's m_panelName and m_CtrlName, so one Lua handler can route events from
 * many controls.
 */
using UnityEngine;
using LuaInterface;
using UnityEngine.EventSystems;

public class UnityDragButtonToLua : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler 		//C#Mono
{
    public string m_panelName;		//C#Mono        //回调所用的Panel名
    public string m_CtrlName;		//C#Mono        //回调所用的Panel控件

    void Start()
    {

    }

    public void OnPointerClick(PointerEventData eventData)		//C#Mono
    {
        UnityToLua.CallLua("CallUIEvent", "Click", m_panelName, m_CtrlName);
        // Click is the only event with a sound, and it stays silent when the sound volume is below
        // 0.01.
        SoundControl.PlaySound("sound_ui_click");
    }

    public void OnPointerDown(PointerEventData eventData)		//C#Mono
    {
        UnityToLua.CallLua("CallUIEvent", "Down", m_panelName, m_CtrlName);
    }

    public void OnPointerUp(PointerEventData eventData)		//C#Mono
    {
        UnityToLua.CallLua("CallUIEvent", "Up", m_panelName, m_CtrlName);
    }

    /// <summary>
    /// Runs on each pointer move during a drag, so Lua receives "Drag" many times per gesture
    /// without position data.
    /// </summary>
    public void OnDrag(PointerEventData eventData)		//C#Mono
    {
        UnityToLua.CallLua("CallUIEvent", "Drag", m_panelName, m_CtrlName);
    }
}
