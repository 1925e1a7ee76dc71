/*
 * Menu scene whose only built-in layer is the world-map background. Menu layers are added on top
 * by callers. The title music starts when the transition into the scene finishes.
 */
using asd;

namespace Together.Menu
{
    sealed class MenuScene : Scene
    {
        public MenuScene()
        {
            AddLayer(new BackgroundLayer());
        }

        protected override void OnTransitionFinished()
        {
            Resource.ChangeBgm("BGM\\Title.ogg");
        }

        sealed class BackgroundLayer : Layer2D
        {
            public BackgroundLayer()
            {
                // The lowest possible priority keeps this layer behind every menu layer.
                this.DrawingPriority = int.MinValue;
                TextureObject2D background = new TextureObject2D()
                {
                    Texture = Engine.Graphics.CreateTexture2D("Texture\\WorldMap.png")
                };
                this.AddObject(background);
            }
        }
    }
}
