/*
 * Forwards pointer down, up and click to the Lua CallUIEvent function. It passes the event name
 * with this control's panel and control names, which Lua uses to route the event.
 */
using UnityEngine;
using LuaInterface;
using UnityEngine.EventSystems;

public class UnityButtonToLua : MonoBehaviour, IEventSystemHandler, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler 		//C#Mono
{
    public string m_panelName;		//C#Mono        //回调所用的Panel名
    public string m_CtrlName;		//C#Mono        //回调所用的Panel控件

	void Start ()
	{}
	
	public void OnPointerClick(PointerEventData eventData)		//C#Mono
	{
	    UnityToLua.CallLua("CallUIEvent", "Click", m_panelName, m_CtrlName);
        // Only clicks play the UI sound, and PlaySound skips it when the sound volume is below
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
}
