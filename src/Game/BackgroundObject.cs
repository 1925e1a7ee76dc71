/*
 * Positions a background texture for horizontal parallax scrolling. Each frame it moves at Speed
 * times the scene's view centre and snaps by whole texture widths, so the tile stays near the
 * view.
 */
using System;
using asd;

namespace Together.Game
{
    sealed class BackgroundObject : TextureObject2D
    {
        private float Speed;
        private float Offset;

        GameScene Scene => Layer.Scene as GameScene;

        public BackgroundObject(string texture, float speed, float offset, int drawingPriority)
        {
            this.Texture = Engine.Graphics.CreateTexture2D(texture);
            this.Speed = speed;
            this.Offset = offset;
            this.DrawingPriority = drawingPriority;
        }

        protected override void OnUpdate()
        {
            var sceneX = Scene.ViewCenter.X;
            var width = Texture.Size.X;
            // This counts how many whole widths the tile has fallen behind the view. For example,
            // with Speed 0.5, width 1000 and sceneX 3000, the value is floor(1.5 - 0.5) = 1, so X
            // = 1500 + 1000 * (1 + Offset).
            var shift = (int)Math.Floor((1 - Speed) * sceneX / width - 0.5f);
            this.Position = new Vector2DF(sceneX * Speed + width * (shift + Offset), 0);
        }
    }
}
