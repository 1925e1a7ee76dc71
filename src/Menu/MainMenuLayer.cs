using asd;

namespace Together.Menu
{
    sealed class MainMenuLayer : MenuLayerBase
    {
        public MainMenuLayer()
        {
            var font = Engine.Graphics.CreateFont("Font\\Button.aff");
            // The buttons start at the window centre and are spaced 100 pixels apart vertically.
            // Indices 0, 1 and 2 are the Start, Config and Exit cases in OnClicked.
            this.CreateButtons("MainMenu", font, Engine.WindowSize.To2DF() / 2, new Vector2DF(0, 100), "Start", "Config", "Exit");

            var logo = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["Logo"],
                Position = Engine.WindowSize.To2DF() * new Vector2DF(0.5f, 0.3f)
            };
            // Centring on half the atlas region makes Position the logo's midpoint, at 30% of the
            // window height.
            logo.CenterPosition = logo.Src.Size / 2f;
            this.AddObject(logo);
            var copyRight = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["Copyright"],
                Position = Engine.WindowSize.To2DF() - Resource.InterfaceTextureAtlas["Copyright"].Size - new Vector2DF(20, 20)
            };
            this.AddObject(copyRight);

            var hint = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["MenuHint"],
                Position = new Vector2DF(20, 20)
            };
            this.AddObject(hint);
        }

        protected override void OnClicked()
        {
            switch (this.Selected)
            {
                case 0:
                    Scene.AddLayer(new RecordSelectLayer());
                    break;
                case 1:
                    Scene.AddLayer(new ConfigLayer());
                    break;
                // Exit does nothing here. The engine is closed later in OnDispose, which sees
                // Selected == 2.
                case 2:
                    break;
            }
            // Input is turned off before disposal so this layer reacts to no further presses.
            this.CanControl = false;
            Dispose();
        }

        protected override void Cancel()
        {
            this.Scene.AddLayer(new TitleLayer());
            this.CanControl = false;
            // Cancel is not Exit, whatever is selected.
            this.Selected = 0;
            this.Dispose();
        }

        /// <summary>
        /// OnDispose also runs when disposing after Cancel, which clears the selection; the engine
        /// closes only when Exit was clicked.
        /// </summary>
        protected override void OnDispose()
        {
            if (this.Selected == 2)
            {
                Engine.Close();
            }
        }
    }
}
