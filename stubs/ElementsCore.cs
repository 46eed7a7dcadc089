// Stands in for Elements.Core, Resonite's math library: the vector, colour and math members that the mod calls,
// with real math.
using System;

namespace Elements.Core
{
    public readonly record struct float3(float x, float y, float z)
    {
        public static float3 Zero => default;

        public float Magnitude => MathF.Sqrt(MathX.Dot(this, this));

        public float3 Normalized => this / Magnitude;

        public static float3 operator +(in float3 a, in float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static float3 operator -(in float3 a, in float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float3 operator *(in float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);

        public static float3 operator /(in float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
    }

    public readonly record struct colorX(float r, float g, float b)
    {
        public static colorX Red => new colorX(1f, 0f, 0f);

        public static colorX Green => new colorX(0f, 1f, 0f);

        public static colorX Blue => new colorX(0f, 0f, 1f);
    }

    public static class MathX
    {
        public static float Dot(in float3 a, in float3 b) => (a.x * b.x) + (a.y * b.y) + (a.z * b.z);

        public static float Distance(in float3 a, in float3 b) => (a - b).Magnitude;

        /// <summary>
        ///     The part of <paramref name="a"/> that is perpendicular to <paramref name="b"/>.
        /// </summary>
        public static float3 Reject(in float3 a, in float3 b) => a - (b * (Dot(a, b) / Dot(b, b)));

        /// <summary>
        ///     The angle between two directions, in degrees.
        /// </summary>
        public static float Angle(in float3 a, in float3 b) =>
            MathF.Acos(Math.Clamp(Dot(a.Normalized, b.Normalized), -1f, 1f)) * 180f / MathF.PI;

        public static float Max(float a, float b) => MathF.Max(a, b);
    }
}
