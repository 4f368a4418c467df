// ToLua stand-in: the helper types, the wrap helpers (LuaDLL, ToLua), the script loader
// (LuaFileUtils) and the looper that calls the scripts' update functions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LuaInterface
{
    /// <summary>
    /// Imitates tolua's helper classes on top of KeraLua, NLua and LuaState rather than tolua's
    /// native library.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)] public class NoToLuaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type t) { } }

    public enum EventOp { None = 0, Add = 1, Sub = 2 }
    public class EventObject
    {
        public EventOp op = EventOp.None;
        public LuaFunction func;
        public Type type;
        public EventObject(Type t) { type = t; }
        public override string ToString() => "event:" + type;
    }

    public class LuaByteBuffer
    {
        public byte[] buffer;
        public LuaByteBuffer(byte[] buf) { buffer = buf; }
    }

    public class LuaDelegate
    {
        public LuaFunction func;
        public LuaDelegate(LuaFunction func) { this.func = func; }
    }

    public static class LuaConst
    {
        /// <summary>The folder of unpacked scripts and files; AssetsBundleControl.SetLuaPath sets it.</summary>
        public static string luaDir = string.Empty;
    }

    public static class LuaMisc
    {
        public static string GetTypeName(Type t) => t.IsGenericType
            ? t.FullName.Substring(0, t.FullName.IndexOf('`')) + "<" + string.Join(", ", t.GetGenericArguments().Select(GetTypeName)) + ">"
            : t.FullName.Replace('+', '.');
    }

    public static class LuaCoroutine
    {
        public static MonoBehaviour Host { get; private set; }
        /// <summary>
        /// The state argument is ignored: tolua's Register also adds its coroutine functions, such
        /// as WaitForSeconds, to the state, while this stub only keeps the behaviour as Host.
        /// </summary>
        public static void Register(LuaState state, MonoBehaviour behaviour) => Host = behaviour;
    }

    /// <summary>Finds script files in the bundles in the order added, then under LuaConst.luaDir; names are case-insensitive.</summary>
    public class LuaFileUtils
    {
        public static LuaFileUtils Instance { get; } = new LuaFileUtils();
        readonly List<AssetBundle> bundles = new List<AssetBundle>();

        public void AddSearchBundle(AssetBundle bundle) { if (bundle != null && !bundles.Contains(bundle)) bundles.Add(bundle); }

        public string ReadFile(string fileName)
        {
            string name = fileName.Replace('\\', '/').ToLowerInvariant();
            if (!name.EndsWith(".lua")) name += ".lua";
            foreach (AssetBundle ab in bundles)
            {
                if (ab == null) continue;
                string hit = ab.GetAllAssetNames().FirstOrDefault(a => a == name || a.EndsWith("/" + name) || a == name + ".bytes" || a.EndsWith("/" + name + ".bytes"));
                if (hit != null) return Encoding.UTF8.GetString(((TextAsset)ab.LoadAsset(hit, typeof(TextAsset))).bytes);
            }
            string dir = LuaConst.luaDir;
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                string path = Directory.EnumerateFiles(dir, "*.lua", SearchOption.AllDirectories)
                    .FirstOrDefault(p => p.Replace('\\', '/').ToLowerInvariant().EndsWith("/" + name));
                if (path != null) return File.ReadAllText(path);
            }
            return null;
        }
        internal static string ReadText(string fileName) => Instance.ReadFile(fileName);
    }

    /// <summary>Calls the scripts' Update, LateUpdate and FixedUpdate each frame when they define them.</summary>
    public class LuaLooper : MonoBehaviour
    {
        public LuaState luaState;
        /// <summary>
        /// Calls each function with no arguments and only logs a LuaException, whereas tolua's
        /// looper passes the frame's delta times to Update and FixedUpdate and raises Lua errors.
        /// </summary>
        void Call(string name)
        {
            if (luaState == null) return;
            LuaFunction f = luaState.GetFunction(name, false);
            if (f == null) return;
            try { f.Call(); } catch (LuaException e) { Debug.LogError(e.Message); }
        }
        void Update() => Call("Update");
        void LateUpdate() => Call("LateUpdate");
        void FixedUpdate() => Call("FixedUpdate");
        public void Destroy() { luaState = null; UnityEngine.Object.Destroy(this); }
    }

    public static class LuaDLL
    {
        static KeraLua.Lua S(IntPtr L) => KeraLua.Lua.FromIntPtr(L);
        /// <summary>tolua's native libraries are not in this build: each opener leaves nothing behind.</summary>
        public static int luaopen_pb(IntPtr L) => 0;
        public static int luaopen_lpeg(IntPtr L) => 0;
        public static int luaopen_cjson(IntPtr L) => 0;
        public static int luaopen_cjson_safe(IntPtr L) => 0;
        public static int luaopen_bit(IntPtr L) => 0;
        public static int luaopen_socket_core(IntPtr L) => 0;
        public static void lua_pushboolean(IntPtr L, bool b) => S(L).PushBoolean(b);
        public static void lua_pushstring(IntPtr L, string s) => S(L).PushString(s);
        public static void lua_pushnil(IntPtr L) => S(L).PushNil();
        public static void lua_pushnumber(IntPtr L, double d) => S(L).PushNumber(d);
        public static int lua_gettop(IntPtr L) => S(L).GetTop();
        /// <summary>
        /// Throws a C# LuaException where Lua's luaL_checknumber raises a Lua error, and the
        /// message leaves out the function name that Lua adds.
        /// </summary>
        public static double luaL_checknumber(IntPtr L, int i)
        {
            if (!S(L).IsNumber(i)) throw new LuaException(string.Format("bad argument #{0} (number expected, got {1})", i, S(L).TypeName(i)));
            return S(L).ToNumber(i);
        }
        public static bool luaL_checkboolean(IntPtr L, int i)
        {
            if (!S(L).IsBoolean(i)) throw new LuaException(string.Format("bad argument #{0} (boolean expected, got {1})", i, S(L).TypeName(i)));
            return S(L).ToBoolean(i);
        }
        /// <summary>Reports the exception to the calling closure, which raises it as a Lua error.</summary>
        public static int toluaL_exception(IntPtr L, Exception e, string msg = null)
        {
            var s = S(L);
            s.GetGlobal("__tolua_errmark");
            s.PushString(msg ?? e.Message);
            return 2;
        }
    }

    public static class ToLua
    {
        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = LuaDLL.lua_gettop(L);
            if (n != count) throw new LuaException(string.Format("no overload for method takes '{0}' arguments", n));
        }
        public static object ToObject(IntPtr L, int index)
        {
            LuaState st = LuaState.Get(L);
            st.L.PushCopy(index);
            return st.PopValue();
        }
        public static object CheckObject(IntPtr L, int index, Type t)
        {
            object o = ToObject(L, index);
            if (o == null || !t.IsInstanceOfType(o))
                throw new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", index, t.Name, o == null ? "nil" : o.GetType().Name));
            return o;
        }
        public static object CheckUnityObject(IntPtr L, int index, Type t)
        {
            object o = ToObject(L, index);
            if (o == null) return null;
            if (!t.IsInstanceOfType(o)) throw new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", index, t.Name, o.GetType().Name));
            return o;
        }
        public static string CheckString(IntPtr L, int index)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            if (s.IsNil(index)) return null;
            if (!s.IsString(index)) throw new LuaException(string.Format("bad argument #{0} (string expected, got {1})", index, s.TypeName(index)));
            return Encoding.UTF8.GetString(s.ToBuffer(index));
        }
        public static LuaFunction CheckLuaFunction(IntPtr L, int index)
        {
            LuaState st = LuaState.Get(L);
            if (!st.L.IsFunction(index)) throw new LuaException(string.Format("bad argument #{0} (function expected)", index));
            st.L.PushCopy(index);
            return new LuaFunction(st, (NLua.LuaFunction)st.lua.Pop());
        }
        public static void Push(IntPtr L, object o) => LuaState.Get(L).PushArg(o);
    }
}
