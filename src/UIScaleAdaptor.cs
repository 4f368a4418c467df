using UnityEngine;
using UnityEngine.UI;

public class UIScaleAdaptor : MonoBehaviour {
	[SerializeField]
	private CanvasScaler canvasScaler;

	private static float standardScrrenRatio = 0;
	private static Vector2 standardScrrenResolution;
	private static float retDis;

	public static float GetDis {
		get {
			return retDis;
		}
	}

	public static bool MatchedHeight { get; private set; }

	public static Vector2 GetStandardScResolution {
		get {
			return standardScrrenResolution;
		}
	}

	private void Awake() {
		standardScrrenResolution = canvasScaler.referenceResolution;
		// Reference aspect ratio from the scaler, e.g. 1280x720 gives 1.78.
		standardScrrenRatio = standardScrrenResolution.x / standardScrrenResolution.y;
		Debug.Log(" 当前设备信息:" + SystemInfo.deviceModel + " Name:" + SystemInfo.deviceName);
		canvasScaler.matchWidthOrHeight = 0f;
		float w = Screen.width;
		float h = Screen.height;
		float ratio = w / h;
		MatchedHeight = ratio > standardScrrenRatio;
		if (ratio > standardScrrenRatio) { //宽比标准宽,代表宽长一点,或者比标准width要大,使用高度为屏幕适配宽.
			canvasScaler.matchWidthOrHeight = 1f;
			// Scale of the matched side: a 2340x1080 screen (ratio 2.17) gives 1080/720 = 1.5.
			// Read before any Awake, it is 0.
			retDis = h / (standardScrrenResolution.y);
			Debug.Log("UI布局以高度自适应.");
		} else {
			retDis = w / (standardScrrenResolution.x);
			Debug.Log("UI布局以宽度自适应.");
		}
	}
}
