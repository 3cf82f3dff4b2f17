// Stand-in for the Godot engine: the math value types and Mathf the game uses.
using System;
using System.Globalization;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new(0, 0);
        public static Vector2 One => new(1, 1);

        public readonly float Length() => MathF.Sqrt(X * X + Y * Y);
        public readonly float Dot(Vector2 with) => X * with.X + Y * with.Y;
        public readonly float Angle() => MathF.Atan2(Y, X);
        public readonly bool IsFinite() => float.IsFinite(X) && float.IsFinite(Y);

        public readonly Vector2 Lerp(Vector2 to, float weight) => new(X + (to.X - X) * weight, Y + (to.Y - Y) * weight);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 v) => new(-v.X, -v.Y);
        public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
        public static Vector2 operator *(float s, Vector2 v) => new(v.X * s, v.Y * s);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator /(Vector2 v, float s) => new(v.X / s, v.Y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override readonly bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y);
        public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new(0, 0, 0);
        public readonly bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override readonly bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);
        public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y}, {Z})");
    }

    public struct Color : IEquatable<Color>
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color(float r, float g, float b, float a = 1f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public readonly Color Lerp(Color to, float weight) => new(
            R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);

        public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override readonly bool Equals(object obj) => obj is Color c && Equals(c);
        public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({R}, {G}, {B}, {A})");
    }

    public static class Colors
    {
        public static Color White => new(1, 1, 1);
        public static Color Yellow => new(1, 1, 0);
        public static Color DarkGreen => new(0, 0.392157f, 0);
        public static Color DarkRed => new(0.545098f, 0, 0);
        public static Color DarkGray => new(0.662745f, 0.662745f, 0.662745f);
    }

    public struct Rect2 : IEquatable<Rect2>
    {
        public Vector2 Position;
        public Vector2 Size;

        public Rect2(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }

        public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height))
        {
        }

        public readonly Vector2 End => Position + Size;

        public readonly bool Equals(Rect2 other) => Position == other.Position && Size == other.Size;
        public override readonly bool Equals(object obj) => obj is Rect2 r && Equals(r);
        public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
    }

    public struct Transform2D
    {
        public Vector2 X;
        public Vector2 Y;
        public Vector2 Origin;

        public Transform2D(float rotation, Vector2 origin)
        {
            X = new Vector2(MathF.Cos(rotation), MathF.Sin(rotation));
            Y = new Vector2(-MathF.Sin(rotation), MathF.Cos(rotation));
            Origin = origin;
        }

        public readonly float Rotation => MathF.Atan2(X.Y, X.X);
    }

    public static class Mathf
    {
        public const float Pi = MathF.PI;
        public const float Tau = MathF.PI * 2;

        public static float Abs(float s) => Math.Abs(s);
        public static float Cos(float s) => MathF.Cos(s);
        public static float DegToRad(float deg) => deg * (Pi / 180f);
        public static float RadToDeg(float rad) => rad * (180f / Pi);
        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
        public static float InverseLerp(float from, float to, float weight) => (weight - from) / (to - from);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Wrap(float value, float min, float max)
        {
            var range = max - min;
            // Only a range of exactly zero returns min. Godot's Wrap returns min whenever the
            // range is approximately zero.
            if (range == 0)
            {
                return min;
            }

            var result = value - range * MathF.Floor((value - min) / range);
            return result >= max ? min : result;
        }

        public static float LerpAngle(float from, float to, float weight)
        {
            var difference = (to - from) % Tau;
            var distance = (2 * difference) % Tau - difference;
            return from + distance * weight;
        }
    }
}
