/*
 * A block is one grid cell's sprite, cut from a texture atlas. Its behavior is an endless iterator
 * chosen at construction from the parameter's behavior, and each update advances it one step.
 * Moving and conveyor behaviors shift every object in the rider set by the same amount that frame.
 * Characters join and leave that set through their RidingBlock property. The half-block flag is
 * read elsewhere: half blocks stop falling characters but not bullets, upward movement or sideways
 * movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;
using sollavex.Altseed;



namespace Together.Game
{
    class Block : Object
    {
        public BlockParameter Parameter { get; private set; }
        public TextureAtlas Atlas { get; private set; }
        public bool IsHalfBlock { get; private set; }
        public Block(TextureAtlas atlas,string id,string suffix,BlockParameter param)
        {
            this.Parameter = param;
            this.DrawingPriority = param.DrawingPriority;
            this.Id = id;
            this.Atlas = atlas;
            this.Texture = atlas.Texture;
            // The atlas key is the alias when one is set, otherwise the id, with the suffix
            // appended. For example, id "A", no alias and suffix "_x" give the key "A_x".
            this.Src = atlas[(param.Alias ?? id)+suffix];
            this.Size = Consts.GridSize;
            // The origin is half the difference between sprite size and cell size, so an oversized
            // sprite overhangs the cell equally on both sides. For example, an 80-wide sprite in a
            // 72-wide cell overhangs by 4 on each side.
            this.CenterPosition = (Src.Size - Size.To2DF()) / 2f;
            this.IsHalfBlock = param.Half;
            // Iterator bodies run lazily, so a round trip's start position is read on the first
            // update, not here. A Position set after construction therefore becomes the anchor.
            this.BehaviorCoroutine = this.CreateCoroutine(param.Behavior);
        }

        /// <summary>
        /// Objects moved along with this block each frame. A duplicate add throws in AddRider.
        /// </summary>
        private System.Collections.Generic.HashSet<Object> Riders = new System.Collections.Generic.HashSet<Object>();
        System.Collections.Generic.IEnumerator<bool> BehaviorCoroutine;


        protected override void OnUpdate()
        {
            // The yielded value is ignored. Each call is exactly one frame of behavior.
            this.BehaviorCoroutine.MoveNext();
            base.OnUpdate();
        }
        private System.Collections.Generic.IEnumerator<bool> CreateCoroutine(BlockBehavior behavior)
        {
            switch (behavior)
            {
                case BlockBehavior.Static: return CreateCoroutineStatic();
                case BlockBehavior.RoundTripV1: return CreateCoroutineRoundTrip(new Vector2DF(0, 1f));
                case BlockBehavior.RoundTripV2: return CreateCoroutineRoundTrip(new Vector2DF(0, -1f));
                case BlockBehavior.RoundTripH1: return CreateCoroutineRoundTrip(new Vector2DF(1f, 0));
                case BlockBehavior.RoundTripH2: return CreateCoroutineRoundTrip(new Vector2DF(-1, 0));
                case BlockBehavior.ConveyL: return CreateCoroutineConveyL();
                case BlockBehavior.ConveyR: return CreateCoroutineConveyR();
                // An unhandled behavior value throws while the block is being constructed.
                default: throw new System.NotImplementedException();

            }
        }
        private System.Collections.Generic.IEnumerator<bool> CreateCoroutineStatic()
        {
            while (true)yield return false;
        }
        /// <summary>
        /// Moves one velocity step per frame and carries the riders by the same step. Distance is
        /// measured from the start in both directions, so the block swings to either side of it.
        /// For example, it goes out to just past one cell, flips, passes back through the start,
        /// and flips again just past one cell on the other side.
        /// </summary>
        private System.Collections.Generic.IEnumerator<bool> CreateCoroutineRoundTrip(Vector2DF velocity)
        {
            int currentDir = 1;
            var initPos = this.Position;
            // The squared length of one cell along the travel axis. With the 72-pixel grid and a
            // unit velocity this is 5184, so the block travels a little more than one cell from
            // its start before turning back.
            float range = (Consts.GridSize.To2DF() * velocity).SquaredLength;

            while (true)
            {
                this.Position += velocity * currentDir;
                foreach (var d in Riders)
                {
                    d.Position += velocity * currentDir;
                }
                if ((this.Position - initPos).SquaredLength > range)
                {
                    currentDir *= -1;
                }
                yield return false;
            }
        }

        private System.Collections.Generic.IEnumerator<bool> CreateCoroutineConveyL()
        {
            // A conveyor never moves itself. Only its riders are shifted, 2 pixels per frame.
            while (true)
            {
                foreach (var d in Riders) d.Position += new Vector2DF(-2, 0);
                yield return false;
            }
        }
        private System.Collections.Generic.IEnumerator<bool> CreateCoroutineConveyR()
        {
            while (true)
            {
                foreach (var d in Riders) d.Position += new Vector2DF(2, 0);
                yield return false;
            }
        }

        internal void AddRider(Object obj)
        {
            // Character's RidingBlock setter returns early when the block is unchanged, which
            // keeps this throw from firing on every frame a character stands still.
            if (Riders.Contains(obj)) throw new System.InvalidOperationException();
            Riders.Add(obj);
        }
        internal void RemoveRider(Object obj)
        {
            // Removing an object that is not a rider is a no-op.
            Riders.Remove(obj);
        }
    }
}
