/*
 * Turns a string into a QR code sprite: a 256×256 texture is filled with the Color32 pixels that
 * ZXing's BarcodeWriter produces for the text, then wrapped in a sprite pivoted at its centre.
 */
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;
public class CreateQRCode
{
    public static Sprite createQRCode(string qrCodeStr)
    {
        Debug.LogError("---------------qrCodeStr:" + qrCodeStr);
        Texture2D tex = new Texture2D(256, 256);
        // A null string skips encoding, so the sprite is built from the new texture with no pixels
        // written to it.
        switch (qrCodeStr)
        {
            case null:
                break;
            default:
                Color32[] colors = Encode(qrCodeStr, tex.width, tex.height);
                tex.SetPixels32(colors);
                tex.Apply();
                break;
        }
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    private static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter     
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width,
                Margin = 1,
            }
        };
        return writer.Write(textForEncoding);
    }
}
