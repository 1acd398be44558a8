// Stand-in for XNA Framework 3.1's value types (Microsoft.Xna.Framework): only the members that
// the project uses.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 One { get { return new Vector2(1, 1); } }

        public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
        {
            return new Vector2(Math.Min(Math.Max(value.X, min.X), max.X), Math.Min(Math.Max(value.Y, min.Y), max.Y));
        }
    }

    public struct Vector3
    {
        /// <summary>
        /// The values are dropped, as this stub has no fields; XNA's Vector3 keeps X, Y and Z.
        /// </summary>
        public Vector3(float x, float y, float z)
        {
        }
    }

    public struct Vector4
    {
        public Vector4(float x, float y, float z, float w)
        {
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
