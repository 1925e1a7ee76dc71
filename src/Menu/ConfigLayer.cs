/*
 * Config menu with SE and BGM volume rows and a Return button. The volume rows cannot be clicked;
 * left and right input while a row is selected changes the matching Sound volume. After that input
 * the labels are rebuilt from format strings captured at construction. Return writes both volumes
 * to the config file, and Cancel swaps this layer for the main menu.
 */
using sollavex.Altseed;

namespace Together.Menu
{
	/// <summary> 設定画面のレイヤー </summary>
	internal class ConfigLayer : MenuLayerBase
	{
		private readonly string BgmFormatString;
		private readonly string SeFormatString;
		private int SeIntervalCount;

		public ConfigLayer()
		{
			var font = asd.Engine.Graphics.CreateFont(@"Font\Button.aff");

			this.CreateButtons("Config", font, asd.Engine.WindowSize.To2DF() / 2.0f, new asd.Vector2DF(0, 100), "SE", "BGM", "Return");

			this.Buttons[0].IsClickable = false;
			this.Buttons[1].IsClickable = false;
			// The initial button texts are kept as format patterns, so they must be captured
			// before UpdateButtonTexts overwrites them.
			this.SeFormatString = this.Buttons[0].Text;
			this.BgmFormatString = this.Buttons[1].Text;

			this.UpdateButtonTexts();

			this.SetHeader("Config", font);
		}

		protected override void OnUpdating()
		{
			// Counts updates since the last SE preview, for the throttle in PreviewSe.
			this.SeIntervalCount++;
			base.OnUpdating();
		}

		protected override void OnClicked()
		{
			switch (this.Selected)
			{
				case 0:
				case 1:
					break;
				case 2:
					this.ApplyConfig();
					this.Cancel();
					break;
			}
		}

		protected override void OnEnterFree()
		{
			if (Input.Menu.Left == InputState.Hold)
			{
				switch (this.Selected)
				{
					case 0:
						Sound.SeVolume--;
						this.PreviewSe();
						break;
					case 1:
						Sound.BgmVolume--;
						break;
				}
			}

			if (Input.Menu.Right == InputState.Hold)
			{
				switch (this.Selected)
				{
					case 0:
						Sound.SeVolume++;
						this.PreviewSe();
						break;
					case 1:
						Sound.BgmVolume++;
						break;
				}
			}

			// Refreshes the labels on every call so that they follow any volume change above.
			this.UpdateButtonTexts();
		}

		protected override void Cancel()
		{
			// Adds the main menu before disposing itself; clearing CanControl stops this layer
			// from handling further input.
			this.Scene.AddLayer(new MainMenuLayer());
			this.CanControl = false;
			this.Dispose();
		}

		private void UpdateButtonTexts()
		{
			this.Buttons[0].SetText(string.Format(this.SeFormatString, Sound.SeVolume));
			this.Buttons[1].SetText(string.Format(this.BgmFormatString, Sound.BgmVolume));
		}

		private void ApplyConfig()
		{
			var conf = new Config();
			conf.BGMVolume = Sound.BgmVolume;
			conf.SEVolume = Sound.SeVolume;
			// The bool from WriteSave is not checked; the volumes stay set in Sound either way.
			Helper.WriteSave(Consts.ConfigPath, conf);
		}

		private void PreviewSe()
		{
			// While the SE volume keeps changing, the preview plays at most once every 30 updates;
			// the count resets only when the sound actually plays.
			if (this.SeIntervalCount < 30) return;
			Resource.PlaySe("SE\\Jump2.ogg");
			this.SeIntervalCount = 0;
		}
	}
}
