// Stand-in for UnityEngine and BepInEx, written from how src/ calls them: the vector, colour and
// random math computes for real; MonoBehaviour and the plug-in base class are empty.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 up => new(0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1E-05f ? this / magnitude : zero;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        /// <summary>
        /// This compares exactly; Unity's == treats vectors within a small tolerance as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => x.GetHashCode() * 31 + y.GetHashCode();
        public override string ToString() => $"({x:0.0}, {y:0.0})";

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector2 ClampMagnitude(Vector2 v, float maxLength) => v.magnitude > maxLength ? v.normalized * maxLength : v;

        /// <summary>The unsigned angle between two directions in degrees, 0 when either is zero.</summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            var lengths = from.magnitude * to.magnitude;
            if (lengths < 1E-10f)
                return 0f;
            return (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, (from.x * to.x + from.y * to.y) / lengths))) * 180.0 / Math.PI);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y)
        {
            this.x = x;
            this.y = y;
            z = 0f;
        }

        /// <summary>Turns a toward b along the arc between their directions, lengths blended by t.</summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float la = (float)Math.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z), lb = (float)Math.Sqrt(b.x * b.x + b.y * b.y + b.z * b.z);
            var theta = Math.Acos(Math.Max(-1f, Math.Min(1f, (a.x * b.x + a.y * b.y + a.z * b.z) / (la * lb))));
            var sin = Math.Sin(theta);
            float wa = sin < 1E-05 ? 1f - t : (float)(Math.Sin((1f - t) * theta) / sin) / la,
                wb = sin < 1E-05 ? t : (float)(Math.Sin(t * theta) / sin) / lb,
                length = sin < 1E-05 ? 1f : Mathf.Lerp(la, lb, t);
            return new Vector3((a.x * wa + b.x * wb) * length, (a.y * wa + b.y * wb) * length) { z = (a.z * wa + b.z * wb) * length };
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 57.29578f;

        internal static float Clamp01(float t) => t < 0f ? 0f : t > 1f ? 1f : t;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp01((value - a) / (b - a));
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Abs(float f) => Math.Abs(f);
        public static float Floor(float f) => (float)Math.Floor(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new(1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>
        /// Prints RGB with two decimals and no alpha, unlike Unity, which prints RGBA with three.
        /// </summary>
        public override string ToString() => $"RGB({r:0.00}, {g:0.00}, {b:0.00})";
    }

    public static class Random
    {
        private static readonly System.Random _random = new();

        /// <summary>
        /// Never returns 1 here; Unity's Random.value can also return 1.
        /// </summary>
        public static float value => (float)_random.NextDouble();

        /// <summary>A point spread evenly over the disc of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * 2.0 * Math.PI;
                var radius = (float)Math.Sqrt(value);
                return new((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public class MonoBehaviour
    {
    }
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version stays the text given here, while BepInEx parses it into a System.Version.
        /// </summary>
        public string GUID, Name, Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
    }
}
