// Replacement for the TextureScale helper script: resizes a Texture2D in place with bilinear or nearest-point sampling.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        scale(texture, newWidth, newHeight, true);
    }

    public static void Point(Texture2D texture, int newWidth, int newHeight)
    {
        scale(texture, newWidth, newHeight, false);
    }

    private static void scale(Texture2D texture, int newWidth, int newHeight, bool bilinear)
    {
        int width = texture.width;
        int height = texture.height;
        Color[] source = texture.GetPixels();
        Color[] result = new Color[newWidth * newHeight];
        float ratioX = (float)width / newWidth;
        float ratioY = (float)height / newHeight;
        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                if (!bilinear)
                {
                    int sourceX = Mathf.Min(width - 1, (int)(x * ratioX));
                    int sourceY = Mathf.Min(height - 1, (int)(y * ratioY));
                    result[y * newWidth + x] = source[sourceY * width + sourceX];
                    continue;
                }
                float u = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0, width - 1);
                float v = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0, height - 1);
                int x0 = (int)u;
                int y0 = (int)v;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                int y1 = Mathf.Min(y0 + 1, height - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], u - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], u - x0);
                result[y * newWidth + x] = Color.Lerp(bottom, top, v - y0);
            }
        }
        texture.Reinitialize(newWidth, newHeight);
        texture.SetPixels(result);
        texture.Apply();
    }
}
