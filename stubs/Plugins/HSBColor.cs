// Replacement for the HSBColor helper script: a colour as hue, saturation, brightness and alpha (all 0..1).
using UnityEngine;

public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a = 1f)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(Color color)
    {
        this = FromColor(color);
    }

    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float range = max - min;
        float hue = 0;
        if (range > 0)
        {
            if (max == color.r)
            {
                hue = (color.g - color.b) / range;
            }
            else if (max == color.g)
            {
                hue = 2 + (color.b - color.r) / range;
            }
            else
            {
                hue = 4 + (color.r - color.g) / range;
            }
            hue /= 6;
            if (hue < 0)
            {
                hue += 1;
            }
        }
        return new HSBColor(hue, max > 0 ? range / max : 0, max, color.a);
    }

    public static Color ToColor(HSBColor hsb)
    {
        float hue = (hsb.h - Mathf.Floor(hsb.h)) * 6;
        float saturation = Mathf.Clamp01(hsb.s);
        float brightness = Mathf.Clamp01(hsb.b);
        int sector = Mathf.FloorToInt(hue) % 6;
        float fraction = hue - Mathf.Floor(hue);
        float p = brightness * (1 - saturation);
        float q = brightness * (1 - saturation * fraction);
        float t = brightness * (1 - saturation * (1 - fraction));
        switch (sector)
        {
            case 0: return new Color(brightness, t, p, hsb.a);
            case 1: return new Color(q, brightness, p, hsb.a);
            case 2: return new Color(p, brightness, t, hsb.a);
            case 3: return new Color(p, q, brightness, hsb.a);
            case 4: return new Color(t, p, brightness, hsb.a);
            default: return new Color(brightness, p, q, hsb.a);
        }
    }

    public Color ToColor()
    {
        return ToColor(this);
    }

    public override string ToString()
    {
        return "H:" + h + " S:" + s + " B:" + b + " A:" + a;
    }
}
