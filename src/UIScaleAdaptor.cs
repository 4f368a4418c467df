/*
 * Chooses once in Awake whether the canvas scales by width or by height, by comparing the screen's
 * aspect ratio with the scaler's reference resolution, and keeps that choice and the scale factor
 * in static fields for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScaleAdaptor : MonoBehaviour {
	[SerializeField]
	private CanvasScaler canvasScaler;

	private static float standardScreenRatio = 0;
	private static Vector2 standardScreenResolution;
	private static float matchedScale;

	public static float GetDis {
		get {
			return matchedScale;
		}
	}

	public static bool MatchedHeight { get; private set; }

	public static Vector2 GetStandardScResolution {
		get {
			return standardScreenResolution;
		}
	}

	private void Awake() {
		standardScreenResolution = canvasScaler.referenceResolution;
		standardScreenRatio = standardScreenResolution.x / standardScreenResolution.y;
		Debug.Log(" 当前设备信息:" + SystemInfo.deviceModel + " Name:" + SystemInfo.deviceName);
		canvasScaler.matchWidthOrHeight = 0f;
		float w = Screen.width;
		float h = Screen.height;
		float ratio = w / h;
		// For example, a reference of 1280x720 (ratio 1.78) on a 2340x1080 screen (ratio 2.17) is
		// wider, so it matches height with scale 1080/720 = 1.5.
		MatchedHeight = ratio > standardScreenRatio;
		if (ratio > standardScreenRatio) { //宽比标准宽,代表宽长一点,或者比标准width要大,使用高度为屏幕适配宽.
			canvasScaler.matchWidthOrHeight = 1f;
			matchedScale = h / (standardScreenResolution.y);
			Debug.Log("UI布局以高度自适应.");
		} else {
			matchedScale = w / (standardScreenResolution.x);
			Debug.Log("UI布局以宽度自适应.");
		}
	}
}
