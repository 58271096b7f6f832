// Stand-in for the Unity engine: only the types and members the plugin and its host call.
namespace UnityEngine
{
	public class MonoBehaviour
	{
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new(0f, 0f);
		public static float Distance(Vector2 a, Vector2 b) => (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
		public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp((value - a) / (b - a), 0f, 1f);
		public static float Abs(float f) => System.Math.Abs(f);
		public static float Pow(float f, float p) => (float)System.Math.Pow(f, p);
		public static float Max(float a, float b) => System.Math.Max(a, b);
	}

	public static class Random
	{
		/// <summary>
		/// Stays below 1, unlike Unity's Random.value, which can also return 1.
		/// </summary>
		public static float value => System.Random.Shared.NextSingle();
		public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
	}
}
