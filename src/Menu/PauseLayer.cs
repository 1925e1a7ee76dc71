/*
 * Pause menu with Resume, Restart, and either Skip (in the prologue) or Surrender. Resume closes
 * the menu directly. The other two choices open a ConfirmYesNoLayer and hide this layer.
 * OnUpdating polls that confirm layer until it dies, then acts on its Result. Yes restarts the
 * stage, skips the prologue or surrenders, then disposes this layer; No restores input and
 * drawing.
 */
using asd;
using Together.Game;

namespace Together.Menu
{
    sealed class PauseLayer : MenuLayerBase
    {
        ConfirmYesNoLayer ConfirmLayer;
        bool StageIsPrologue;

        public PauseLayer(bool isPrologue = false)
        {
            var font = Engine.Graphics.CreateFont("Font\\Button.aff");
            // The third button's label depends on isPrologue, but it is index 2 in either case,
            // and OnUpdating uses StageIsPrologue to decide its action.
            this.CreateButtons("Pause", font, Engine.WindowSize.To2DF() / 2 - new Vector2DF(0, 150), new Vector2DF(0, 100), "Resume", "Restart", isPrologue ? "Skip" : "Surrender");
            this.StageIsPrologue = isPrologue;
            this.SetHeader("Pause", font);

            var gameHint = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["GameHint"],
                Position = new Vector2DF(230, 360)
            };
            gameHint.CenterPosition = gameHint.Src.Size / 2f;
            this.AddObject(gameHint);

            var talkingHint = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["TalkingHint"],
                Position = new Vector2DF(1050, 360)
            };
            talkingHint.CenterPosition = talkingHint.Src.Size / 2f;
            this.AddObject(talkingHint);
        }

        protected override void OnClicked()
        {
            // Input stays off while the confirm layer is up, or for good if the menu closes.
            this.CanControl = false;

            if (this.Selected == 0)
            {
                this.Dispose();
            }
            else
            {
                // The pause menu is hidden while the confirm layer shows. The base class reset the
                // button to Free before OnClicked, so it is set back to Hover here for when the
                // menu reappears.
                this.IsDrawn = false;
                this.ConfirmLayer = new ConfirmYesNoLayer();
                this.Scene.AddLayer(this.ConfirmLayer);
                this.Buttons[Selected].State = SelectableTextState.Hover;
            }
        }

        protected override void OnUpdating()
        {
            base.OnUpdating();

            // The null-conditional makes this false when no confirmation is pending. It becomes
            // true only once the confirm layer has been disposed.
            if (this.ConfirmLayer?.IsAlive == false)
            {
                if (this.ConfirmLayer.Result == ConfirmYesNoLayerResult.Yes)
                {
                    switch (this.Selected)
                    {
                        case 1:
                            this.RestartGame();
                            break;
                        case 2:
                            if (StageIsPrologue)
                                this.SkipPrologue();
                            else
                                this.SurrenderGame();
                            break;
                    }
                    this.Dispose();
                }
                else if (ConfirmLayer.Result == ConfirmYesNoLayerResult.No)
                {
                    this.CanControl = true;
                    this.IsDrawn = true;
                }
                // Clearing the reference means a result is acted on only once.
                this.ConfirmLayer = null;
            }
        }

        protected override void Cancel()
        {
            this.CanControl = false;
            this.Dispose();
        }

        private void RestartGame()
        {
            // The restart builds a fresh GameScene for the same stage Id as the scene this layer
            // belongs to.
            Engine.ChangeSceneWithTransition(GameScene.Create((Scene as GameScene).Id), Helper.Transition, true);
        }

        private void SurrenderGame()
        {
            var scene = new MenuScene();
            scene.AddLayer(new StageSelectLayer());
            Engine.ChangeSceneWithTransition(scene, Helper.Transition, true);
        }

        private void SkipPrologue()
        {
            // Setting LastTry makes the stage select cursor start on stage "2" instead of the
            // prologue.
            Record.Current.LastTry = "2";
            this.SurrenderGame();
        }
    }
}
