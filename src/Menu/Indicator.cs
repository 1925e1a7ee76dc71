/*
 * Sprite taken from the interface texture atlas that bobs sideways. Each update advances Counter
 * and offsets the center point by 8·y², where y sweeps from -1 to 1 every 60 updates.
 */
using sollavex.Altseed;

namespace Together.Menu
{
	internal sealed class Indicator : asd.TextureObject2D
	{
		public int Counter { get; set; } = 0;

		public Indicator(TextureAtlas atlas)
		{
			this.Texture = atlas.Texture;
			this.Src = atlas["Indicator"];
		}

		protected override void OnUpdate()
		{
			var x = Counter++ / 30f;
			// y is (x mod 2) - 1. Example: Counter 45 gives x 1.5, y 0.5 and an offset of 2.
			var y = x - (float)System.Math.Floor(x / 2) * 2 - 1;
			this.CenterPosition = this.Src.Size / 2f + new asd.Vector2DF(8 * y * y, 0);
		}
	}
}
