// Stand-in for the game's TaleWorlds.Library: only the members the module calls.
using System;

namespace TaleWorlds.Library
{
    /// <summary>The game's root folder, ending with "/"; the host sets it.</summary>
    public static class BasePath
    {
        public static string Name { get; set; } = "";
    }

    public struct Vec3
    {
        public float x, y, z;

        public Vec3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vec3 Zero => new Vec3(0, 0, 0);

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vec3 operator *(Vec3 a, float k) => new Vec3(a.x * k, a.y * k, a.z * k);

        public float Distance(Vec3 v) =>
            (float) Math.Sqrt((x - v.x) * (x - v.x) + (y - v.y) * (y - v.y) + (z - v.z) * (z - v.z));
    }

    /// <summary>Side, forward and up axes.</summary>
    public struct Mat3
    {
        public Vec3 s, f, u;

        public static Mat3 Identity => new Mat3 {s = new Vec3(1, 0, 0), f = new Vec3(0, 1, 0), u = new Vec3(0, 0, 1)};
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        public MatrixFrame Elevate(float amount) => new MatrixFrame(rotation, origin + rotation.u * amount);
    }

    public struct Color
    {
        public float Red, Green, Blue;
    }

    public static class Colors
    {
        public static readonly Color Yellow = new Color {Red = 1, Green = 1};
    }

    /// <summary>The game's debug helper; the module only names it.</summary>
    public static class Debug { }
}
