/*
 * Unit-level checks of Helper's geometry, angle and colour maths, of Record saving and loading,
 * and of how keys and a pad become InputState values. Only the last test runs steps through
 * Harness.Play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using asd;
using Xunit;

namespace Together.Tests
{
	/// <summary>The rules in the game's own code that every job rests on.</summary>
	public class RulesTests
	{
		[Fact]
		public void BoxesAndSegmentsIntersectWhenTheyTouchOrCross()
		{
			// The second argument is a size, not a corner. If it were a corner, the boxes in the
			// False case would overlap. Here (0,0) size 10 and (10,10) size 5 meet only at a
			// corner, which counts, while starting at x 10.5 leaves a gap.
			Assert.True(Helper.HasIntersection(new Vector2DF(0, 0), new Vector2DF(10, 10), new Vector2DF(10, 10), new Vector2DF(5, 5)));
			Assert.False(Helper.HasIntersection(new Vector2DF(0, 0), new Vector2DF(10, 10), new Vector2DF(10.5f, 0), new Vector2DF(5, 5)));

			var rect = new RectF(0, 0, 10, 10);
			Assert.True(Helper.HasIntersection(rect, new Vector2DF(-5, 5), new Vector2DF(5, 5)));
			Assert.False(Helper.HasIntersection(rect, new Vector2DF(-5, -5), new Vector2DF(-1, 20)));
			// HasLineIntersection takes a point and a direction, not an end point. The line y = 5
			// crosses the rect, and y = 20 misses it.
			Assert.True(Helper.HasLineIntersection(rect, new Vector2DF(-5, 5), new Vector2DF(1, 0)));
			Assert.False(Helper.HasLineIntersection(rect, new Vector2DF(-5, 20), new Vector2DF(1, 0)));
		}

		[Fact]
		public void AnglesNormalizeAndColoursBlend()
		{
			// For example, 725 - 2 * 360 = 5.
			Assert.Equal(330, Helper.DegreeNormalize(-30));
			Assert.Equal(5, Helper.DegreeNormalize(725));
			// The weight 0.25 goes toward the second colour: 200 + (100 - 200) * 0.25 = 175, 0 +
			// 100 * 0.25 = 25, and 255 + (55 - 255) * 0.25 = 205.
			var c = Helper.Blend(new Color(200, 0, 0, 255), new Color(100, 100, 0, 55), 0.25f);
			Assert.Equal((175, 25, 205), (c.R, c.G, c.A));
		}

		[Fact]
		public void RecordsRoundTripAndAMissingSlotIsNull()
		{
			// A fresh temporary working directory keeps earlier saves out, so slot 2 surely loads
			// as null. This changes the directory for the whole process.
			Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			var record = new Record { Id = 1, LastTry = "4", HasThermos = true };
			record.Stages[4] = StageState.Cleared;
			record.ConversationCount["Scholar"] = 2;
			Assert.True(record.Save());

			var loaded = Record.Load(1);
			Assert.Equal(("4", true, StageState.Cleared, StageState.Available, 2), (loaded.LastTry, loaded.HasThermos, loaded.Stages[4], loaded.Stages[2], loaded.ConversationCount["Scholar"]));
			Assert.Null(Record.Load(2));
		}

		[Fact]
		public void KeysAndThePadTurnIntoInputStates()
		{
			var seen = new List<(InputState, InputState)>();
			var pad = new Joystick();
			IEnumerable<object> Script()
			{
				var atlas = new sollavex.Altseed.TextureAtlas(@"Texture\Interface");
				Assert.Equal((240f, 60f), (atlas["Button"].Width, atlas["Button"].Height));
				Assert.False(atlas.ContainsKey(""));

				Engine.Keyboard.SetKey(Keys.Z, true);
				// Each read lags the key by one step. The reads after pressing Z give Free, Push,
				// Hold, and those after letting go give Hold, Release, Free.
				for (var i = 0; i < 3; i++) { yield return null; seen.Add((Input.Menu.Jump, Input.Menu.Right)); }
				Engine.Keyboard.SetKey(Keys.Z, false);
				for (var i = 0; i < 3; i++) { yield return null; seen.Add((Input.Menu.Jump, Input.Menu.Right)); }

				Engine.JoystickContainer.SetJoystickAt(0, pad);
				pad.SetButtonState(JoystickButtonType.RightDown, ButtonState.Push);
				// With the button left at Push, Jump reads Push every step. Right reads Push, then
				// Hold at axis 0.8, and Release once the axis falls to 0.3.
				pad.SetAxisState(JoystickAxisType.LeftH, 0.8f);
				yield return null;
				seen.Add((Input.Menu.Jump, Input.Menu.Right));
				yield return null;
				seen.Add((Input.Menu.Jump, Input.Menu.Right));
				pad.SetAxisState(JoystickAxisType.LeftH, 0.3f);
				yield return null;
				seen.Add((Input.Menu.Jump, Input.Menu.Right));
				// The game keeps the last axis values: let the axis rest before the next start.
				pad.SetAxisState(JoystickAxisType.LeftH, 0);
				yield return null;
				yield return null;
			}
			Harness.Play(Script());

			Assert.Equal(new[]
			{
				(InputState.Free, InputState.Free), (InputState.Push, InputState.Free), (InputState.Hold, InputState.Free),
				(InputState.Hold, InputState.Free), (InputState.Release, InputState.Free), (InputState.Free, InputState.Free),
				(InputState.Push, InputState.Push), (InputState.Push, InputState.Hold), (InputState.Push, InputState.Release),
			}, seen);
		}
	}
}
