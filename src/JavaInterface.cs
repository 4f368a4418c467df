/*
 * One-string handlers invoked by method name through Unity messaging; each logs its message, and
 * the pay handlers forward it to Lua's OnPayResponse with a channel tag.
 */
using UnityEngine;

public class JavaInterface : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		Debug.Log("JavaInterface Scripte Start~!!!!!");
	}
	
	
	void OnJavaMessage(string strMsg)
	{
		Debug.Log(strMsg);
	}

	void OnPayResponse(string strMsg)
	{
		Debug.Log("Unity JavaInterface OnPayResponse~~~!!!");
		Debug.Log(strMsg);
		// Lua receives the same tag-and-message shape from every pay handler.
		UnityToLua.CallLua("OnPayResponse", "Unknow", strMsg);
	}

	void OnAliPayResponse(string strMsg)
	{
		Debug.Log("Unity JavaInterface OnAliPayResponse~~~!!!");
		Debug.Log(strMsg);
		UnityToLua.CallLua("OnPayResponse","AliPay", strMsg);
	}

	void OnUnionPayResponse(string strMsg)
	{
		Debug.Log("Unity JavaInterface OnUnionPayResponse~~~!!!");
		Debug.Log(strMsg);
		UnityToLua.CallLua("OnPayResponse","UnionPay", strMsg);
	}

	void OnWeiXinPayResponse(string strMsg)
	{
		Debug.Log("Unity JavaInterface OnWeiXinPayResponse~~~!!!");
		Debug.Log(strMsg);
		UnityToLua.CallLua("OnPayResponse","WeiXinPay", strMsg);
	}
	
}
