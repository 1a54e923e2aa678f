// Stand-in for the UnityEngine API (Vector3, Mathf, Debug): the engine is not rebuilt here.
// It holds only the members that src/ calls, so the engine's code builds and runs outside Unity.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public static Vector3 positiveInfinity
        {
            get { return new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity); }
        }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

        /// <summary>
        /// Unit vector of the same direction, or zero for a vector too short to have one
        /// </summary>
        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1E-05f ? this / length : zero;
            }
        }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        public static float SqrMagnitude(Vector3 v) { return v.sqrMagnitude; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 operator *(Vector3 v, float d) { return new Vector3(v.x * d, v.y * d, v.z * d); }

        public static Vector3 operator *(float d, Vector3 v) { return v * d; }

        public static Vector3 operator /(Vector3 v, float d) { return new Vector3(v.x / d, v.y / d, v.z / d); }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        /// <summary>
        /// True when a and b differ by less than a millionth of the larger of them
        /// </summary>
        public static bool Approximately(float a, float b)
        {
            float scale = Math.Max(Math.Abs(a), Math.Abs(b));
            // Unity uses < with a floor of eight times Mathf.Epsilon; this stub uses <= with
            // float.Epsilon.
            return Math.Abs(a - b) <= Math.Max(1E-06f * scale, float.Epsilon);
        }

        public static float Sign(float f) { return f >= 0 ? 1 : -1; }
    }

    public static class Debug
    {
        public static void LogErrorFormat(string format, params object[] args)
        {
            // Writes to standard error, not Unity's console.
            Console.Error.WriteLine(format, args);
        }
    }
}
