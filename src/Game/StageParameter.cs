/*
 * JSON stage settings: a bitmap name with a PixelDictionary mapping string keys to strings,
 * background, BGM, atlas, title and Next, plus a background's texture and scroll speed.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Together.Game {
	internal sealed class StageParameter  {
		[JsonProperty] public readonly string Bitmap;
		[JsonProperty] public readonly ReadOnlyDictionary<string, string> PixelDictionary;
		[JsonProperty] public readonly string Background;
		[JsonProperty] public readonly string Bgm;
		[JsonProperty] public readonly string Atlas;
		[JsonProperty] public readonly string Title;
		[JsonProperty] public readonly string Next;
	}

	internal sealed class BackgroundParameter {
		[JsonProperty] public readonly string Texture;
		[JsonProperty] public readonly float Speed;
	}
}
