/*
 * Exposes EventObject to Lua through ToLua, so that Lua's + and - on an event object store the
 * given Lua function and an add or subtract operation, and tostring returns the object's text.
 */
using System;
using LuaInterface;
using UnityEngine;

public class LuaInterface_EventObjectWrap {
	public static void Register(LuaState L) {
		// The metamethods below attach to this class only between BeginClass and EndClass.
		L.BeginClass(typeof(LuaInterface.EventObject), typeof(System.Object), null);
		L.RegFunction("__add", new LuaCSFunction(op_Addition));
		L.RegFunction("__sub", new LuaCSFunction(op_Subtraction));
		L.RegFunction("__tostring", new LuaCSFunction(Lua_ToString));
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int op_Subtraction(IntPtr L) {
		try {
			EventObject obj = (EventObject)ToLua.CheckObject(L, 1, typeof(EventObject));
			// The same object is changed in place and pushed back, so a later + or - overwrites
			// the earlier func and op.
			obj.func = ToLua.CheckLuaFunction(L, 2);
			obj.op = EventOp.Sub;
			ToLua.Push(L, obj);
			return 1;
		} catch (Exception e) {
			// A wrong first argument or a non-function second one becomes a Lua error here.
			return LuaDLL.toluaL_exception(L, e, null);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int op_Addition(IntPtr L) {
		try {
			EventObject obj = (EventObject)ToLua.CheckObject(L, 1, typeof(EventObject));
			obj.func = ToLua.CheckLuaFunction(L, 2);
			obj.op = EventOp.Add;
			ToLua.Push(L, obj);
			return 1;
		} catch (Exception e) {
			return LuaDLL.toluaL_exception(L, e, null);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int Lua_ToString(IntPtr L) {
		object obj = ToLua.ToObject(L, 1);

		// A null object gives Lua nil rather than a string.
		if (obj != null)
			LuaDLL.lua_pushstring(L, obj.ToString());
		else
			LuaDLL.lua_pushnil(L);

		return 1;
	}
}
