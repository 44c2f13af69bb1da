/*
 * Converts between RGB Color and HSL in both directions through implicit operators; on the way
 * back, hue wraps through Mathf.Repeat.
 */
using UnityEngine;

// A colour as hue, saturation, lightness and alpha, each 0..1, converting to and from Color.
public struct ColorHSL
{
	public float h;
	public float s;
	public float l;
	public float a;

	public ColorHSL(float h, float s, float l, float a)
	{
		this.h = h;
		this.s = s;
		this.l = l;
		this.a = a;
	}

	public static implicit operator ColorHSL(Color c)
	{
		float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		float min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
		float l = (max + min) * 0.5f;
		float h = 0f;
		float s = 0f;
		float d = max - min;
		if (d > 0f)
		{
			s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
			if (max == c.r)
			{
				// The +6 keeps hue positive when blue exceeds green: r=1, g=0, b=0.5 gives
				// -0.5+6=5.5, then 5.5/6 ≈ 0.917.
				h = (c.g - c.b) / d + (c.g < c.b ? 6f : 0f);
			}
			else if (max == c.g)
			{
				h = (c.b - c.r) / d + 2f;
			}
			else
			{
				h = (c.r - c.g) / d + 4f;
			}
			h /= 6f;
		}
		return new ColorHSL(h, s, l, c.a);
	}

	public static implicit operator Color(ColorHSL c)
	{
		// Zero saturation gives grey, with each channel equal to lightness and hue ignored.
		if (c.s <= 0f)
		{
			return new Color(c.l, c.l, c.l, c.a);
		}

		float h = Mathf.Repeat(c.h, 1f);
		float q = c.l < 0.5f ? c.l * (1f + c.s) : c.l + c.s - c.l * c.s;
		float p = 2f * c.l - q;
		// Red, green and blue sample the hue a third ahead, at it, and a third behind.
		return new Color(HueToChannel(p, q, h + 1f / 3f), HueToChannel(p, q, h), HueToChannel(p, q, h - 1f / 3f), c.a);
	}

	static float HueToChannel(float p, float q, float t)
	{
		t = Mathf.Repeat(t, 1f);
		if (t < 1f / 6f)
		{
			return p + (q - p) * 6f * t;
		}
		if (t < 0.5f)
		{
			return q;
		}
		if (t < 2f / 3f)
		{
			return p + (q - p) * (2f / 3f - t) * 6f;
		}
		return p;
	}
}
