/*
 * Gives each subclass a static handle to its last constructed instance and shorthand for static
 * Java calls on Android. Every helper opens an AndroidJavaClass named by javaClassName, makes one
 * call or field read, and disposes it when the using block ends.
 */
using UnityEngine;

public abstract class AndroidBehaviour<T> : MonoBehaviour where T : AndroidBehaviour<T>
{
    protected abstract string javaClassName { get; }

    protected AndroidBehaviour()
    {
        // The static field exists once per closed generic type, so each subclass has its own, and
        // each new instance of that subclass overwrites it.
        _instance = this as T;
    }

    protected static T instance
    {
        get { return _instance; }
    }

    protected void CallStatic(string methodName, params object[] args)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(javaClassName))
        {
            jc.CallStatic(methodName, args);
        }
    }

    protected ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(javaClassName))
        {
            return jc.CallStatic<ReturnType>(methodName, args);
        }
    }

    protected ReturnType GetStatic<ReturnType>(string fieldName)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(javaClassName))
        {
            return jc.GetStatic<ReturnType>(fieldName);
        }
    }

    private static T _instance;
}
