// Stand-in for Unity's value types and small statics: Vector2, Vector3, Color, ColorUtility, Rect,
// RectOffset, Mathf, Random, Time, Screen.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
	}

	[Serializable]
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static readonly Vector3 zero = new Vector3(0, 0, 0), one = new Vector3(1, 1, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	}

	[Serializable]
	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color red => new Color(1, 0, 0);
		public static Color white => new Color(1, 1, 1);
		public static Color black => new Color(0, 0, 0);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);
		public static Color magenta => new Color(1, 0, 1);
	}

	public static class ColorUtility
	{
		/// <summary>"#rrggbb" or "#rrggbbaa".</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = default;
			var h = htmlString.TrimStart('#');
			// This stub reads only six or eight hex digits, with the '#' optional. Unity also
			// accepts #RGB, #RGBA and color names such as red.
			if (h.Length != 6 && h.Length != 8 || !uint.TryParse(h.Length == 6 ? h + "ff" : h, NumberStyles.HexNumber, null, out var v)) return false;
			color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
			return true;
		}
	}

	[Serializable]
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
	}

	public static class Mathf
	{
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		/// <summary>max is excluded.</summary>
		public static int Range(int min, int max) => random.Next(min, max);
		/// <summary>
		/// NextDouble stays below 1, so this stub never returns max. Unity's float Range can return
		/// max.
		/// </summary>
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Time
	{
		public static float time => (float)Engine.now;
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// This stub fixes the width at 1080 and lets code change it. In Unity the width is
		/// read-only and reports the real screen.
		/// </summary>
		public static int width = 1080;
	}
}
