/*
 * Holds the volume settings, BGM defaulting to 80 and SE to 100, in serializable form.
 */
using asd;

namespace Together
{
	/// <summary>設定を保存する</summary>
	[System.Serializable]
	internal sealed class Config
	{
		public int BGMVolume { get; set; } = 80;
		public int SEVolume { get; set; } = 100;
	}
}
