/*
 * Checks movement, carrying, attack and damage rules. Each test opens a stage through
 * StageTests.Open, sets heroes and enemies at fixed coordinates, then reads exact positions and HP
 * after a fixed number of steps. Enemies come from Data\Enemy.json with IsUpdated false, so they
 * stay where Spawn puts them unless a test turns them back on.
 */
using System.Collections.Generic;
using System.Linq;
using asd;
using Together.Game;
using Xunit;
using static Together.Tests.Harness;
using static Together.Tests.StageTests;

namespace Together.Tests
{
	/// <summary>The rules that playing a stage rests on: blocks, riders, attacks, damage, falling out.</summary>
	public class PlayRulesTests
	{
		/// <summary>Adds a held-still enemy, the way stage 9 adds its boss.</summary>
		private static Enemy Spawn(string id, float x)
		{
			// An id that is not in the file throws KeyNotFoundException.
			var parameter = Resource.LoadJson<Dictionary<string, EnemyParameter>>(@"Data\Enemy.json")[id];
			// The y is 576 minus the enemy's height, so the enemy's bottom edge sits at 576.
			var enemy = new Enemy(id, parameter) { Position = new Vector2DF(x, 576 - parameter.Size.Y), IsUpdated = false };
			Stage.AddGameObject(enemy);
			return enemy;
		}

		private static IEnumerable<object> Place(string hero, float x, float y)
		{
			Hero(hero).Position = new Vector2DF(x, y);
			foreach (var step in Wait(15)) yield return step;
		}

		[Fact]
		public void BlocksPushBackAndHalfBlocksHoldOnlyFromAbove()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("8").Concat(Wait(10)).Concat(Hold(Keys.D, true)).Concat(Wait(250)).Concat(Hold(Keys.D, false))) yield return step;
				// After D is held for 250 steps, Popo must stop at exactly 17 * 72 - 48 = 1176.
				Assert.Equal(17 * 72 - 48, Hero("Popo").Position.X);

				var lily = Hero("Lily");
				// Lily is set at (600, 512). After Up and 80 steps she must be standing at y 6 *
				// 72 - 64 = 368, with x still 600.
				foreach (var step in Place("Lily", 600, 512).Concat(Press(Keys.Up)).Concat(Wait(80))) yield return step;
				Assert.Equal((600f, 6 * 72 - 64f, true), (lily.Position.X, lily.Position.Y, lily.IsStanding));
			}
			Play(Script());
		}

		[Fact]
		public void RidersAreCarriedByLiftsAndConveyors()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("5").Concat(Place("Lily", 17 * 72 + 12, 512)).Concat(Place("Popo", 25 * 72 + 12, 512))) yield return step;
				var (lily, popo) = (Hero("Lily").Position.X, Hero("Popo").Position.X);
				foreach (var step in Wait(10)) yield return step;
				// Over 10 steps at these two spots, Lily's x must drop by 20 and Popo's must rise
				// by 20.
				Assert.Equal((lily - 20, popo + 20), (Hero("Lily").Position.X, Hero("Popo").Position.X));

				foreach (var step in Open("4").Concat(Place("Popo", 18 * 72 + 12, 4 * 72 - 64))) yield return step;
				var lift = Stage.GameObjects.OfType<Block>().Single(b => b.Id == "LiftH1");
				var offset = Hero("Popo").Position.X - lift.Position.X;
				foreach (var step in Wait(30)) yield return step;
				Assert.Equal(offset, Hero("Popo").Position.X - lift.Position.X);
				Assert.True(Hero("Popo").IsStanding);
			}
			Play(Script());
		}

		[Fact]
		public void TheSwordHitsOnTheFacingSideKnocksBackAndGhostsIgnoreIt()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("0").Concat(Place("Popo", 400, 512))) yield return step;
				// Popo stands at 400 with slimes at 330 and 470 and a ghost at 440. The first
				// slash must cut only the right slime from 3 HP to 1 and push it toward +x. After
				// a tap of A and putting Popo back, the next slash does the same to the left slime
				// toward -x. The ghost stays at 3 throughout.
				var (left, right, ghost) = (Spawn("Slime", 330), Spawn("Slime", 470), Spawn("Ghost", 440));
				foreach (var step in Press(Keys.S).Concat(Wait(20))) yield return step;
				Assert.Equal((3, 1, 3), (left.HP, right.HP, ghost.HP));
				Assert.True(right.KnockbackAccel > 0);

				foreach (var step in Press(Keys.A, 1).Concat(Place("Popo", 400, 512)).Concat(Press(Keys.S)).Concat(Wait(20))) yield return step;
				Assert.Equal((1, 1, 3), (left.HP, right.HP, ghost.HP));
				Assert.True(left.KnockbackAccel < 0);
			}
			Play(Script());
		}

		[Fact]
		public void LilyShootsTheNearestEnemyAheadAndScorpionsCancelTheShot()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("0").Concat(Place("Lily", 300, 512))) yield return step;
				// Lily at 300 shoots once. The slime at 600 drops from 3 HP to 2, while the one
				// behind her at 100 and the farther one at 750 keep 3.
				var (behind, near, far) = (Spawn("Slime", 100), Spawn("Slime", 600), Spawn("Slime", 750));
				foreach (var step in Press(Keys.Down).Concat(Wait(60))) yield return step;
				Assert.Equal((3, 2, 3), (behind.HP, near.HP, far.HP));

				var scorpion = Spawn("Scorpion", 450);
				// With a scorpion at 450, between Lily and the slime at 600, the next shot must
				// leave the scorpion at 4 HP and the slime still at 2.
				foreach (var step in Wait(30).Concat(Press(Keys.Down)).Concat(Wait(60))) yield return step;
				Assert.Equal((4, 2), (scorpion.HP, near.HP));
			}
			Play(Script());
		}

		[Fact]
		public void EnemiesHurtOnContactWithAPauseAndFallingOutCostsHpAndRespawns()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("0").Concat(Wait(15))) yield return step;
				var lily = Hero("Lily");
				var slime = Spawn("Slime", lily.Position.X + 10);
				// Only this slime is allowed to move. Its contact must leave Lily at 9 HP and on
				// its left.
				slime.IsUpdated = true;
				foreach (var step in Wait(10)) yield return step;
				Assert.Equal(9, lily.HP);
				Assert.True(lily.Position.X < slime.Position.X);

				var popo = Hero("Popo");
				foreach (var step in Place("Popo", 1200, 512).Concat(Until(() => popo.HP < 10, 120, "falling out"))) yield return step;
				// When Popo, set at x 1200, first drops below 10 HP, he must read 8 and be back at
				// (108, 504).
				Assert.Equal((8, 108f, 504f), (popo.HP, popo.Position.X, popo.Position.Y));
			}
			Play(Script());
		}

		[Fact]
		public void OnlyAShotOpensTheBossToTheSword()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("0").Concat(Wait(5))) yield return step;
				var boss = new Boss(Resource.LoadJson<Dictionary<string, EnemyParameter>>(@"Data\Enemy.json")["Boss"]) { IsUpdated = false };
				Stage.AddGameObject(boss);
				var (popo, lily) = (Hero("Popo"), Hero("Lily"));
				// A sword hit before any shot must leave the boss at 10 HP. After one of Lily's
				// Bullets, the same hit takes popo.AttackPower off.
				boss.AddDamage(popo);
				Assert.Equal(10, boss.HP);
				boss.AddDamage(new Bullet(lily, new Vector2DF(1, 0), lily.Parameter.Attack, typeof(Boss)));
				boss.AddDamage(popo);
				Assert.Equal(10 - popo.AttackPower, boss.HP);
			}
			Play(Script());
		}
	}
}
