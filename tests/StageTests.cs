/*
 * Drives the game frame by frame through iterator scripts that `Play` runs, checking that a stage
 * opens from the map, can be walked to its goal and cleared, and that game over and pause menus
 * respond to keys. Each script yields one step at a time and chains helper sequences with
 * `Concat`. The shared `Record.Current` and the saved record with id 0 carry progress between the
 * menu and the stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;
using Together.Game;
using Together.Menu;
using Xunit;
using static Together.Tests.Harness;

namespace Together.Tests
{
	/// <summary>A stage from the map to its goal, game over and pause.</summary>
	public class StageTests
	{
		/// <summary>
		/// The `as` cast makes this null whenever the current scene is not a `GameScene`. `Hero`
		/// uses `Single`, so it throws unless exactly one player has that id.
		/// </summary>
		internal static GameScene Stage => CurrentScene as GameScene;
		internal static Player Hero(string id) => Stage.GameObjects.OfType<Player>().Single(p => p.Id == id);

		/// <summary>Opens a stage straight away with the given record, as the map's Ok does.</summary>
		internal static IEnumerable<object> Open(string id, Record record = null)
		{
			yield return null;
			// The record is set before the scene is created and switched to; passing null gives a
			// fresh `Record`.
			Record.Current = record ?? new Record();
			var scene = GameScene.Create(id);
			Engine.ChangeScene(scene);
			// Waits until the new scene is current and its `GameObjects` exist; the text names
			// what was awaited.
			foreach (var step in Until(() => Stage == scene && scene.GameObjects != null, 5, "stage " + id)) yield return step;
		}

		/// <summary>Holds each hero's key until the hero's X passes the mark, then lets go.</summary>
		internal static IEnumerable<object> Walk(float popoX, float lilyX, Keys popoKey = Keys.D, Keys lilyKey = Keys.Right)
		{
			Engine.Keyboard.SetKey(popoKey, true);
			Engine.Keyboard.SetKey(lilyKey, true);
			for (var i = 0; i < 600; i++)
			{
				// The key sets the direction. With D, Popo is done once X >= `popoX`; with any
				// other key, once X <= `popoX`. A null `Stage` counts as done, so the walk stops
				// if the scene has been left.
				var popoDone = Stage == null || (popoKey == Keys.D ? Hero("Popo").Position.X >= popoX : Hero("Popo").Position.X <= popoX);
				var lilyDone = Stage == null || (lilyKey == Keys.Right ? Hero("Lily").Position.X >= lilyX : Hero("Lily").Position.X <= lilyX);
				// Each key is let go as soon as its own hero arrives, while the other hero keeps
				// walking.
				if (popoDone) Engine.Keyboard.SetKey(popoKey, false);
				if (lilyDone) Engine.Keyboard.SetKey(lilyKey, false);
				if (popoDone && lilyDone) yield break;
				yield return null;
			}
			// Reached only after 600 steps without both heroes arriving.
			throw new TimeoutException("the heroes did not get there");
		}

		[Fact]
		public void AStageIsStartedFromTheMapWalkedToItsGoalAndCleared()
		{
			IEnumerable<object> Script()
			{
				// Save slot 0 has stages 3 and 4 open and 4 as the last try, so the menu finds it
				// when it loads.
				var saved = new Record { Id = 0, LastTry = "4" };
				saved.Stages[3] = saved.Stages[4] = StageState.Available;
				saved.Save();
				foreach (var step in MenuTests.ToMainMenu().Concat(Press(Keys.Z)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Press(Keys.Z).Concat(Until(() => Stage?.GameObjects != null, 120, "stage 4"))) yield return step;
				Assert.Equal("4", Stage.Id);
				// Every `Character` must have its own `HPIndicator` drawn, and the stage title
				// must appear as text.
				var drawn = Layers<Layer2D>().SelectMany(l => l.Objects).ToArray();
				Assert.Equal(Stage.GameObjects.OfType<Character>().Count(), drawn.OfType<HPIndicator>().Count());
				Assert.Contains(drawn.OfType<TextObject2D>(), t => t.Text == Stage.Parameter.Title);
				foreach (var step in Wait(30).Concat(Walk(2120, 2120))) yield return step;
				foreach (var step in Until(() => CurrentScene is MenuScene, 600, "back to the map")) yield return step;
				var record = Record.Load(0);
				// Clearing stage 4 marks it cleared, opens 5 and 6, and leaves 3 available.
				Assert.Equal(new[] { StageState.Cleared, StageState.Available, StageState.Available, StageState.Available },
					new[] { record.Stages[4], record.Stages[5], record.Stages[6], record.Stages[3] });
			}
			Play(Script());
		}

		[Fact]
		public void AHeroAtZeroHpOpensGameOverWhoseRetryAndSurrenderWork()
		{
			IEnumerable<object> Lose()
			{
				foreach (var step in Open("3")) yield return step;
				// Hits are spaced 21 steps apart until Popo's HP reaches zero.
				while (Hero("Popo").HP > 0)
				{
					Hero("Popo").AddDamage(null);
					foreach (var step in Wait(21)) yield return step;
				}
				foreach (var step in Until(() => Layers<GameoverLayer>().Any(), 5, "game over")) yield return step;
			}
			IEnumerable<object> Script()
			{
				foreach (var step in Lose()) yield return step;
				// Positions taken now must match 30 steps later, which shows the stage is frozen
				// behind game over.
				var frozen = Stage.GameObjects.Select(o => o.Position).ToArray();
				foreach (var step in Wait(30)) yield return step;
				Assert.Equal(frozen, Stage.GameObjects.Select(o => o.Position).ToArray());
				var lost = Stage;
				// Z on game over retries, giving a new `GameScene` for the same id with Popo's HP
				// back to 10.
				foreach (var step in Press(Keys.Z).Concat(Until(() => Stage != null && Stage != lost && Stage.GameObjects != null, 120, "retry"))) yield return step;
				Assert.Equal(("3", 10), (Stage.Id, Hero("Popo").HP));
				// Down then Z picks the second game over choice, which returns to the map.
				foreach (var step in Lose().Concat(Press(Keys.Down)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Until(() => Layers<StageSelectLayer>().Any(), 120, "the map")) yield return step;
			}
			Play(Script());
		}

		[Fact]
		public void PauseResumesAndAsksBeforeRestartingOrSurrendering()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in Open("3").Concat(Press(Keys.Escape))) yield return step;
				Assert.True(Stage.IsPaused);
				foreach (var step in Press(Keys.Z)) yield return step;
				Assert.False(Stage.IsPaused);

				var first = Stage;
				// Down then Z on the pause menu opens a confirmation. Z on that default choice
				// keeps the same stage and pause layer.
				foreach (var step in Press(Keys.Escape).Concat(Press(Keys.Down)).Concat(Press(Keys.Z))) yield return step;
				Assert.Single(Layers<ConfirmYesNoLayer>());
				foreach (var step in Press(Keys.Z)) yield return step;
				Assert.Same(first, Stage);
				Assert.Single(Layers<PauseLayer>());
				// Up then Z in the confirmation accepts, so the stage restarts.
				foreach (var step in Press(Keys.Z).Concat(Press(Keys.Up)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Until(() => Stage != null && Stage != first && Stage.GameObjects != null, 120, "restart")) yield return step;

				// The third pause choice, confirmed with Up then Z, leaves for the map.
				foreach (var step in Press(Keys.Escape).Concat(Press(Keys.Down)).Concat(Press(Keys.Down)).Concat(Press(Keys.Z)).Concat(Press(Keys.Up)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Until(() => Layers<StageSelectLayer>().Any(), 120, "the map")) yield return step;
			}
			Play(Script());
		}
	}
}
