/*
 * Registers the classes that Lua scripts can reach on the given state: MonoBehaviour with
 * Behaviour as its base, then the four generated wraps, then six more classes. Each of those six
 * is begun and closed at once, with no members registered here. MonoBehaviour goes first, ahead of
 * the classes that name it as their base.
 */
using LuaInterface;

/// <summary>
/// 注册导出到Lua的类: the project's wraps, and the classes whose statics the scripts call.
/// </summary>
public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        L.BeginClass(typeof(UnityEngine.MonoBehaviour), typeof(UnityEngine.Behaviour));
        L.EndClass();
        DestroyYieldGCWrap.Register(L);
        EmojiFilterWrap.Register(L);
        LuaInterface_EventObjectWrap.Register(L);
        UnityDragButtonToLuaWrap.Register(L);

        L.BeginClass(typeof(UnityToLua), typeof(UnityEngine.MonoBehaviour));
        L.EndClass();
        L.BeginClass(typeof(UnityToLuaGCFrame), typeof(UnityEngine.MonoBehaviour));
        L.EndClass();
        L.BeginClass(typeof(WeiXinUtl), typeof(UnityEngine.MonoBehaviour));
        L.EndClass();
        L.BeginClass(typeof(CreateQRCode), typeof(System.Object));
        L.EndClass();
        L.BeginClass(typeof(BuYuLuaProtol), typeof(System.Object));
        L.EndClass();
        L.BeginClass(typeof(FENVEVEX.UIManager), typeof(System.Object));
        L.EndClass();
    }
}
