/*
 * Characters are the base for moving actors. Each update first applies knockback to horizontal
 * speed and moves by velocity. It then checks for falling out of the level, resolves overlaps with
 * blocks on each side, and finally adds gravity. Each side is tested at two points, 20% and 80%
 * along that edge. Landing on a block registers the character as its rider, so moving blocks carry
 * it. The file also holds a state-animation iterator that blends for 4 frames on state changes, a
 * wrapper that steps attack iterators, and an HP bar that follows its owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;

namespace Together.Game
{
    abstract class Character : Object
    {
        public CharacterParameter Parameter { get; protected set; }
        public Vector2DF JumpVelocity { get; protected set; }
        protected Character()
        {
            this.DrawingPriority = 100;
        }
        public float Gravity { get; protected set; }
        public Vector2DF Velocity { get; set; }
        public Direction Direction { get; protected set; }
        private Block _ridingBlock;
        /// <summary>
        /// The setter moves the rider registration from the old block to the new one. Either side
        /// may be null.
        /// </summary>
        protected Block RidingBlock
        {
            get => _ridingBlock;
            set
            {
                // Reassigning the same block is a no-op. Without this check, AddRider would throw
                // on the duplicate.
                if (_ridingBlock == value) return;
                _ridingBlock?.RemoveRider(this);
                _ridingBlock = value;
                _ridingBlock?.AddRider(this);
            }
        }
        public int HP { get; protected set; }
        public int KnockbackRemain { get; protected set; }
        public float? KnockbackAccel { get; protected set; }
        public void AttachHPIndicator()
        {
            HPIndicator goHPIndicator = new HPIndicator(this);
            this.AddDrawnChild(goHPIndicator, ChildManagementMode.RegistrationToLayer | ChildManagementMode.Disposal | ChildManagementMode.IsUpdated, ChildTransformingMode.Position, ChildDrawingMode.DrawingPriority);
        }
        public virtual void AddDamage(Object source)
        {

        }

        public bool IsStanding { get; private set; }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            ApplyKnockback();
            ApplyVelocity();
            CheckDropout();
            PushBackBottom();
            PushBackTop();
            PushBackLeft();
            PushBackRight();
            ApplyGravity();
        }

        /// <summary>
        /// While KnockbackRemain is positive, it counts down and, when an acceleration is set,
        /// overrides horizontal velocity each frame. Once it reaches zero, the tint resets to
        /// white, clearing damage colors such as the boss's red.
        /// </summary>
        private void ApplyKnockback()
        {
            if (KnockbackRemain > 0)
            {
                KnockbackRemain--;
                if (KnockbackAccel != null)
                {
                    var v = Velocity;
                    v.X = KnockbackAccel.Value;
                    this.Velocity = v;
                }
            }
            else this.Color = new Color(255, 255, 255);
        }
        private void ApplyVelocity()
        {
            this.Position += this.Velocity;
        }

        /// <summary>
        /// Fires when the character's top-left point is below the last row while HP is positive. It
        /// repeats every frame the condition holds.
        /// </summary>
        private void CheckDropout()
        {
            if (this.Position.Y > Scene.Height * Consts.GridSize.Y && this.HP > 0)
            {
                this.OnDropout();
            }
        }
        protected virtual void OnDropout()
        {

        }

        /// <summary>
        /// Skipped while moving up. Blocks are queried at offsets of 20% and 80% of the width at
        /// the character's height. l and r are the gaps from the feet to each block's top, and
        /// 99999 means no block. A negative gap is an overlap. For example, feet at 150 with a
        /// block top at 144 give −6, so the character is raised 6, stops falling and rides that
        /// block. Half blocks are not filtered out here, so they can be landed on.
        /// </summary>
        private void PushBackBottom()
        {
            if (Velocity.Y < 0) return;
            var block1 = Scene.GetObject<Block>(this.Position, Size.X * 0.2f, Size.Y);
            var block2 = Scene.GetObject<Block>(this.Position, Size.X * 0.8f, Size.Y);
            var l = ((block1 == null ? null : (float?)block1.Position.Y - (this.Position.Y + Size.Y)) ?? 99999);
            var r = ((block2 == null ? null : (float?)block2.Position.Y - (this.Position.Y + Size.Y)) ?? 99999);
            if (l < 0 || r < 0)
            {
                if (Velocity.Y >= 0) this.Velocity *= new Vector2DF(1, 0);
                this.Position += new Vector2DF(0, Math.Min(l, r));
                this.IsStanding = true;
                if (block1 != null)
                {
                    // When both probes find a block, the left one is ridden.
                    RidingBlock = block1;
                }
                else if (block2 != null)
                {
                    RidingBlock = block2;
                }
            }
            else
            {
                this.IsStanding = false;
                RidingBlock = null;
            }
        }
        /// <summary>
        /// Skipped while falling. l and r are how far a block's bottom lies below the head, and a
        /// positive value is an overlap. The character is pushed down by the larger overlap and its
        /// upward speed is cleared. Half blocks are ignored, so the character can jump up through
        /// them.
        /// </summary>
        private void PushBackTop()
        {
            if (Velocity.Y > 0) return;
            var block1 = Scene.GetObject<Block>(this.Position, Size.X * 0.2f, 0);
            var block2 = Scene.GetObject<Block>(this.Position, Size.X * 0.8f, 0);
            if (block1?.IsHalfBlock == true) block1 = null;
            if (block2?.IsHalfBlock == true) block2 = null;
            var l = ((block1 == null ? null : (float?)(block1.Position.Y + Consts.GridSize.Y) - (this.Position.Y)) ?? -99999);
            var r = ((block2 == null ? null : (float?)(block2.Position.Y + Consts.GridSize.Y) - (this.Position.Y)) ?? -99999);
            if (l > 0 || r > 0)
            {
                if (Velocity.Y < 0) this.Velocity *= new Vector2DF(1, 0);
                this.Position += new Vector2DF(0, Math.Max(l, r));
            }
        }
        /// <summary>
        /// Mirror of the top check on the left edge. The character is pushed right by the larger
        /// overlap, leftward speed is cleared, and half blocks are ignored.
        /// </summary>
        private void PushBackLeft()
        {
            if (Velocity.X > 0) return;
            var block1 = Scene.GetObject<Block>(this.Position, 0f, Size.Y * 0.2f);
            var block2 = Scene.GetObject<Block>(this.Position, 0f, Size.Y * 0.8f);
            if (block1?.IsHalfBlock == true) block1 = null;
            if (block2?.IsHalfBlock == true) block2 = null;
            var l = ((block1 == null ? null : (float?)(block1.Position.X + Consts.GridSize.X) - (this.Position.X)) ?? -99999);
            var r = ((block2 == null ? null : (float?)(block2.Position.X + Consts.GridSize.X) - (this.Position.X)) ?? -99999);
            if (l > 0 || r > 0)
            {
                if (Velocity.X<0) this.Velocity *= new Vector2DF(0, 1);
                this.Position += new Vector2DF(Math.Max(l, r), 0);
            }
        }
        /// <summary>
        /// Uses the right edge, Position.X + Size.X. A negative gap means the character has entered
        /// a block, so it is moved left by that amount and its rightward speed is cleared.
        /// </summary>
        private void PushBackRight()
        {
            if (Velocity.X < 0) return;
            var block1 = Scene.GetObject<Block>(this.Position, Size.X, Size.Y * 0.2f);
            var block2 = Scene.GetObject<Block>(this.Position, Size.X, Size.Y * 0.8f);
            if (block1?.IsHalfBlock == true) block1 = null;
            if (block2?.IsHalfBlock == true) block2 = null;
            var l = ((block1 == null ? null : (float?)(block1.Position.X) - (this.Position.X + Size.X)) ?? 99999);
            var r = ((block2 == null ? null : (float?)(block2.Position.X) - (this.Position.X + Size.X)) ?? 99999);
            if (l < 0 || r < 0)
            {
                if (Velocity.X > 0) this.Velocity *= new Vector2DF(0, 1);
                this.Position += new Vector2DF(Math.Min(l, r), 0);
            }
        }
        /// <summary>
        /// Gravity is added last, after the collision checks, so a standing character sinks
        /// slightly on the next move. That keeps PushBackBottom detecting the ground and IsStanding
        /// true every frame. Falling speed is capped at MaxSpeed.
        /// </summary>
        private void ApplyGravity()
        {
            var vec = Velocity;
            vec.Y += this.Gravity;
            if (vec.Y > Consts.MaxSpeed) vec.Y = Consts.MaxSpeed;
            this.Velocity = vec;
        }

        protected Animation Animation { get; private set; }
        protected CharacterState CurrentState { get; set; }
        protected CharacterState OldState { get; set; }
        protected int CurrentCount { get; set; }
        protected System.Collections.Generic.IEnumerator<bool> AnimationCoroutine { get; private set; }
        /// <summary>
        /// The animation root sits at the bottom center of the hitbox. Every part is added as a
        /// child that follows this object's position and color.
        /// </summary>
        protected void InitializeAnimation(params string[] animations)
        {
            this.Animation = new Animation(@"Animation\Priority.json", animations);
            this.Animation.Offset = Size.To2DF() * new Vector2DF(0.5f, 1);
            foreach (var obj in Animation.Objects.Values)
            {
                this.AddDrawnChild(obj, ChildManagementMode.RegistrationToLayer | ChildManagementMode.Disposal | ChildManagementMode.IsUpdated, ChildTransformingMode.Position, ChildDrawingMode.Color | ChildDrawingMode.DrawingPriority);
            }
            AnimationCoroutine = CreateAnimationCoroutine();
        }
        /// <summary>
        /// The animation is mirrored when facing right, then the animation iterator is advanced one
        /// frame.
        /// </summary>
        protected void UpdateAnimation()
        {
            this.Animation.IsTurnedLR = this.Direction == Direction.Right;
            AnimationCoroutine.MoveNext();
        }
        abstract protected string State2Str(CharacterState state);
        /// <summary>
        /// On a state change, the old frame count is saved and CurrentCount restarts at 0. The old
        /// and new poses are then blended with weights 0, 0.25, 0.5 and 0.75 over four frames.
        /// After that the new state is applied alone and becomes OldState. Frames advance at half
        /// the update rate.
        /// </summary>
        private IEnumerator<bool> CreateAnimationCoroutine()
        {
            int oldCount = 0;
            while (true)
            {
                if (CurrentState == OldState)
                {
                    this.Animation.Apply(State2Str(CurrentState), CurrentCount / 2);
                }
                else
                {
                    if (oldCount == 0)
                    {
                        oldCount = CurrentCount;
                        CurrentCount = 0;
                    }
                    if (CurrentCount < 4)
                    {
                        this.Animation.Blend(State2Str(OldState), oldCount / 2, State2Str(CurrentState), CurrentCount / 2, CurrentCount / 4f);
                    }
                    else
                    {
                        this.Animation.Apply(State2Str(CurrentState), CurrentCount / 2);
                        OldState = CurrentState;
                        oldCount = 0;
                    }
                }
                CurrentCount++;
                yield return true;
            }
        }
    }
    /// <summary>
    /// An attack is an iterator of ints. Start must be called to create a fresh one, and each
    /// Update steps it once. Before Start, Update returns −1 with Attacking false. Attacking turns
    /// false when the iterator finishes.
    /// </summary>
    abstract class CharacterAttack
    {
        protected readonly Character Owner;
        public CharacterAttack(Character owner)
        {
            this.Owner = owner;
        }
        System.Collections.Generic.IEnumerator<int> Coroutine;
        abstract public System.Collections.Generic.IEnumerator<int> CreateCoroutine();



        public void Start()
        {
            Coroutine = CreateCoroutine();
        }
        public int Update()
        {
            Attacking = Coroutine?.MoveNext() ?? false;
            return Coroutine?.Current ?? -1;

        }
        public bool Attacking { get; private set; }
    }
    /// <summary>
    /// A background bar centered 10 pixels above the owner's horizontal middle, with a foreground
    /// bar cropped to the HP fraction.
    /// </summary>
    class HPIndicator : TextureObject2D
    {
        readonly Character Owner;
        readonly TextureObject2D MainBar;
        public HPIndicator(Character owner)
        {
            this.Owner = owner;
            this.Texture = Resource.InterfaceTextureAtlas.Texture;
            this.Src = Resource.InterfaceTextureAtlas["HpBarOff"];
            this.CenterPosition = Src.Size / 2;
            this.DrawingPriority = 1;
            MainBar = new TextureObject2D();
            MainBar.Texture = Resource.InterfaceTextureAtlas.Texture;
            MainBar.Src = Resource.InterfaceTextureAtlas["HpBarOn"];
            MainBar.CenterPosition = MainBar.Src.Size / 2;
            MainBar.DrawingPriority = 1;
            this.AddDrawnChild(MainBar, ChildManagementMode.RegistrationToLayer | ChildManagementMode.Disposal | ChildManagementMode.IsUpdated | ChildManagementMode.IsDrawn, ChildTransformingMode.Position, ChildDrawingMode.DrawingPriority);

        }
        protected override void OnUpdate()
        {
            this.Position = new Vector2DF((Owner.Size.X) / 2, -10);
            RectF src = Resource.InterfaceTextureAtlas["HpBarOn"];
            // HP 30 of 120 shows a quarter-width bar. Negative HP is clamped to an empty bar.
            src.Width *= (float)Math.Max(Owner.HP, 0) / Owner.Parameter.HP;
            this.MainBar.Src = src;
        }

    }
}
