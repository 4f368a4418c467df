/*
 * Each frame, sets image to 60 high and 25 per character plus 50 wide, so 10 characters give 300.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipLabel : MonoBehaviour
{
    public Text TextLable;
    public RectTransform image;
    public float wide = 25;
	void Start ()
	{
		image.sizeDelta = new Vector2(TextLable.text.Length * wide + 50, 60);
	}

	void Update ()
	{
	    image.sizeDelta = new Vector2(TextLable.text.Length * wide + 50, 60);
	}
}
