using System;
using asd;

namespace Together.Menu
{
    sealed class TitleLayer : MenuLayerBase
    {
        TextObject2D Prompt;
        int Count = 0;

        public TitleLayer()
        {
            var font = Engine.Graphics.CreateFont("Font\\Button.aff");
            TextureObject2D logo = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["Logo"],
                Position = Engine.WindowSize.To2DF() * new Vector2DF(0.5f, 0.3f)
            };
            logo.CenterPosition = logo.Src.Size / 2f;
            this.AddObject(logo);

            this.Prompt = new TextObject2D
            {
                Font = font,
                Text = Resource.Text("Title", "Prompt"),
                Position = Engine.WindowSize.To2DF() / 2,
                Color = Consts.HeaderColor
            };
            this.Prompt.SetCenterPositionCenter();
            this.AddObject(this.Prompt);

            var copyRight = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["Copyright"],
                Position = Engine.WindowSize.To2DF() - Resource.InterfaceTextureAtlas["Copyright"].Size - new Vector2DF(20, 20)
            };
            this.AddObject(copyRight);
        }

        protected override void OnUpdating()
        {
            var cos = Math.Cos(Count++ / 9.022957403635012 / 4);
            // The alpha is 255 * (1 - cos^4), which stays between 0 and 255. At Count 0 the cosine
            // is 1, so the prompt starts invisible and then fades in and out.
            this.Prompt.SetAlpha((int)(255 - 255 * cos * cos * cos * cos));

            var select = Input.GetInputTypeOnTitle();
            // Any non-null input type is enough to continue, and the value itself is not used.
            if (this.CanControl && select.HasValue)
            {
                Resource.PlaySe("SE\\OK_02.ogg");
                this.Scene.AddLayer(new MainMenuLayer());
                // Clearing CanControl stops a second main menu from being added on a later frame.
                this.CanControl = false;
                this.Dispose();
            }
        }
    }
}
