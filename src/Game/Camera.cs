/*
 * The camera eases toward the scene's ViewCenter, closing one fifth of the remaining gap each
 * frame, and snaps when it is within 2 pixels. OverrideCenter jumps the eased position directly.
 */
using asd;



namespace Together.Game
{
    sealed class Camera : CameraObject2D
    {
        Vector2DF CurrentCenter;
        protected override void OnAdded()
        {
            this.Dst = new RectI(new Vector2DI(), Engine.WindowSize);
        }
        public void OverrideCenter(Vector2DF pos)
        {
            CurrentCenter = pos;
        }
        protected override void OnUpdate()
        {
            base.OnUpdate();
            // With a 100-pixel gap, the camera moves 20 and leaves 80.
            this.CurrentCenter += (((this.Layer.Scene as GameScene).ViewCenter - this.CurrentCenter) / 5);
            // A squared length below 4 means the distance is under 2 pixels.
            if ((((this.Layer.Scene as GameScene).ViewCenter - this.CurrentCenter)).SquaredLength<4)
            {
                CurrentCenter = (this.Layer.Scene as GameScene).ViewCenter;
            }
            this.Src = new RectI(this.CurrentCenter.To2DI() - Engine.WindowSize / 2, Engine.WindowSize);

        }
    }
}
