/*
 * Maps delegate types to factory methods that turn a Lua function into a matching .NET delegate,
 * so Lua code can be bound to C# and Unity callbacks. The static constructor fills the shared dict
 * through Register. CreateDelegate looks a type up there and runs its factory, and RemoveDelegate
 * later takes a Lua-backed entry back out of a combined delegate. When no function is given, each
 * factory returns a do-nothing delegate; otherwise it wraps the function in a small LuaDelegate
 * subclass whose Call method becomes the delegate. Because that wrapper is the delegate's Target,
 * RemoveDelegate can find it again by comparing the wrapped function.
 */
using System;

using System.Collections.Generic;

public static class DelegateFactory
{
    /// <summary>
    /// Signature every factory shares: it takes the Lua function, which may be null, and returns a
    /// delegate of the registered type typed only as System.Delegate, so callers must cast it.
    /// </summary>
    public delegate System.Delegate DelegateValue(LuaInterface.LuaFunction func);
    /// <summary>
    /// Shared lookup from delegate type to its factory; it is public and mutable, and a type
    /// missing from it makes CreateDelegate throw.
    /// </summary>
    public static System.Collections.Generic.Dictionary<System.Type, DelegateValue> dict = new System.Collections.Generic.Dictionary<System.Type, DelegateValue>();
    
    /// <summary>
    /// Runs once before the class is first used, so dict is already filled when CreateDelegate is
    /// first called.
    /// </summary>
    static DelegateFactory()
    {
        Register();
    }
    
    [LuaInterface.NoToLua]
    public static void Register()
    {
        // Clearing first lets Register be called again without Dictionary.Add throwing on a key
        // that is already present.
        dict.Clear();
        // Each entry ties one exact delegate type to its factory; lookup is by exact Type, so for
        // example Action<int, int> matches but Action<int> does not.
        dict.Add(typeof(System.Action), new DelegateValue(System_Action));
        dict.Add(typeof(UnityEngine.Events.UnityAction), new DelegateValue(UnityEngine_Events_UnityAction));
        dict.Add(typeof(UnityEngine.Camera.CameraCallback), new DelegateValue(UnityEngine_Camera_CameraCallback));
        dict.Add(typeof(UnityEngine.Application.LogCallback), new DelegateValue(UnityEngine_Application_LogCallback));
        dict.Add(typeof(UnityEngine.Application.AdvertisingIdentifierCallback), new DelegateValue(UnityEngine_Application_AdvertisingIdentifierCallback));
        dict.Add(typeof(UnityEngine.AudioClip.PCMReaderCallback), new DelegateValue(UnityEngine_AudioClip_PCMReaderCallback));
        dict.Add(typeof(UnityEngine.AudioClip.PCMSetPositionCallback), new DelegateValue(UnityEngine_AudioClip_PCMSetPositionCallback));
        dict.Add(typeof(System.Action<UnityEngine.WWW>), new DelegateValue(System_Action_UnityEngine_WWW));
        dict.Add(typeof(UnityEngine.RectTransform.ReapplyDrivenProperties), new DelegateValue(UnityEngine_RectTransform_ReapplyDrivenProperties));
        dict.Add(typeof(UnityEngine.UI.InputField.OnValidateInput), new DelegateValue(UnityEngine_UI_InputField_OnValidateInput));
        dict.Add(typeof(System.Action<int, int>), new DelegateValue(System_Action_int_int));
    }
    
    /// <summary>
    /// Finds the factory for t and runs it. With func left null the result is a delegate that does
    /// nothing, or returns zero for the validator, and an unregistered type raises a LuaException
    /// naming the type.
    /// </summary>
    [LuaInterface.NoToLua]
    public static System.Delegate CreateDelegate(System.Type t, LuaInterface.LuaFunction func = null)
    {
        DelegateValue fn = null;
        
        if (!dict.TryGetValue(t, out fn))
        {
            throw new LuaInterface.LuaException(string.Format("Delegate {0} not register", LuaInterface.LuaMisc.GetTypeName(t)));
        }
        
        return fn(func);
    }
    
    /// <summary>
    /// Walks the invocation list of obj and removes only the first entry whose target is a
    /// LuaDelegate wrapping this very func, then passes that function to the Lua state's
    /// DelayDispose. The returned delegate should replace obj: it is obj unchanged when nothing
    /// matches, and null when the removed entry was the only one. func must not be null, since its
    /// Lua state is read before the search.
    /// </summary>
    [LuaInterface.NoToLua]
    public static System.Delegate RemoveDelegate(System.Delegate obj, LuaInterface.LuaFunction func)
    {
        LuaInterface.LuaState state = func.GetLuaState();
        System.Delegate[] ds = obj.GetInvocationList();
        
        for (int i = 0; i < ds.Length; i++)
        {
            // Entries built with no Lua function, or by other C# code, have a Target that is not a
            // LuaDelegate and are skipped; matching is by reference to the same LuaFunction
            // object.
            LuaInterface.LuaDelegate ld = ds[i].Target as LuaInterface.LuaDelegate;
            
            if (ld != null && ld.func == func)
            {
                obj = System.Delegate.Remove(obj, ds[i]);
                state.DelayDispose(ld.func);
                // Stopping after one match means a function added twice must be removed twice.
                break;
            }
        }
        
        return obj;
    }
    
    /// <summary>
    /// Holds the Lua function for a System.Action; its instance method Call is bound as the
    /// delegate, which makes the wrapper the delegate's Target.
    /// </summary>
    private class System_Action_Event : LuaInterface.LuaDelegate
    {
        public System_Action_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public void Call()
        {
            // With no arguments and no result, the function's own Call is used instead of the
            // begin, push, call, end sequence used by the other wrappers.
            func.Call();
        }
    }
    
    public static System.Delegate System_Action(LuaInterface.LuaFunction func)
    {
        // A null func yields an empty delegate rather than null, so callers can invoke or combine
        // the result without a null check; it is not a LuaDelegate, so RemoveDelegate never finds
        // it.
        if (func == null)
        {
            System.Action fn = delegate ()
            {
                return;
            };
            
            return fn;
        }
        
        // A new wrapper is created on each factory call, so two delegates made from the same func
        // have distinct Targets.
        System.Action my = new System_Action_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_Events_UnityAction_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_Events_UnityAction_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public void Call()
        {
            func.Call();
        }
    }
    
    public static System.Delegate UnityEngine_Events_UnityAction(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.Events.UnityAction fn = delegate ()
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.Events.UnityAction my = new UnityEngine_Events_UnityAction_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_Camera_CameraCallback_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_Camera_CameraCallback_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        /// <summary>
        /// Arguments go through the begin, push, protected call, end sequence; pushes must stay in
        /// parameter order because the Lua function receives them by position, and EndPCall closes
        /// the call opened by BeginPCall.
        /// </summary>
        public void Call(UnityEngine.Camera param0)
        {
            func.BeginPCall();
            func.Push(param0);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate UnityEngine_Camera_CameraCallback(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.Camera.CameraCallback fn = delegate (UnityEngine.Camera param0)
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.Camera.CameraCallback my = new UnityEngine_Camera_CameraCallback_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_Application_LogCallback_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_Application_LogCallback_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        /// <summary>
        /// Pushes the three values in declaration order, so the Lua function receives them as its
        /// first, second and third parameters.
        /// </summary>
        public void Call(string param0, string param1, UnityEngine.LogType param2)
        {
            func.BeginPCall();
            func.Push(param0);
            func.Push(param1);
            func.Push(param2);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate UnityEngine_Application_LogCallback(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.Application.LogCallback fn = delegate (string param0, string param1, UnityEngine.LogType param2)
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.Application.LogCallback my = new UnityEngine_Application_LogCallback_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_Application_AdvertisingIdentifierCallback_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_Application_AdvertisingIdentifierCallback_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public void Call(string param0, bool param1, string param2)
        {
            func.BeginPCall();
            func.Push(param0);
            func.Push(param1);
            func.Push(param2);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate UnityEngine_Application_AdvertisingIdentifierCallback(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.Application.AdvertisingIdentifierCallback fn = delegate (string param0, bool param1, string param2)
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.Application.AdvertisingIdentifierCallback my = new UnityEngine_Application_AdvertisingIdentifierCallback_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_AudioClip_PCMReaderCallback_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_AudioClip_PCMReaderCallback_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public void Call(float[] param0)
        {
            func.BeginPCall();
            func.Push(param0);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate UnityEngine_AudioClip_PCMReaderCallback(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.AudioClip.PCMReaderCallback fn = delegate (float[] param0)
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.AudioClip.PCMReaderCallback my = new UnityEngine_AudioClip_PCMReaderCallback_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_AudioClip_PCMSetPositionCallback_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_AudioClip_PCMSetPositionCallback_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public void Call(int param0)
        {
            func.BeginPCall();
            func.Push(param0);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate UnityEngine_AudioClip_PCMSetPositionCallback(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.AudioClip.PCMSetPositionCallback fn = delegate (int param0)
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.AudioClip.PCMSetPositionCallback my = new UnityEngine_AudioClip_PCMSetPositionCallback_Event(func).Call;
        return my;
    }
    
    private class System_Action_UnityEngine_WWW_Event : LuaInterface.LuaDelegate
    {
        public System_Action_UnityEngine_WWW_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        /// <summary>
        /// The WWW argument is pushed with PushObject rather than Push, the only wrapper here that
        /// does so.
        /// </summary>
        public void Call(UnityEngine.WWW param0)
        {
            func.BeginPCall();
            func.PushObject(param0);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate System_Action_UnityEngine_WWW(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            System.Action<UnityEngine.WWW> fn = delegate (UnityEngine.WWW param0)
            {
                return;
            };
            
            return fn;
        }
        
        System.Action<UnityEngine.WWW> my = new System_Action_UnityEngine_WWW_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_RectTransform_ReapplyDrivenProperties_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_RectTransform_ReapplyDrivenProperties_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public void Call(UnityEngine.RectTransform param0)
        {
            func.BeginPCall();
            func.Push(param0);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate UnityEngine_RectTransform_ReapplyDrivenProperties(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.RectTransform.ReapplyDrivenProperties fn = delegate (UnityEngine.RectTransform param0)
            {
                return;
            };
            
            return fn;
        }
        
        UnityEngine.RectTransform.ReapplyDrivenProperties my = new UnityEngine_RectTransform_ReapplyDrivenProperties_Event(func).Call;
        return my;
    }
    
    private class UnityEngine_UI_InputField_OnValidateInput_Event : LuaInterface.LuaDelegate
    {
        public UnityEngine_UI_InputField_OnValidateInput_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        public char Call(string param0, int param1, char param2)
        {
            func.BeginPCall();
            func.Push(param0);
            func.Push(param1);
            func.Push(param2);
            func.PCall();
            // The result is read with CheckNumber while the call is still open, before EndPCall; a
            // Lua result of 65 casts to 'A', and a fractional 65.7 is truncated to 65, also 'A'.
            char ret = (char)func.CheckNumber();
            func.EndPCall();
            return ret;
        }
    }
    
    public static System.Delegate UnityEngine_UI_InputField_OnValidateInput(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            UnityEngine.UI.InputField.OnValidateInput fn = delegate (string param0, int param1, char param2)
            {
                // With no Lua function the validator returns the char with code 0 for every input.
                return (char)0;
            };
            
            return fn;
        }
        
        UnityEngine.UI.InputField.OnValidateInput my = new UnityEngine_UI_InputField_OnValidateInput_Event(func).Call;
        return my;
    }
    
    private class System_Action_int_int_Event : LuaInterface.LuaDelegate
    {
        public System_Action_int_int_Event(LuaInterface.LuaFunction func) : base(func)
        {
        }
        
        /// <summary>
        /// Two ints are pushed in order, so Lua sees them as its first and second arguments.
        /// </summary>
        public void Call(int param0, int param1)
        {
            func.BeginPCall();
            func.Push(param0);
            func.Push(param1);
            func.PCall();
            func.EndPCall();
        }
    }
    
    public static System.Delegate System_Action_int_int(LuaInterface.LuaFunction func)
    {
        if (func == null)
        {
            System.Action<int, int> fn = delegate (int param0, int param1)
            {
                return;
            };
            
            return fn;
        }
        
        System.Action<int, int> my = new System_Action_int_int_Event(func).Call;
        return my;
    }
}
