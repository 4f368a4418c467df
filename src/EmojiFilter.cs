using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 过滤表情: strips emoji (surrogate pairs and the symbol blocks) from the field's text.
/// </summary>
public class EmojiFilter : MonoBehaviour
{
    public InputField input;

    public void OnInputChange()
    {
        if (input == null)
        {
            return;
        }
        StringBuilder sb = new StringBuilder();
        string text = input.text;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsSurrogate(c) || (c >= 0x2600 && c <= 0x27BF) || c == 0xFE0F || c == 0x200D)
            {
                continue;
            }
            sb.Append(c);
        }
        if (sb.Length != text.Length)
        {
            input.text = sb.ToString();
        }
    }
}
