/// <summary>
/// Exposes UnityDragButtonToLua to a ToLua Lua state. Register declares the class with
/// MonoBehaviour as its base and binds four pointer-event methods, equality, string conversion and
/// two string fields. Each bound function reads its arguments from the Lua stack, with self at
/// index 1, calls the C# member, pushes any result and returns how many values it pushed. Every
/// function except Lua_ToString catches exceptions and passes them to toluaL_exception, so they
/// surface as Lua errors instead of escaping into the native caller.
/// </summary>
public class UnityDragButtonToLuaWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// BeginClass opens the class table, and EndClass closes it, so every RegFunction and
		// RegVar must stay between these two calls.
		L.BeginClass(typeof(UnityDragButtonToLua), typeof(UnityEngine.MonoBehaviour), null);
		L.RegFunction("OnPointerClick", new LuaInterface.LuaCSFunction(OnPointerClick));
		L.RegFunction("OnPointerDown", new LuaInterface.LuaCSFunction(OnPointerDown));
		L.RegFunction("OnPointerUp", new LuaInterface.LuaCSFunction(OnPointerUp));
		L.RegFunction("OnDrag", new LuaInterface.LuaCSFunction(OnDrag));
		// Lua's == on two wrapped objects is routed to op_Equality.
		L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(Lua_ToString));
		// RegVar pairs a getter and a setter, so Lua scripts read and assign obj.m_panelName as if
		// it were a plain field.
		L.RegVar("m_panelName", new LuaInterface.LuaCSFunction(get_m_panelName), new LuaInterface.LuaCSFunction(set_m_panelName));
		L.RegVar("m_CtrlName", new LuaInterface.LuaCSFunction(get_m_CtrlName), new LuaInterface.LuaCSFunction(set_m_CtrlName));
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int OnPointerClick(System.IntPtr L)
	{
		try
		{
			// Exactly two arguments are required: self and the event data. CheckObject throws if
			// either has the wrong type, and the catch turns that into a Lua error.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityDragButtonToLua));
			UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
			obj.OnPointerClick(arg0);
			// Nothing is pushed back, so the result count is 0.
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int OnPointerDown(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityDragButtonToLua));
			UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
			obj.OnPointerDown(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int OnPointerUp(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityDragButtonToLua));
			UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
			obj.OnPointerUp(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int OnDrag(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityDragButtonToLua));
			UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
			obj.OnDrag(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int op_Equality(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			// ToObject does no type check, so either side may be nil. The comparison uses
			// UnityEngine.Object's == operator, which treats a destroyed object as equal to null,
			// so comparing a destroyed button with nil yields true.
			UnityEngine.Object arg0 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			bool o = arg0 == arg1;
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			// One boolean is pushed, so 1 is returned.
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int Lua_ToString(System.IntPtr L)
	{
		// A nil value at index 1 pushes nil rather than a string.
		object obj = LuaInterface.ToLua.ToObject(L, 1);

		if (obj != null)
		{
			LuaInterface.LuaDLL.lua_pushstring(L, obj.ToString());
		}
		else
		{
			LuaInterface.LuaDLL.lua_pushnil(L);
		}

		return 1;
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_m_panelName(System.IntPtr L)
	{
		// o is declared outside the try so that the catch can tell whether self was nil.
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			// If o is null, the cast gives null and the field read throws. The catch then reports
			// "attempt to index m_panelName on a nil value". A non-null object of another type
			// throws on the cast and keeps its own message.
			UnityDragButtonToLua obj = (UnityDragButtonToLua)o;
			string ret = obj.m_panelName;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index m_panelName on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_m_CtrlName(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)o;
			// The getter works the same way as get_m_panelName, only for m_CtrlName.
			string ret = obj.m_CtrlName;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index m_CtrlName on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_m_panelName(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)o;
			// Argument 2 is checked as a string before the field is written, so a bad value leaves
			// m_panelName unchanged.
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.m_panelName = arg0;
			// A setter pushes nothing, so it returns 0.
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index m_panelName on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_m_CtrlName(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityDragButtonToLua obj = (UnityDragButtonToLua)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			// The setter follows the same order as set_m_panelName: validate first, then assign.
			obj.m_CtrlName = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index m_CtrlName on a nil value" : e.Message);
		}
	}
}
