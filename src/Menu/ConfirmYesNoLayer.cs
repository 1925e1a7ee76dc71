/*
 * Yes/No confirmation whose answer stays in Result after the layer disposes itself. It starts with
 * No highlighted, and cancelling also gives No.
 */
namespace Together.Menu
{
	/// <summary> 本当にタイトルに戻りますか画面のレイヤー </summary>
	internal sealed class ConfirmYesNoLayer : MenuLayerBase
	{
		public ConfirmYesNoLayerResult Result { get; private set; }
		public ConfirmYesNoLayer()
		{
			var font = asd.Engine.Graphics.CreateFont(@"Font\Button.aff");
			this.CreateButtons("Confirm", font, asd.Engine.WindowSize.To2DF() / 2.0f - new asd.Vector2DF(0, 150), new asd.Vector2DF(0, 100), "Yes", "No");
			this.SetHeader("Confirm", font);
			// The button states and Selected are set together so that the highlight matches the
			// selection index of 1.
			this.Buttons[0].State = SelectableTextState.Free;
			this.Buttons[1].State = SelectableTextState.Hover;
			this.Selected = 1;
		}

		protected override void OnClicked()
		{
			switch (this.Selected)
			{
				case 0:
					Result = ConfirmYesNoLayerResult.Yes;
					break;
				case 1:
					Result = ConfirmYesNoLayerResult.No;
					break;
			}
			// Input is disabled before Dispose so the owner can read Result without this layer
			// reacting again.
			CanControl = false;
			this.Dispose();
		}

		protected override void Cancel()
		{
			Result = ConfirmYesNoLayerResult.No;
			CanControl = false;
			this.Dispose();
		}
	}
}
