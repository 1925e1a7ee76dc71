/*
 * Credits scene that scrolls the staff roll image up one pixel per frame, starting at y = 720.
 * When the image's bottom edge reaches the top, the scene marks stage 9 cleared, sets LastTry,
 * saves the record and returns to stage select on a menu scene.
 */
using asd;

namespace Together.Menu
{
    class StaffRoll:Scene
    {
        private TextureObject2D Roll;

        public StaffRoll()
        {
            var layer = new Layer2D();
            this.AddLayer(layer);
            Roll = new TextureObject2D()
            {
                Texture = Engine.Graphics.CreateTexture2D("Texture\\StaffRoll.png"),
                Position = new Vector2DF(160, 720)
            };
            layer.AddObject(Roll);
        }

        protected override void OnTransitionFinished()
        {
            Resource.ChangeBgm("BGM\\Title.ogg");
        }

        protected override void OnUpdating()
        {
            this.Roll.Position -= new Vector2DF(0, 1);
            // The exact comparison works because the position starts at 720 and drops by exactly 1
            // each frame. It is true on only one frame, since the position keeps falling
            // afterward.
            if (this.Roll.Position.Y == -Roll.Texture.Size.Y)
            {
                Record.Current.Stages[9] = StageState.Cleared;
                Record.Current.LastTry = "2";
                Record.Current.Save();
                var scene = new MenuScene();
                scene.AddLayer(new StageSelectLayer());
                Engine.ChangeSceneWithTransition(scene, Helper.Transition, true);
            }
        }
    }
}
