/*
 * Plays the story stages from start to finish. Every conversation is answered with Z, the heroes
 * are steered with keys, and the test then checks what the stage saved in the Record: cleared and
 * opened stages, LastTry, HasThermos, WaterPoured and talk counts. Talk is the general driver and
 * TalkTo the one for a single NPC. Text on screen is matched against lines from
 * Data\Scenario.json, not against strings in this file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;
using Together.Game;
using Together.Menu;
using Xunit;
using static Together.Tests.Harness;
using static Together.Tests.StageTests;

namespace Together.Tests
{
	/// <summary>The prologue, the village, the waterfall, the desert, the boss and the epilogue.</summary>
	public class ScriptedStageTests
	{
		/// <summary>Advances every conversation with Ok until the condition holds.</summary>
		internal static IEnumerable<object> Talk(Func<bool> until, int frames = 3000, string what = "the end of the script")
		{
			// The condition is tested before each round, so Talk yields nothing if it already
			// holds. The frames limit counts rounds, not steps, and a round that presses Z yields
			// every step Press gives.
			for (var i = 0; !until(); i++)
			{
				if (i >= frames) throw new TimeoutException(what + " not reached");
				// The null checks let this run while there is no stage or conversation yet. Z is
				// pressed only while a conversation is running.
				if (Stage?.Conversation?.IsTalking == true)
					foreach (var step in Press(Keys.Z, 1)) yield return step;
				else
					yield return null;
			}
		}

		internal static bool OnTheMap => Layers<StageSelectLayer>().Any();

		[Fact]
		public void AnEmptySlotStartsThePrologueWhichEndsOnTheMapWithLastTry2()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in MenuTests.ToMainMenu().Concat(Press(Keys.Z)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Until(() => Stage is GameSceneStage1 && Stage.GameObjects != null, 120, "the prologue"))
					yield return step;
				var mushroom = Stage.GameObjects.OfType<Mushroom>().Single();
				foreach (var step in Talk(() => OnTheMap)) yield return step;
				Assert.True(mushroom.IsStanding);
				Assert.Equal("2", Record.Load(0).LastTry);
			}
			Play(Script());
		}

		[Fact]
		public void TheProloguesPauseOffersSkip()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("1", new Record()).Concat(Press(Keys.Escape))) yield return step;
				Assert.Contains(Layers<PauseLayer>().Single().Objects.OfType<SelectableTextObject>(), b => b.Text == "スキップ");
				foreach (var step in Press(Keys.Down).Concat(Press(Keys.Down)).Concat(Press(Keys.Z)).Concat(Press(Keys.Up)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Until(() => OnTheMap, 120, "the map")) yield return step;
				Assert.Equal("2", Layers<StageSelectLayer>().Single().Current);
			}
			Play(Script());
		}

		/// <summary>
		/// Matching is by prefix, so "Village_Gentleman" also takes the lines under
		/// "Village_Gentleman_0".
		/// </summary>
		private static string[] Lines(string prefix) => Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json")
			.Where(kv => kv.Key.StartsWith(prefix)).SelectMany(kv => kv.Value).Select(l => l.Content).ToArray();

		/// <summary>
		/// True when some text object in a 2D layer shows one of those lines exactly.
		/// </summary>
		private static bool Shows(string prefix)
			=> Layers<Layer2D>().SelectMany(l => l.Objects).OfType<TextObject2D>().Any(t => Lines(prefix).Contains(t.Text));

		/// <summary>Walks Lily beside an NPC, talks with Attack, and waits until the talk is over.</summary>
		private static IEnumerable<object> TalkTo(string npc, string lines)
		{
			var x = Stage.GameObjects.OfType<Npc>().Single(n => n.Id == npc).Position.X - 40;
			// The arrow key depends on which side of the target x Lily stands. After five steps,
			// Down makes the press that the Until below waits on.
			var key = Hero("Lily").Position.X < x ? Keys.Right : Keys.Left;
			foreach (var step in Walk(Hero("Popo").Position.X, x, Keys.D, key).Concat(Wait(5)).Concat(Press(Keys.Down))) yield return step;
			foreach (var step in Until(() => Stage.Conversation.IsTalking, 300, "the talk with " + npc)) yield return step;
			var shown = false;
			while (Stage.Conversation.IsTalking)
			{
				// The screen is checked before each Z, so a line that shows for even one round
				// counts.
				shown |= Shows(lines);
				foreach (var step in Press(Keys.Z, 1)) yield return step;
			}
			Assert.True(shown, npc + "'s lines");
		}

		[Fact]
		public void VillagersTalkByTheirRulesAndWalkingOutClearsTheVillage()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("2").Concat(Wait(10)).Concat(TalkTo("Scholar", "Village_Scholar_0"))) yield return step;
				// The count must read 0 after the first talk and 1 after the second, and each talk
				// must show a different set of scholar lines.
				Assert.Equal(0, Record.Current.ConversationCount["Scholar"]);
				foreach (var step in TalkTo("Scholar", "Village_Scholar_1")) yield return step;
				Assert.Equal(1, Record.Current.ConversationCount["Scholar"]);
				foreach (var step in TalkTo("Madam", "Village_Madam").Concat(TalkTo("Sisters1", "Village_Sisters"))) yield return step;
				Assert.False(Record.Current.HasThermos);
				foreach (var step in TalkTo("Gentleman", "Village_Gentleman")) yield return step;
				Assert.False(Record.Current.HasThermos);
				// HasThermos stays false until stage 4 is marked cleared on the live record; after
				// that, a talk with the Gentleman sets it.
				Record.Current.Stages[4] = StageState.Cleared;
				foreach (var step in TalkTo("Gentleman", "Village_Gentleman_0")) yield return step;
				Assert.True(Record.Current.HasThermos);

				// Walking out to the left must save stage 2 as cleared and stage 3 as available in
				// slot 0.
				foreach (var step in Walk(700, 700, Keys.A, Keys.Left).Concat(Until(() => OnTheMap, 300, "the map"))) yield return step;
				Assert.Equal((StageState.Cleared, StageState.Available), (Record.Load(0).Stages[2], Record.Load(0).Stages[3]));
			}
			Play(Script());
		}

		[Fact]
		public void TheWaterfallTalksAndPoursTheWaterOnlyWithTheThermos()
		{
			IEnumerable<object> Visit(bool thermos)
			{
				var record = new Record { HasThermos = thermos };
				record.Stages[6] = StageState.Available;
				foreach (var step in Open("6", record).Concat(Wait(10)).Concat(Walk(800, 800))) yield return step;
				var shown = false;
				foreach (var step in Talk(() => OnTheMap)) { shown |= Shows(thermos ? "WaterfallWithBottle" : "WaterfallNoBottle"); yield return step; }
				Assert.True(shown);
				Assert.Equal((thermos, StageState.Cleared, StageState.Available), (record.WaterPoured, record.Stages[6], record.Stages[7]));
			}
			// Both visits run in one Play. Without the thermos the stage still clears and opens
			// stage 7, but WaterPoured stays false.
			Play(Visit(false).Concat(Visit(true)));
		}

		[Fact]
		public void StageSevenSendsTheHeroesBackUnlessTheWaterWasPoured()
		{
			IEnumerable<object> Script()
			{
				var record = new Record { HasThermos = true };
				record.Stages[7] = StageState.Available;
				// Without WaterPoured, stage 7 talks and sends the heroes back to the map with the
				// stage still Available. With it, no talk starts within 30 steps, and walking to
				// 850 clears the stage and opens 8.
				foreach (var step in Open("7", record).Concat(Talk(() => OnTheMap))) yield return step;
				Assert.Equal(StageState.Available, record.Stages[7]);

				record.WaterPoured = true;
				foreach (var step in Open("7", record).Concat(Wait(30))) yield return step;
				Assert.False(Stage.Conversation.IsTalking);
				foreach (var step in Walk(850, 850).Concat(Until(() => OnTheMap, 600, "the map"))) yield return step;
				Assert.Equal((StageState.Cleared, StageState.Available), (record.Stages[7], record.Stages[8]));
			}
			Play(Script());
		}

		[Fact]
		public void TheEpilogueRunsIntoTheStaffRollWhichClearsStageNine()
		{
			IEnumerable<object> Script()
			{
				var record = new Record();
				foreach (var step in Open("10", record).Concat(Talk(() => CurrentScene is StaffRoll))) yield return step;
				foreach (var step in Until(() => OnTheMap, 1200, "the map")) yield return step;
				// After the staff roll returns to the map, slot 0 must hold stage 9 cleared and
				// LastTry back at "2".
				Assert.Equal((StageState.Cleared, "2"), (Record.Load(0).Stages[9], Record.Load(0).LastTry));
			}
			Play(Script());
		}

		[Fact]
		public void TheBossIsMetFoughtAndBeatenAndStageTenFollows()
		{
			IEnumerable<object> Script()
			{
				// The talks before the fight run until the boss music starts, and then exactly two
				// bricks must sit at y 0.
				foreach (var step in Open("9").Concat(Talk(() => MenuTests.CurrentBgm == @"BGM\Boss.ogg", 2000, "the fight"))) yield return step;
				var boss = Stage.GameObjects.OfType<Boss>().Single();
				Assert.Equal(2, Stage.GameObjects.OfType<Block>().Count(b => b.Id == "Brick" && b.Position.Y == 0));

				var beamSeen = false;
				// D is held while the gap is over 45, Down fires every 60th round, and S swings
				// every 25th round when the gap is under 56. With the boss 600 and Popo 500, the
				// gap is 600 - 500 - 48 = 52, so D is let go and S swings.
				for (var frame = 0; boss.HP > 0; frame++)
				{
					Assert.True(frame < 3000, "the boss still stands");
					// A beam counts only once the boss is below 0.7 of Parameter.HP.
					beamSeen |= Stage.GameObjects.OfType<BossBeam>().Any() && boss.HP < 0.7 * boss.Parameter.HP;
					var gap = boss.Position.X - Hero("Popo").Position.X - 48;
					Engine.Keyboard.SetKey(Keys.D, gap > 45);
					if (frame % 60 == 0) foreach (var step in Press(Keys.Down, 1)) yield return step;
					else if (frame % 25 == 0 && gap < 56) foreach (var step in Press(Keys.S, 1)) yield return step;
					else yield return null;
				}
				foreach (var step in Talk(() => Stage is GameSceneStage10, 2000, "stage 10")) yield return step;
				Assert.True(beamSeen);
			}
			Play(Script());
		}
	}
}
