// Stand-in for the HSBColor helper script: converts hue, saturation and brightness (all 0..1) to a UnityEngine.Color.
using UnityEngine;

public class HSBColor
{
	public static Color ConvertToColor(float hue, float saturation, float brightness)
	{
		float h = (hue - Mathf.Floor(hue)) * 6f;
		int sector = Mathf.FloorToInt(h) % 6;
		float f = h - Mathf.Floor(h);
		float v = brightness;
		float p = v * (1f - saturation);
		float q = v * (1f - saturation * f);
		float t = v * (1f - saturation * (1f - f));
		switch (sector)
		{
			case 0: return new Color(v, t, p, 1f);
			case 1: return new Color(q, v, p, 1f);
			case 2: return new Color(p, v, t, 1f);
			case 3: return new Color(p, q, v, 1f);
			case 4: return new Color(t, p, v, 1f);
			default: return new Color(v, p, q, 1f);
		}
	}
}
