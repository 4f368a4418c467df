/*
 * Runs a test Lua chunk at Start. It then shows two text fields and a button whose click calls
 * luaSum or luaString in that state.
 */
using UnityEngine;
using LuaInterface;

public class ULuaTest : MonoBehaviour
{
    LuaState luaState;

    public string str = string.Empty;

    /// <summary>
    /// Lua chunk run once at Start; it defines luaSum and luaString, which the button calls.
    /// </summary>
    string script = @"
            luanet.load_assembly('UnityEngine')
			luanet.load_assembly('Assembly-CSharp')
			
			Demo = luanet.import_type('LuaCallBack')
			Camera = luanet.import_type('UnityEngine.Camera')
			Vector3 = luanet.import_type('UnityEngine.Vector3');
			Resources = luanet.import_type('UnityEngine.Resources')
            GameObject = luanet.import_type('UnityEngine.GameObject')

			local gg=GameObject(Resources.Load('BY/Panel_Loading'));
			print('和第四个附件');
			function luaSum(a, b) return tonumber(a) + tonumber(b) end
			function luaString(a, b) return a .. b end
			--local texture = go:AddComponent('Image');
			--texture.mainTexture = Resources.Load('ipad');
			--texture:MakePixelPerfect();
        ";

    string str1 = "1";
    string str2 = "1";

    void Start()
    {
        // The state lives for this component and is disposed in OnDestroy.
        luaState = new LuaState();
        luaState.DoString(script, "LuaState.DoString");
    }

    void Update()
    {
        
    }

    void OnDestroy()
    {
        if (luaState != null)
            luaState.Dispose();
    }

	void OnGUI()
	{
        str1 = GUI.TextField(new Rect(10, 10, 50, 20), str1);
        str2 = GUI.TextField(new Rect(60, 10, 50, 20), str2);
        if (GUI.Button(new Rect(10, 40, 100, 20), "计算"))
        {
            int result = 0;
            LuaFunction luaFunc;
            // Inputs "1" and "2" choose luaSum. Inputs "a" and "2" choose luaString, which joins
            // them into "a2". result only serves the parse checks.
            if (int.TryParse(str1, out result) && int.TryParse(str2, out result))     //两个输入框都是数字则计算
            {
                luaFunc = luaState.GetFunction("luaSum");
            }
            else
            {
                luaFunc = luaState.GetFunction("luaString");
            }
            // Both arguments go to Lua as strings. luaSum converts them with tonumber.
            luaFunc.Call(str1, str2);
        }
	}
}
