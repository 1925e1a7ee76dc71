/*
 * Checks the menus end to end. Each test builds a script from the Harness helpers (Until, Press,
 * Wait, Layers) and hands it to Play, then asserts on the current scene, its layers and the saved
 * files between steps. ToTitle, ToMainMenu and CurrentBgm are shared with ScriptedStageTests. Some
 * tests call Play more than once with the same folder, so that a later start sees what an earlier
 * run wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using asd;
using Together.Menu;
using Xunit;
using static Together.Tests.Harness;

namespace Together.Tests
{
	/// <summary>The start, the title, the menus, the config and the map.</summary>
	public class MenuTests
	{
		/// <summary>
		/// Reads the private static field CurrentBgm of Resource by reflection. If that field is
		/// renamed, GetField gives null and the getter throws, and the cast requires the field to
		/// hold a string.
		/// </summary>
		internal static string CurrentBgm => (string)typeof(Resource).GetField("CurrentBgm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

		internal static IEnumerable<object> ToTitle()
			=> Until(() => CurrentScene is MenuScene && Layers<TitleLayer>().Any(), 500, "title");

		/// <summary>
		/// Z on the title is the Ok press, and the main menu must then appear within 10 steps.
		/// </summary>
		internal static IEnumerable<object> ToMainMenu()
			=> ToTitle().Concat(Press(Keys.Z)).Concat(Until(() => Layers<MainMenuLayer>().Any(), 10, "main menu"));

		[Fact]
		public void TheLogoRunsIntoTheTitleWithItsMusic()
		{
			IEnumerable<object> Script()
			{
				yield return null;
				Assert.IsType<sollavex.LogoScene>(CurrentScene);
				foreach (var step in ToTitle()) yield return step;
				foreach (var step in Until(() => CurrentBgm == @"BGM\Title.ogg", 120, "title BGM")) yield return step;
			}
			Play(Script());
		}

		[Fact]
		public void OkOnTheTitleOpensTheMainMenuAndRecordsTheKeyboard()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in ToMainMenu()) yield return step;
				Assert.Equal(InputType.Keyboard, Input.InputType);
				Assert.False(Layers<TitleLayer>().Any());
			}
			Play(Script());
		}

		[Fact]
		public void APadsOkOnTheTitleOpensTheMainMenuAndRecordsThePad()
		{
			IEnumerable<object> Script()
			{
				foreach (var step in ToTitle()) yield return step;
				// A fresh Joystick goes in slot 0, and RightDown is walked through Push, Hold,
				// Release and Free, one state per step, the way a real press would go.
				var pad = new Joystick();
				Engine.JoystickContainer.SetJoystickAt(0, pad);
				foreach (var state in new[] { ButtonState.Push, ButtonState.Hold, ButtonState.Release, ButtonState.Free })
				{
					pad.SetButtonState(JoystickButtonType.RightDown, state);
					yield return null;
				}
				foreach (var step in Until(() => Layers<MainMenuLayer>().Any(), 5, "main menu")) yield return step;
				Assert.Equal(InputType.Joystick, Input.InputType);
			}
			Play(Script());
		}

		[Fact]
		public void TheMainMenuOpensRecordSelectGoesBackAndExitEndsTheProgram()
		{
			// Choosing exit ends the program, so Play returns before the script gets past
			// Wait(60). That is why endedByTheScript stays false, while cancelledOnExit, which is
			// set before the exit, proves the script got that far.
			var endedByTheScript = false;
			var cancelledOnExit = false;
			IEnumerable<object> Script()
			{
				foreach (var step in ToMainMenu()) yield return step;
				foreach (var step in Press(Keys.Z)) yield return step;
				Assert.Single(Layers<RecordSelectLayer>());
				foreach (var step in Press(Keys.X)) yield return step;
				Assert.Single(Layers<MainMenuLayer>());
				foreach (var step in Press(Keys.Down).Concat(Press(Keys.Down)).Concat(Press(Keys.X))) yield return step;
				Assert.Single(Layers<TitleLayer>());
				cancelledOnExit = true;
				foreach (var step in Press(Keys.Z).Concat(Press(Keys.Down)).Concat(Press(Keys.Down)).Concat(Press(Keys.Z))) yield return step;
				foreach (var step in Wait(60)) yield return step;
				endedByTheScript = true;
			}
			Play(Script());
			Assert.True(cancelledOnExit);
			Assert.False(endedByTheScript);
		}

		[Fact]
		public void ConfigChangesVolumesSavesOnReturnAndTheNextStartAppliesThem()
		{
			IEnumerable<object> Change(Keys leave)
			{
				foreach (var step in ToMainMenu().Concat(Press(Keys.Down)).Concat(Press(Keys.Z))) yield return step;
				Assert.Single(Layers<ConfigLayer>());
				// After Left with 21 on the first row and 11 on the second, the SE volume must
				// read 80 and the BGM volume 70.
				foreach (var step in Press(Keys.Left, 21).Concat(Press(Keys.Down)).Concat(Press(Keys.Left, 11))) yield return step;
				Assert.Equal((80, 70), (sollavex.Altseed.Sound.SeVolume, sollavex.Altseed.Sound.BgmVolume));
				// Leaving with Z needs one more Down first. X leaves without that, and the first
				// run's missing Config.bin shows that X saves nothing.
				if (leave == Keys.Z) foreach (var step in Press(Keys.Down)) yield return step;
				foreach (var step in Press(leave)) yield return step;
				Assert.Single(Layers<MainMenuLayer>());
			}
			Play(Change(Keys.X));
			var folder = Environment.CurrentDirectory;
			Assert.False(System.IO.File.Exists(Path.Combine(folder, "Save", "Config.bin")));

			Play(folder, Change(Keys.Z));
			Assert.True(System.IO.File.Exists(Path.Combine(folder, "Save", "Config.bin")));
			// SeVolume is changed before the third start, so reading 80 again proves that the
			// start loaded Config.bin instead of keeping the value in memory.
			sollavex.Altseed.Sound.SeVolume = 100;
			Play(folder, Wait(1));
			Assert.Equal((80, 70), (sollavex.Altseed.Sound.SeVolume, sollavex.Altseed.Sound.BgmVolume));
		}

		[Fact]
		public void RecordSelectListsTheSlotsAndASavedSlotOpensTheMapWhoseCursorWalks()
		{
			IEnumerable<object> Script()
			{
				// Slot 1 is saved with stage 3 open. It must be listed as "データ 2" between two
				// empty slots, so the list shows Id + 1.
				var saved = new Record { Id = 1 };
				saved.Stages[3] = StageState.Available;
				saved.Save();
				foreach (var step in ToMainMenu().Concat(Press(Keys.Z))) yield return step;
				var texts = Layers<RecordSelectLayer>().Single().Objects.OfType<SelectableTextObject>().Select(b => b.Text).ToArray();
				Assert.Equal(new[] { "データなし", "データ 2", "データなし", "もどる" }, texts);

				// Down and Z pick the saved slot, and the map cursor must start on "2". Up then
				// Right must bring it to "3" within 20 steps, and one more Right must leave it on
				// "3".
				foreach (var step in Press(Keys.Down).Concat(Press(Keys.Z))) yield return step;
				var map = Layers<StageSelectLayer>().Single();
				Assert.Equal("2", map.Current);
				foreach (var step in Press(Keys.Up).Concat(Press(Keys.Right)).Concat(Until(() => map.Current == "3", 20, "stage 3"))) yield return step;
				foreach (var step in Press(Keys.Right).Concat(Wait(10))) yield return step;
				Assert.Equal("3", map.Current);
				foreach (var step in Press(Keys.X)) yield return step;
				Assert.Single(Layers<RecordSelectLayer>());
			}
			Play(Script());
		}
	}
}
