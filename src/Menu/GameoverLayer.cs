/*
 * Game-over menu. Retry rebuilds the current GameScene from its Id, and Surrender opens a new
 * MenuScene holding the stage select layer; both use the shared fade transition. Cancel does
 * nothing, so the player must choose a button.
 */
namespace Together.Menu
{
	/// <summary> ゲームーオヴァー画面　のレイヤー </summary>
	internal sealed class GameoverLayer : MenuLayerBase
	{
		private bool StageIsPrologue;
		public GameoverLayer(bool isPrologue = false)
		{
			var font = asd.Engine.Graphics.CreateFont(@"Font\Button.aff");
			this.CreateButtons("Gameover", font, asd.Engine.WindowSize.To2DF() / 2.0f - new asd.Vector2DF(0, 150), new asd.Vector2DF(0, 100), "Retry", "Surrender");
			this.StageIsPrologue = isPrologue;
			this.SetHeader("Gameover", font);
		}

		protected override void OnClicked()
		{
			switch (this.Selected)
			{
				case 0:
					this.RetryGame();
					break;
				case 1:
					this.SurrenderGame();
					break;
			}
			this.CanControl = false;
			this.Dispose();
		}

		protected override void Cancel()
		{
		}

		private void RetryGame() => asd.Engine.ChangeSceneWithTransition(
			Game.GameScene.Create((this.Scene as Game.GameScene).Id),
			Helper.Transition,
			true
		);
		private void SurrenderGame()
		{
			var sc = new MenuScene();
			sc.AddLayer(new StageSelectLayer());
			asd.Engine.ChangeSceneWithTransition(sc, Helper.Transition, true);
		}
		private void SkipPrologue()
		{
			// Resets the current record's last attempted stage to "2", the value a new Record
			// starts with, then leaves the same way as Surrender.
			Record.Current.LastTry = "2";
			SurrenderGame();
		}
	}
}
