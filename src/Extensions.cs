/*
 * Small extension helpers for hit tests, alpha changes, center points, building vectors and
 * picking a minimum element.
 */
using System.Linq;
using asd;

namespace Together
{
	internal static class Extensions
	{
		/// <summary>ベクトルが矩形内にあるか</summary>
		/// <param name="p0">最上点</param>
		/// <param name="p1">最外点</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public static bool IsInner(this Vector2DF v, Vector2DF p0, Vector2DF p1)
		{
			// Strict comparisons: p0 is the top-left corner, p1 the bottom-right, and points
			// exactly on an edge count as outside.
			return p0.X < v.X && v.X < p1.X && p0.Y < v.Y && v.Y < p1.Y;
		}

		/// <summary>アルファ値を変更した色を取得します。</summary>
		/// <param name="alpha">変更したいアルファ値</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static Color
			SetAlpha(this Color color, byte alpha) => new Color(color.R, color.G, color.B, alpha);

		/// <summary>アルファ値を変更する</summary>
		/// <param name="alpha">変更したいアルファ値</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static void SetAlpha(this DrawnObject2D obj, byte alpha)
			=> obj.Color = SetAlpha(obj.Color, alpha);

		/// <summary>アルファ値を変更する</summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static void SetAlpha(this DrawnObject2D obj, int alpha)
			=> obj.Color = SetAlpha(
				obj.Color,
				(byte)MathHelper.Clamp(alpha, 255, 0));

		/// <summary>
		/// Center from the top-left Position plus half of Size: position (10, 20) with size (72,
		/// 72) gives (46, 56).
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static Vector2DF GetCenterPosition(this Game.Object obj)
			=> obj.Position + obj.Size.To2DF() / 2f;

		/// <summary>
		/// Puts the pivot at the middle of the rendered text, so Position then places the text's
		/// center.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static void SetCenterPositionCenter(this TextObject2D obj)
			=> obj.CenterPosition = obj.Font.CalcTextureSize(obj.Text, WritingDirection.Horizontal).To2DF() / 2f;

		/// <summary>
		/// Builds a vector from two floats, for example 0.5F.V(1).
		/// </summary>
		internal static Vector2DF V(this float x, float y) => new Vector2DF(x, y);

		/// <summary>
		/// Returns the element with the smallest selector value, the earlier one on ties, or
		/// default(T) when empty. The collection is enumerated twice and the selector runs twice
		/// per comparison.
		/// </summary>
		public static T MinOne<T, U>(this System.Collections.Generic.IEnumerable<T> collection, System.Func<T, U> selector) where U : System.IComparable<U>
			=> collection.Any() ? collection.Aggregate((e0, e1) => (selector(e0).CompareTo(selector(e1)) <= 0 ? e0 : e1)) : default;
	}
}
