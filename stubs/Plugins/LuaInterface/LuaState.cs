// ToLua stand-in: the LuaState the game code drives, handing the Lua work on to NLua (Lua 5.4
// through KeraLua). Registered wraps get class tables in Lua, and the registered classes' static
// methods are called the wraps' way: an error in either is returned as a marker and raised by the
// Lua-side closure, never by lua_error inside a C# callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KeraLua;
using UnityEngine;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    public enum LuaGCOptions { LUA_GCSTOP = 0, LUA_GCRESTART = 1, LUA_GCCOLLECT = 2, LUA_GCCOUNT = 3, LUA_GCCOUNTB = 4, LUA_GCSTEP = 5 }

    public class LuaState : IDisposable
    {
        static readonly Dictionary<IntPtr, LuaState> states = new Dictionary<IntPtr, LuaState>();
        internal readonly NLua.Lua lua;
        internal KeraLua.Lua L => lua.State;
        readonly List<KeraLua.LuaFunction> keepAlive = new List<KeraLua.LuaFunction>();
        readonly Dictionary<Type, string> classes = new Dictionary<Type, string>();
        string currentClass;

        const string Prelude = @"
function __tolua_get(name)
  local v = _G
  for part in name:gmatch('[^%.]+') do
    if type(v) ~= 'table' then return nil end
    v = v[part]
  end
  return v
end
__tolua_errmark = setmetatable({}, { __tostring = function() return 'tolua error' end })
__tolua_classes = {}
function __tolua_wrap(f)
  return function(...)
    local r = table.pack(f(...))
    if r[1] == __tolua_errmark then error(r[2], 2) end
    return table.unpack(r, 1, r.n)
  end
end
local orig = debug.getregistry().luaNet_indexfunction
debug.getregistry().luaNet_indexfunction = function(o, k)
  local c = __tolua_classes[__tolua_typename(o)]
  while c do
    local g = rawget(c, '.get')
    if g and g[k] then return g[k](o) end
    local f = rawget(c, '.fn')[k]
    if f ~= nil then return f end
    c = rawget(c, '.base')
  end
  return orig(o, k)
end
-- A registered class's metamethods (__add, __sub, __eq, __tostring) go into the metatable NLua
-- makes for its type, and an assignment to a variable that a wrap registers goes through the
-- wrap's setter.
function __tolua_patch(mt, n)
  for k, f in pairs(__tolua_classes[n]['.fn']) do
    if k:sub(1, 2) == '__' then mt[k] = f end
  end
  local set = mt.__newindex
  mt.__newindex = function(o, k, v)
    local c = __tolua_classes[n]
    while c do
      local s = rawget(c, '.set')[k]
      if s then return s(o, v) end
      c = rawget(c, '.base')
    end
    return set(o, k, v)
  end
end
";

        public LuaState()
        {
            lua = new NLua.Lua();
            lua.State.Encoding = System.Text.Encoding.UTF8;
            lua.LoadCLRPackage();
            states[L.MainThread.Handle] = this;
            lua.RegisterFunction("__tolua_typename", this, typeof(LuaState).GetMethod(nameof(TypeName), BindingFlags.NonPublic | BindingFlags.Instance));
            lua.DoString("luanet.load_assembly('UnityEngine') luanet.load_assembly('Assembly-CSharp') luanet.load_assembly('Plugins')");
            lua.DoString(Prelude, "tolua");
        }

        internal static LuaState Get(IntPtr L) => states[KeraLua.Lua.FromIntPtr(L).MainThread.Handle];

        string TypeName(object o)
        {
            for (Type t = o?.GetType(); t != null; t = t.BaseType)
                if (classes.TryGetValue(t, out string n)) return n;
            return null;
        }

        public void OpenLibs(LuaCSFunction open)
        {
            var f = new KeraLua.LuaFunction(open.Invoke);
            keepAlive.Add(f);
            L.PushCFunction(f);
            L.PCall(0, 0, 0);
        }
        public void LuaSetTop(int top) => L.SetTop(top);

        /// <summary>Installs the loader that finds required files through LuaFileUtils.</summary>
        public void Start()
        {
            lua.RegisterFunction("__tolua_readfile", typeof(LuaFileUtils).GetMethod(nameof(LuaFileUtils.ReadText), BindingFlags.NonPublic | BindingFlags.Static));
            lua.DoString(@"table.insert(package.searchers, 2, function(name)
  local file = name:gsub('%.', '/')
  local text = __tolua_readfile(file .. '.lua') or __tolua_readfile(file)
  if text == nil then return '\n\tno file ' .. file .. ' in tolua bundles or LuaConst.luaDir' end
  return load(text, '@' .. file .. '.lua')
end)", "tolua");
        }

        public object[] DoFile(string fileName)
        {
            string text = LuaFileUtils.Instance.ReadFile(fileName);
            if (text == null) throw new LuaException("cannot open " + fileName);
            return DoString(text, fileName);
        }

        public object[] DoString(string chunk, string chunkName = "LuaState.DoString")
        {
            try { return lua.DoString(chunk, chunkName); }
            catch (NLua.Exceptions.LuaException e) { throw new LuaException(e.Message, e); }
        }

        /// <summary>A global function by its dotted name, or null.</summary>
        public LuaFunction GetFunction(string name, bool beLogMiss = true)
        {
            object f = lua.GetFunction("__tolua_get").Call(name).FirstOrDefault();
            if (f is NLua.LuaFunction nf) return new LuaFunction(this, nf);
            if (beLogMiss) Debug.Log("Lua function " + name + " not exists");
            return null;
        }
        public object this[string name] { get => lua[name]; set => lua[name] = value; }

        /// <summary>
        /// Returns nothing here, while tolua's LuaGC returns lua_gc's result, such as the kilobytes
        /// in use for LUA_GCCOUNT.
        /// </summary>
        public void LuaGC(LuaGCOptions what, int data = 0) => L.GarbageCollector((LuaGC)(int)what, data);
        /// <summary>The function may still be held by other delegates: it is released with the state.</summary>
        public void DelayDispose(LuaFunction func) { if (func != null) delayed.Add(func); }
        /// <summary>
        /// tolua's own LuaState does not wait for Dispose: it disposes its delayed references in
        /// its next collection step.
        /// </summary>
        readonly List<LuaFunction> delayed = new List<LuaFunction>();

        public void Dispose()
        {
            states.Remove(L.MainThread.Handle);
            foreach (LuaFunction f in delayed) f.Dispose();
            lua.Dispose();
        }

        // Class registration, as the generated wraps and LuaBinder call it.
        public void BeginClass(Type t, Type baseType, string name = null)
        {
            currentClass = t.FullName;
            classes[t] = currentClass;
            string baseName = baseType != null && classes.ContainsKey(baseType) ? classes[baseType] : null;
            lua.DoString(@"local n, base = '$name', $base
local c = __tolua_classes[n] or { ['.fn'] = {}, ['.get'] = {}, ['.set'] = {} }
__tolua_classes[n] = c
c['.base'] = base and __tolua_classes[base] or nil
local static = luanet.import_type(n)
local g = _G
for part in n:gmatch('([^%.]+)%.') do g[part] = g[part] or {} g = g[part] end
g[n:match('([^%.]+)$')] = setmetatable({}, { __index = function(_, k)
  local f = c['.fn'][k] if f ~= nil then return f end
  local get = c['.get'][k] if get then return get(nil) end
  return static and static[k] end })".Replace("$name", currentClass).Replace("$base", baseName == null ? "nil" : "'" + baseName + "'"), "tolua");
        }

        KeraLua.LuaFunction Keep(LuaCSFunction fn)
        {
            var f = new KeraLua.LuaFunction(fn.Invoke);
            keepAlive.Add(f);
            return f;
        }
        void SetWrapped(string slot, string key, LuaCSFunction fn)
        {
            L.PushCFunction(Keep(fn));
            L.SetGlobal("__tolua_tmp");
            lua.DoString(string.Format("__tolua_classes['{0}']['{1}']['{2}'] = __tolua_wrap(__tolua_tmp) __tolua_tmp = nil", currentClass, slot, key), "tolua");
        }
        public void RegFunction(string name, LuaCSFunction fn) => SetWrapped(".fn", name, fn);
        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            if (get != null) SetWrapped(".get", name, get);
            if (set != null) SetWrapped(".set", name, set);
        }
        /// <summary>
        /// Besides closing the class, this stub exposes every public non-generic static method of
        /// the class to Lua. In tolua, Lua sees only the members that the generated wraps register
        /// with RegFunction and RegVar.
        /// </summary>
        public void EndClass()
        {
            Type t = classes.First(c => c.Value == currentClass).Key;
            // The class's static methods are called through CallStatic, as the wraps' functions are.
            foreach (IGrouping<string, MethodInfo> g in t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => !m.IsSpecialName && !m.ContainsGenericParameters).GroupBy(m => m.Name))
            {
                MethodInfo[] overloads = g.OrderBy(m => m.GetParameters().Any(IsParams)).ToArray();
                SetWrapped(".fn", g.Key, ptr => CallStatic(ptr, overloads));
            }
            // NLua fills a type's metatable when it first pushes an object of it: an object made
            // without its constructor is pushed once, so that the table is there to patch.
            if (!t.IsAbstract)
            {
                lua.Push(System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t));
                L.Pop(1);
                lua.DoString(string.Format("__tolua_patch(debug.getregistry()['{0}'], '{1}')", t.AssemblyQualifiedName, currentClass), "tolua");
            }
            currentClass = null;
        }

        static bool IsParams(ParameterInfo p) => p.IsDefined(typeof(ParamArrayAttribute), false);

        /// <summary>
        /// Calls the first overload whose parameters take the arguments and pushes its result, then its
        /// out parameters; a wrong argument list or the method's exception goes back as the error marker.
        /// </summary>
        int CallStatic(IntPtr ptr, MethodInfo[] overloads)
        {
            var s = KeraLua.Lua.FromIntPtr(ptr);
            try
            {
                foreach (MethodInfo m in overloads)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    var args = new object[ps.Length];
                    if (!TryArgs(s, ps, args)) continue;
                    object ret;
                    try { ret = m.Invoke(null, args); }
                    catch (TargetInvocationException e) { return LuaDLL.toluaL_exception(ptr, e.InnerException); }
                    int n = 0;
                    if (m.ReturnType != typeof(void)) { PushTo(s, ret); n++; }
                    for (int i = 0; i < ps.Length; i++) if (ps[i].IsOut) { PushTo(s, args[i]); n++; }
                    return n;
                }
                throw new LuaException("invalid arguments to method: " + overloads[0].DeclaringType.Name + "." + overloads[0].Name);
            }
            catch (Exception e) { return LuaDLL.toluaL_exception(ptr, e); }
        }

        bool TryArgs(KeraLua.Lua s, ParameterInfo[] ps, object[] args)
        {
            int n = s.GetTop(), a = 1;
            for (int i = 0; i < ps.Length; i++)
            {
                ParameterInfo p = ps[i];
                if (p.IsOut) continue;
                if (i == ps.Length - 1 && IsParams(p))
                {
                    Type e = p.ParameterType.GetElementType();
                    Array rest = Array.CreateInstance(e, Math.Max(0, n - a + 1));
                    for (int j = 0; a <= n; j++, a++)
                    {
                        if (!TryArg(s, a, e, out object v)) return false;
                        rest.SetValue(v, j);
                    }
                    args[i] = rest;
                    return true;
                }
                if (a > n)
                {
                    if (!p.HasDefaultValue) return false;
                    args[i] = p.DefaultValue;
                }
                else if (!TryArg(s, a++, p.ParameterType, out args[i])) return false;
            }
            return a > n;
        }

        /// <summary>The argument as the parameter's type: a function as a LuaFunction or a delegate, a string as a LuaByteBuffer where asked.</summary>
        bool TryArg(KeraLua.Lua s, int i, Type t, out object v)
        {
            v = null;
            LuaType lt = s.Type(i);
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (lt == LuaType.Nil || lt == LuaType.None) return !t.IsValueType || u != t;
            if (lt == LuaType.Function && t == typeof(LuaFunction)) v = new LuaFunction(this, (NLua.LuaFunction)ValueAt(s, i));
            else if (lt == LuaType.Function && typeof(Delegate).IsAssignableFrom(t))
            {
                lua["__tolua_tmp"] = ValueAt(s, i);
                v = lua.GetFunction(t, "__tolua_tmp");
                lua["__tolua_tmp"] = null;
            }
            else if (lt == LuaType.String && t == typeof(LuaByteBuffer)) v = new LuaByteBuffer(s.ToBuffer(i));
            else if (u == typeof(string))
            {
                if (!s.IsString(i)) return false;
                s.PushCopy(i);
                v = System.Text.Encoding.UTF8.GetString(s.ToBuffer(-1));
                s.Pop(1);
            }
            else if (u.IsEnum || (u.IsPrimitive && u != typeof(bool) && u != typeof(char)))
            {
                if (!s.IsNumber(i)) return false;
                v = u.IsEnum ? Enum.ToObject(u, (long)s.ToNumber(i))
                    : Convert.ChangeType(s.IsInteger(i) ? (object)s.ToInteger(i) : s.ToNumber(i), u, System.Globalization.CultureInfo.InvariantCulture);
            }
            else v = ValueAt(s, i);
            return v != null && t.IsInstanceOfType(v);
        }

        object ValueAt(KeraLua.Lua s, int i)
        {
            s.PushCopy(i);
            if (s.Handle != L.Handle) s.XMove(L, 1);
            return PopValue();
        }

        void PushTo(KeraLua.Lua s, object o)
        {
            if (o is LuaByteBuffer b) L.PushBuffer(b.buffer ?? new byte[0]);
            else lua.Push(o);
            if (s.Handle != L.Handle) L.XMove(s, 1);
        }

        internal void PushArg(object o)
        {
            switch (o)
            {
                case null: L.PushNil(); break;
                case byte[] b: L.PushBuffer(b); break;
                case LuaByteBuffer bb: L.PushBuffer(bb.buffer ?? new byte[0]); break;
                case string s: L.PushString(s); break;
                case LuaFunction f: lua.Push(f.func); break;
                case Enum e: L.PushInteger(Convert.ToInt64(e)); break;
                case Array a:
                    L.NewTable();
                    for (int i = 0; i < a.Length; i++) { PushArg(a.GetValue(i)); L.RawSetInteger(-2, i + 1); }
                    break;
                default: lua.Push(o); break;
            }
        }
        internal object PopValue()
        {
            if (L.Type(-1) == LuaType.String && L.IsString(-1) && !L.IsNumber(-1))
            {
                byte[] b = L.ToBuffer(-1);
                L.Pop(1);
                return System.Text.Encoding.UTF8.GetString(b);
            }
            return lua.Pop();
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string msg) : base(msg) { }
        public LuaException(string msg, Exception inner) : base(msg, inner) { }
    }

    public class LuaFunction : IDisposable
    {
        readonly LuaState state;
        internal readonly NLua.LuaFunction func;
        readonly IntPtr id;
        int callTop = -1;

        internal LuaFunction(LuaState state, NLua.LuaFunction func)
        {
            this.state = state;
            this.func = func;
            state.lua.Push(func);
            id = state.L.ToPointer(-1);
            state.L.Pop(1);
        }
        public LuaState GetLuaState() => state;

        /// <summary>As tolua keeps one reference per function, the LuaFunctions of one Lua function are equal.</summary>
        public override bool Equals(object o) => o is LuaFunction f && f.id == id;
        public override int GetHashCode() => id.GetHashCode();
        public static bool operator ==(LuaFunction a, LuaFunction b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(LuaFunction a, LuaFunction b) => !(a == b);

        /// <summary>Calls the function; C# arrays arrive as Lua tables and byte buffers as Lua strings.</summary>
        public object[] Call(params object[] args)
        {
            BeginPCall();
            foreach (object a in args ?? new object[0]) state.PushArg(a);
            PCall();
            var L = state.L;
            int n = L.GetTop() - callTop;
            var res = new object[n];
            for (int i = n - 1; i >= 0; i--) res[i] = state.PopValue();
            EndPCall();
            return res;
        }

        public void BeginPCall() { callTop = state.L.GetTop(); state.lua.Push(func); }
        public void Push(object o) => state.PushArg(o);
        public void PushObject(object o) => state.lua.Push(o);
        public void PCall()
        {
            var L = state.L;
            int nargs = L.GetTop() - callTop - 1;
            // No message handler is passed, so the thrown message carries no stack traceback,
            // unlike tolua, whose calls run under a traceback handler.
            if (L.PCall(nargs, -1, 0) != LuaStatus.OK)
            {
                string err = L.ToString(-1);
                L.SetTop(callTop);
                callTop = -1;
                throw new LuaException(err);
            }
        }
        /// <summary>
        /// Reads the first result on every call, with no type check, so a non-number gives 0;
        /// tolua's CheckNumber checks the type and moves on to the next result with each call.
        /// </summary>
        public double CheckNumber() => state.L.ToNumber(callTop + 1);
        public void EndPCall() { if (callTop >= 0) state.L.SetTop(callTop); callTop = -1; }
        public void Dispose() => func.Dispose();
    }
}
