/*
 * Shared constants: stage count, title, save paths, grid size, speed limit and UI colors.
 */
using asd;

namespace Together
{
	/// <summary>使い回しが効くものは定義しておく</summary>
	internal static class Consts
	{
		/// <summary>
		/// Not readonly, unlike the rest; DebugMenu makes one stage link for each id from 0 to
		/// NumStage-1.
		/// </summary>
		public static int NumStage = 11;

        public static readonly string Title = "ミステリカ";
        public static readonly string ConfigPath = "Save\\Config.bin";
        /// <summary>
        /// Contains a {0} placeholder for composite formatting.
        /// </summary>
        public static readonly string RecordPath = "Save\\Record{0}.bin";

        public static readonly Vector2DI GridSize = new Vector2DI(72, 72);
        public static readonly float MaxSpeed = 40f;

        public static readonly Color HeaderColor = new Color(106, 57, 6);
        public static readonly Color FreeColor = new Color(190, 172, 150);
        public static readonly Color HoverColor = new Color(199, 164, 120);
    }
}
