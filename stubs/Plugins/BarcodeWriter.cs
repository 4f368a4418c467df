// ZXing's Unity flavour: a BarcodeWriter whose Write returns Color32[]; the encoding is ZXing.Net's.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }
    }

    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var result = new Color32[matrix.Width * matrix.Height];
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    result[y * matrix.Width + x] = matrix[x, y] ? black : white;
            return result;
        }
    }
}
