// Stand-in for the Mathfx interpolation helper script: only the sine ease-out this game calls.
using UnityEngine;

public static class Mathfx
{
	public static float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
}
