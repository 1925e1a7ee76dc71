using System.Collections.Generic;
using System.Linq;
using asd;
using Together.Menu;
using Xunit;
using static Together.Tests.Harness;

namespace Together.Tests
{
	/// <summary>The debug menu, started from the command line and clicked with the mouse.</summary>
	public class DebugMenuTests
	{
		/// <summary>
		/// The mouse is moved once, the left button is held down across two steps and let go before
		/// a third, and the pointer stays where it is afterwards.
		/// </summary>
		private static IEnumerable<object> Click(float x, float y)
		{
			Engine.Mouse.SetPosition(new Vector2DF(x, y));
			Engine.Mouse.SetLeftButton(true);
			yield return null;
			yield return null;
			Engine.Mouse.SetLeftButton(false);
			yield return null;
		}

		[Fact]
		public void DebugLinksToggleAndSaveFlagsOpenStagesAndTheTitle()
		{
			IEnumerable<object> Flags()
			{
				yield return null;
				Assert.IsType<DebugMenu>(CurrentScene);
				foreach (var step in Click(710, 160).Concat(Click(710, 210))) yield return step;
				// The two clicks must set both flags in slot 0, and the click at (710, 110) then
				// clears HasThermos again while WaterPoured is left untouched.
				Assert.Equal((true, true), (Record.Load(0).HasThermos, Record.Load(0).WaterPoured));
				foreach (var step in Click(710, 110)) yield return step;
				Assert.False(Record.Load(0).HasThermos);
				foreach (var step in Click(110, 110).Concat(Wait(2))) yield return step;
				Assert.Single(Layers<TitleLayer>());
			}
			Play(Flags(), "--debug");

			IEnumerable<object> Stage()
			{
				foreach (var step in Wait(2).Concat(Click(410, 260)).Concat(Wait(2))) yield return step;
				Assert.Equal("3", StageTests.Stage.Id);
			}
			Play(System.Environment.CurrentDirectory, Stage(), "--debug");
		}
	}
}
