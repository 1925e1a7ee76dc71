/*
 * Plays a one-shot atlas animation as a child of a player. It advances one frame every two
 * updates, disposes itself after the last frame, and mirrors to the player's facing.
 */
using System.Linq;

using sollavex.Altseed;

namespace Together.Game {
	internal sealed class AttackEffect : asd.TextureObject2D {
		private TextureAtlas Atlas;
		private string Name;
		private int Count;
		private int FrameCount;

		public AttackEffect(TextureAtlas atlas, string name) {
			this.Atlas = atlas;
			this.Name = name;
			this.FrameCount = this.Atlas.Keys.Count((string k) => k.Contains(name));
			this.Count = 0;
			this.DrawingPriority = 100;
		}
		protected override void OnUpdate() {
			this.Texture = this.Atlas.Texture;
			this.Src = this.Atlas[$"{this.Name}{this.Count++ / 2}"];
			// Count has already been incremented here: with 3 frames, updates show 0,0,1,1,2,2,
			// and disposal happens on the sixth update, when Count reaches 6.
			if (this.Count / 2 == this.FrameCount) {
				base.Dispose();
			}
			var p = this.Parent as Player;
			if (p == null) {
				return;
			}
			this.TurnLR = p.Direction == Direction.Right;
			this.CenterPosition = this.Src.Size * 0.5F.V(1);
			this.Position = p.Size.To2DF() * 0.5F.V(1);
		}
	}
}
