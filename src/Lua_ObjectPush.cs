/*
 * Binds two MonoBehaviour components to Lua, exposing their methods and fields as Lua functions
 * and properties. Each Register call opens a class with MonoBehaviour as its base, registers
 * callbacks under Lua names and closes it with EndClass. Every callback reads its arguments from
 * the Lua stack and returns the count of values it pushed back. Most callbacks turn a thrown
 * exception into a Lua error through toluaL_exception.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LuaInterface;


/// <summary>
/// 析构延时GC
/// </summary>
public class DestroyYieldGCWrap
{
	/// <summary>
	/// The names given here are what Lua code uses; __eq and __tostring become the metamethods for
	/// equality and string conversion.
	/// </summary>
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(DestroyYieldGC), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("Enable", new LuaCSFunction(Enable));
		L.RegFunction("Disable", new LuaCSFunction(Disable));
		L.RegFunction("__eq", new LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaCSFunction(Lua_ToString));
		L.RegVar("timer", new LuaCSFunction(get_timer), new LuaCSFunction(set_timer));
		L.RegVar("hide", new LuaCSFunction(get_hide), new LuaCSFunction(set_hide));
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Enable(IntPtr L)
	{
		try
		{
			// Exactly one argument, the component itself, is required; CheckObject is given the
			// expected type, unlike the ToObject calls in the property accessors.
			ToLua.CheckArgsCount(L, 1);
			DestroyYieldGC obj = (DestroyYieldGC)ToLua.CheckObject(L, 1, typeof(DestroyYieldGC));
			obj.Enable();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Disable(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			DestroyYieldGC obj = (DestroyYieldGC)ToLua.CheckObject(L, 1, typeof(DestroyYieldGC));
			obj.Disable();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Equality(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			// A value that is not a UnityEngine.Object makes the cast throw, and the catch turns
			// that into a Lua error.
			UnityEngine.Object arg0 = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			// Uses Unity's overloaded == for UnityEngine.Object, so a destroyed component compares
			// equal to a null reference.
			bool o = arg0 == arg1;
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Lua_ToString(IntPtr L)
	{
		// Has no try block; a null object gives Lua nil instead of a string.
		object obj = ToLua.ToObject(L, 1);

		if (obj != null)
		{
			LuaDLL.lua_pushstring(L, obj.ToString());
		}
		else
		{
			LuaDLL.lua_pushnil(L);
		}

		return 1;
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_timer(IntPtr L)
	{
		// obj is declared outside the try so the catch can tell a nil self from other failures and
		// report an index-on-nil message for that case.
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			// ToObject does no type check here; a self of another type fails at this cast and is
			// reported with the exception's own message.
			DestroyYieldGC o = (DestroyYieldGC)obj;
			float ret = o.timer;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj == null ? "attempt to index timer on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_hide(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			DestroyYieldGC o = (DestroyYieldGC)obj;
			bool ret = o.hide;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj == null ? "attempt to index hide on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_timer(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			DestroyYieldGC o = (DestroyYieldGC)obj;
			// luaL_checknumber raises a Lua error if the second argument is not a number; the
			// double it returns is narrowed to float.
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			o.timer = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj == null ? "attempt to index timer on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_hide(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			DestroyYieldGC o = (DestroyYieldGC)obj;
			bool arg0 = LuaDLL.luaL_checkboolean(L, 2);
			o.hide = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj == null ? "attempt to index hide on a nil value" : e.Message);
		}
	}
}


/// <summary>
/// 支持 表情
/// </summary>
public class EmojiFilterWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(EmojiFilter), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("OnInputChange", new LuaCSFunction(OnInputChange));
		L.RegFunction("__eq", new LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaCSFunction(Lua_ToString));
		L.RegVar("input", new LuaCSFunction(get_input), new LuaCSFunction(set_input));
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int OnInputChange(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			EmojiFilter obj = (EmojiFilter)ToLua.CheckObject(L, 1, typeof(EmojiFilter));
			obj.OnInputChange();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Equality(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Object arg0 = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			bool o = arg0 == arg1;
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Lua_ToString(IntPtr L)
	{
		object obj = ToLua.ToObject(L, 1);

		if (obj != null)
		{
			LuaDLL.lua_pushstring(L, obj.ToString());
		}
		else
		{
			LuaDLL.lua_pushnil(L);
		}

		return 1;
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_input(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			EmojiFilter o = (EmojiFilter)obj;
			UnityEngine.UI.InputField ret = o.input;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj == null ? "attempt to index input on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_input(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			EmojiFilter o = (EmojiFilter)obj;
			// Unlike the self argument, the new value is type-checked as an InputField by
			// CheckUnityObject.
			UnityEngine.UI.InputField arg0 = (UnityEngine.UI.InputField)ToLua.CheckUnityObject(L, 2, typeof(UnityEngine.UI.InputField));
			o.input = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj == null ? "attempt to index input on a nil value" : e.Message);
		}
	}
}
