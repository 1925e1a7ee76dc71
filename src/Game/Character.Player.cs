/*
 * Player sword and magic attacks run as coroutines that attach an AttackEffect to the player,
 * yield 0, then yield ticks 1 through Interval. On tick Delay the sword damages every Enemy
 * overlapping a strip in front of the player, while magic fires a Bullet through Shoot, which aims
 * at a target or straight ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Together.Game {
	internal sealed class PlayerSwordAttack : CharacterAttack {
		public PlayerSwordAttack(Player owner) :base(owner) {}
		public override IEnumerator<int> CreateCoroutine() {
			var player = this.Owner as Player;
			var param = player.Parameter;
			var range = param.Attack.Range.Value;
			var effect = new AttackEffect(player.Scene.EffectAtlas, param.Attack.Effect);
			player.AddDrawnChild(effect, asd.ChildManagementMode.RegistrationToLayer | asd.ChildManagementMode.Disposal | asd.ChildManagementMode.IsUpdated, asd.ChildTransformingMode.All, asd.ChildDrawingMode.DrawingPriority);
			yield return 0;
			Resource.PlaySe(@"SE\Sword.ogg");
			for (var i = 1; i <= param.Attack.Interval; i++) {
				if (i == param.Attack.Delay) {
					// The strip starts at the player's horizontal middle and extends range pixels
					// toward the facing side: x 100, width 40 and range 60 give 120 to 180 facing
					// right and 60 to 120 facing left.
					var pos = player.Position + new asd.Vector2DF((player.Size.X / 2) - (player.Direction == Direction.Left ? range : 0), 0);
					var size = new asd.Vector2DF(range, player.Size.Y);
					foreach (var e in player.Scene.GameObjects.OfType<Enemy>().Where((e) => Helper.HasIntersection(pos, size, e.Position, e.Size.To2DF()))) {
						e.AddDamage(player);
					}
				}
				yield return i;
			}
		}
	}
	internal sealed class PlayerMagicAttack : CharacterAttack {
		public PlayerMagicAttack(Player owner) :base(owner) {}
		public override IEnumerator<int> CreateCoroutine() {
			var player = this.Owner as Player;
			var param = player.Parameter;
			var effect = new AttackEffect(player.Scene.EffectAtlas, param.Attack.Effect);
			player.AddDrawnChild(effect, asd.ChildManagementMode.RegistrationToLayer | asd.ChildManagementMode.Disposal | asd.ChildManagementMode.IsUpdated, asd.ChildTransformingMode.All, asd.ChildDrawingMode.DrawingPriority);
			yield return 0;
			for (var i = 1; i <= param.Attack.Interval; i++) {
				if (i == param.Attack.Delay) {
					Resource.PlaySe(@"SE\Magic2.ogg");
					// Stage 1 always aims at the scene's first Mushroom, so one must exist or
					// First throws.
					if (player.Scene is GameSceneStage1) {
						var m = player.Scene.GameObjects.OfType<Mushroom>().First();
						Shoot(player, m);
					} else {
						Shoot(player, null);
					}
				}
				yield return i;
			}
		}

		private void Shoot(Player player, Object target = null) {
			var param = player.Parameter;

			var s = param.Attack.Speed.Value;
			// Offset.X is negated when facing right and kept when facing left, mirroring the
			// launch point.
			var src = player.GetCenterPosition() + param.Attack.Offset.Value * new asd.Vector2DF(-(int)player.Direction, 1);
			// Without a given target, candidates are enemies on the facing side within two thirds
			// of the window width, scored by horizontal distance ahead of the launch point, with
			// distances outside 0 to window width scored float.MaxValue.
			target = target ?? player.Scene.GameObjects.OfType<Enemy>()
				.Where((e) => Math.Abs(Helper.GetVector(player, e).X) < asd.Engine.WindowSize.X * 2 / 3)
				.Where((e) => Helper.GetVector(player, e).X * (int)player.Direction > 0)
				.MinOne((e) => {
					var dX = player.Direction == Direction.Left ? src.X - e.GetCenterPosition().X : e.GetCenterPosition().X - src.X;
					if (0 < dX && dX < asd.Engine.WindowSize.X) {
						return dX;
					}
					return float.MaxValue;
				});
			var v = target != null ? target.GetCenterPosition() - src : new asd.Vector2DF((int)player.Direction, 0);
			// Scales the aim vector to Speed: (3,4) at speed 10 becomes (6,8); a null target gives
			// a straight horizontal shot.
			v.Length = s;
			var b = new Bullet(player, v, param.Attack, target?.GetType());
			b.Position = src;
			b.Angle = v.Degree + 180;
			player.Scene.AddGameObject(b);
		}
	}
}
