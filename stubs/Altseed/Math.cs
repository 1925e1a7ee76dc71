// A plain stand-in for the Altseed engine's value types: not the engine. See README.md.
using System;

namespace asd
{
	public struct Vector2DF
	{
		public float X;
		public float Y;

		public Vector2DF(float x, float y) { X = x; Y = y; }

		public float SquaredLength => X * X + Y * Y;

		/// <summary>Setting it rescales the vector and keeps its direction.</summary>
		public float Length
		{
			get => (float)Math.Sqrt(SquaredLength);
			set
			{
				var length = Length;
				if (length == 0) return;
				X *= value / length;
				Y *= value / length;
			}
		}

		/// <summary>atan2 in degrees; setting it turns the vector and keeps its length.</summary>
		public float Degree
		{
			get => (float)(Math.Atan2(Y, X) * 180 / Math.PI);
			set
			{
				var length = Length;
				X = (float)(Math.Cos(value * Math.PI / 180) * length);
				Y = (float)(Math.Sin(value * Math.PI / 180) * length);
			}
		}

		public Vector2DI To2DI() => new Vector2DI((int)X, (int)Y);

		public static float Cross(Vector2DF a, Vector2DF b) => a.X * b.Y - a.Y * b.X;

		public static Vector2DF operator +(Vector2DF a, Vector2DF b) => new Vector2DF(a.X + b.X, a.Y + b.Y);
		public static Vector2DF operator -(Vector2DF a, Vector2DF b) => new Vector2DF(a.X - b.X, a.Y - b.Y);
		public static Vector2DF operator -(Vector2DF a) => new Vector2DF(-a.X, -a.Y);
		public static Vector2DF operator *(Vector2DF a, Vector2DF b) => new Vector2DF(a.X * b.X, a.Y * b.Y);
		public static Vector2DF operator *(Vector2DF a, float b) => new Vector2DF(a.X * b, a.Y * b);
		public static Vector2DF operator /(Vector2DF a, float b) => new Vector2DF(a.X / b, a.Y / b);
	}

	public struct Vector2DI
	{
		public int X;
		public int Y;

		public Vector2DI(int x, int y) { X = x; Y = y; }

		public Vector2DF To2DF() => new Vector2DF(X, Y);

		public static Vector2DI operator *(Vector2DI a, Vector2DI b) => new Vector2DI(a.X * b.X, a.Y * b.Y);
		public static Vector2DI operator /(Vector2DI a, int b) => new Vector2DI(a.X / b, a.Y / b);
		public static Vector2DI operator -(Vector2DI a, Vector2DI b) => new Vector2DI(a.X - b.X, a.Y - b.Y);
	}

	public struct Vector3DF
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3DF(float x, float y, float z) { X = x; Y = y; Z = z; }

		public static Vector3DF operator +(Vector3DF a, Vector3DF b) => new Vector3DF(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
	}

	public struct RectF
	{
		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }

		public RectF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
		public RectF(Vector2DF position, Vector2DF size) : this(position.X, position.Y, size.X, size.Y) { }

		public Vector2DF Size => new Vector2DF(Width, Height);

		/// <summary>The corners clockwise from (X, Y).</summary>
		public Vector2DF[] Vertexes => new[]
		{
			new Vector2DF(X, Y), new Vector2DF(X + Width, Y), new Vector2DF(X + Width, Y + Height), new Vector2DF(X, Y + Height)
		};
	}

	public struct RectI
	{
		public Vector2DI Position;
		public Vector2DI Size;

		public RectI(Vector2DI position, Vector2DI size) { Position = position; Size = size; }
	}

	public struct Color
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
	}

	public static class MathHelper
	{
		/// <summary>Note the order: the upper bound comes before the lower one.</summary>
		public static int Clamp(int value, int max, int min) => Math.Max(min, Math.Min(max, value));

		public static float RadianToDegree(float radian) => (float)(radian * 180 / Math.PI);
	}
}
