/*
 * Facing direction whose values are signs, cast to int elsewhere as a -1 or +1 multiplier.
 */
namespace Together {
	internal enum Direction {
		Left = -1,
		Right = 1
	}
}
