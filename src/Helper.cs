/*
 * Gathers small shared utilities. It saves and loads objects as JSON through one shared Newtonsoft
 * serializer, builds the fade transitions used for scene changes, and tests boxes and segments for
 * intersection. It also wraps one shared Random instance, normalizes angles and blends colors.
 * ReadSave and WriteSave catch every exception and report failure as null or false, so callers
 * must check the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Together
{
	internal static class Helper
	{
		private static JsonSerializer Serializer { get; } = new JsonSerializer();

		private static Random Random = new Random();

		internal static bool IsValidEnvironment() => Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Unix;
		internal static void EnsureDirectoryExists(string path)
		{
			if (!Directory.Exists(path)) Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Opens the file for reading with FileShare.None. A missing file, malformed JSON or a
		/// result that is not a T gives null instead of throwing, because `as T` and the catch both
		/// fall back to null.
		/// </summary>
		internal static T ReadSave<T>(string path) where T : class
		{
			try
			{
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
				using (var reader = new StreamReader(stream))
					return Serializer.Deserialize(reader, typeof(T)) as T;
			}
			catch (Exception) { return null; }
		}

		internal static bool WriteSave<T>(string path, T obj) where T : class
		{
			try
			{
				// Creates the parent directory first so that FileMode.Create can succeed when the
				// folder does not exist yet.
				EnsureDirectoryExists(Path.GetDirectoryName(path));
				// FileMode.Create overwrites any existing file at path.
				using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
				using (var writer = new StreamWriter(stream))
					Serializer.Serialize(writer, obj);
				return true;
			}
			catch (Exception) { return false; }    // ビビる必要無し
		}

		/// <summary>
		/// Both properties build a new TransitionFade on every access; GoalTransition differs only
		/// in its larger second argument.
		/// </summary>
		internal static asd.Transition Transition => new asd.TransitionFade(1, 1);
		internal static asd.Transition GoalTransition => new asd.TransitionFade(1, 2.3f);

		/// <summary>
		/// Axis-aligned box overlap with inclusive bounds, so boxes that only touch count as
		/// intersecting. Example: pos1 (0,0) size (10,10) and pos2 (10,0) size (5,5) give 10 &lt;=
		/// 10 on X, so the result is true.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasIntersection(asd.Vector2DF pos1, asd.Vector2DF size1, asd.Vector2DF pos2, asd.Vector2DF size2) =>
			pos1.X <= pos2.X + size2.X && pos2.X <= pos1.X + size1.X && pos1.Y <= pos2.Y + size2.Y && pos2.Y <= pos1.Y + size1.Y;

		/// <summary>
		/// Treats each object's Position as its box origin and its Size, converted to float, as the
		/// extent.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasIntersection(Game.Object obj1, Game.Object obj2) =>
			HasIntersection(obj1.Position, obj1.Size.To2DF(), obj2.Position, obj2.Size.To2DF());

		/// <summary>
		/// Extension method giving the vector from obj1's center to obj2's center.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static asd.Vector2DF GetVector(this Game.Object obj1, Game.Object obj2) =>
			obj2.GetCenterPosition() - obj1.GetCenterPosition();

		// Random
		internal static int GetRandomInt() => Random.Next();
		internal static int GetRandomInt(int max) => Random.Next(max);//0~max-1
		internal static int GetRandomInt(int min, int max) => Random.Next(min, max);//min~max-1
		internal static float GetRandomFloat() => (float)Random.NextDouble();

		/// <summary>
		/// Maps any angle into [0,360). C# % keeps the sign of the dividend, so negative results
		/// need +360. Example: -90 % 360 is -90, which becomes 270; 720 becomes 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float DegreeNormalize(float degree)
		{
			degree %= 360;
			return degree < 0 ? degree + 360 : degree;
		}

		/// <summary>
		/// Interpolates each channel linearly; ratio 0 gives color1 and ratio 1 gives color2, and
		/// the cast truncates. Example: R values 100 and 200 at ratio 0.25 give 125.
		/// </summary>
		public static asd.Color Blend(asd.Color color1, asd.Color color2, float ratio) => new asd.Color(
			(int)(color1.R * (1f - ratio) + color2.R * ratio),
			(int)(color1.G * (1f - ratio) + color2.G * ratio),
			(int)(color1.B * (1f - ratio) + color2.B * ratio),
			(int)(color1.A * (1f - ratio) + color2.A * ratio));

		// ある線と点とのs*tベクトル<=0 (つまり<0||=0)が線分の交差
		public static bool HasLineIntersection(asd.Vector2DF segment0, asd.Vector2DF segment1, asd.Vector2DF lineSource, asd.Vector2DF lineVector)
		{
			// t and s are cross products that give the side of the infinite line through
			// lineSource along lineVector on which each segment end lies. A product <= 0 means the
			// ends are on opposite sides or one lies on the line. Example: source (0,0), vector
			// (1,0) and segment (0,-1)-(0,1) give t=1 and s=-1, so the result is true.
			var t = (lineSource.X - (lineSource.X + lineVector.X)) * (segment0.Y - lineSource.Y) + (lineSource.Y - (lineSource.Y + lineVector.Y)) * (lineSource.X - segment0.X);
			var s = (lineSource.X - (lineSource.X + lineVector.X)) * (segment1.Y - lineSource.Y) + (lineSource.Y - (lineSource.Y + lineVector.Y)) * (lineSource.X - segment1.X);
			return t * s <= 0;
		}


		/// <summary> 参考:矩形-線分の交点 </summary>
		public static bool HasLineIntersection(asd.RectF rect, asd.Vector2DF lineSource, asd.Vector2DF lineVector)
		{
			// 矩形の[x,y],[x+width,y],[x+width,y+height],[x,y+height]を時計回りに見た時の線分を特定する
			for (var i = 1; i <= 3; i++)
			{
				// Tests the vertex pairs (0,1), (1,2) and (2,3) against the line and returns at
				// the first hit.
				if (HasLineIntersection(rect.Vertexes[i - 1], rect.Vertexes[i], lineSource, lineVector))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Each segment's endpoints must lie on opposite sides of, or on, the other segment's line;
		/// zero cross products pass, so touching endpoints count.
		/// </summary>
		private static bool HasIntersection((asd.Vector2DF, asd.Vector2DF) seg0, (asd.Vector2DF, asd.Vector2DF) seg1) =>
			asd.Vector2DF.Cross(seg0.Item2 - seg0.Item1, seg1.Item1 - seg0.Item1) * asd.Vector2DF.Cross(seg0.Item2 - seg0.Item1, seg1.Item2 - seg0.Item1) <= 0
			&& asd.Vector2DF.Cross(seg1.Item2 - seg1.Item1, seg0.Item1 - seg1.Item1) * asd.Vector2DF.Cross(seg1.Item2 - seg1.Item1, seg0.Item2 - seg1.Item1) <= 0;
		/// <summary> 矩形の辺のうち一辺でも線分と交点があれば交差 </summary>
		public static bool HasIntersection(asd.RectF rect, asd.Vector2DF segment0, asd.Vector2DF segment1) =>
			Enumerable.Range(0, 4)
				.Zip(Enumerable.Range(1, 4), (x0, x1) => (rect.Vertexes[x0], rect.Vertexes[x1 % 4]))
				.Any(s => HasIntersection(s, (segment0, segment1)));
	}
}
