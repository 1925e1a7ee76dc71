/*
 * Builds and defines the stage's game objects. Object.Create turns one grid cell string, a type
 * letter followed by a parameter id, into the matching subclass placed at the cell's grid
 * position, and it picks a border suffix for blocks from their neighbouring cells. Each object
 * removes itself from its scene's GameObjects set when disposed. Each frame, Player reads its
 * input from the live controls or from the scene's PlayerControllers dictionary and turns it into
 * walking, charged jumps and attacks. It also tracks damage, falling out, the wasted state and
 * scripted auto-runs. The two players are linked as partners, so when one is wasted both are
 * handed over to scripted input.
 */
using asd;
using sollavex.Altseed;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Together.Game
{
    abstract class Object : TextureObject2D
    {
        public string Id { get; protected set; }
        public Vector2DI Size { get; protected set; }
        public int AttackPower { get; protected set; }
        public float KnockPower { get; protected set; }

        /// <summary>
        /// Null while the object is not in a layer, or when its scene is not a GameScene.
        /// </summary>
        public GameScene Scene => Layer.Scene as GameScene;

        public static Object Create(GameScene scene, string[,] array, int x, int y)
        {
            Object obj;
            // The grid is indexed [row, column], so y comes first. A null cell produces no object.
            string entry = array[y, x];
            if (entry == null) return null;
            // The first character selects the kind of object and the rest is the parameter id, so
            // the entry PPopo gives type P and id Popo.
            string id = entry.Substring(1);

            // All five parameter files are loaded on every call, once per non-empty cell. An id
            // missing from its file throws KeyNotFoundException at the indexer below.
            var blockParameters = Resource.LoadJson<ReadOnlyDictionary<string, BlockParameter>>(@"Data\Block.json");
            var decorationParameters = Resource.LoadJson<ReadOnlyDictionary<string, DecorationParameter>>(@"Data\Decoration.json");
            var enemyParameters = Resource.LoadJson<ReadOnlyDictionary<string, EnemyParameter>>(@"Data\Enemy.json");
            var npcParameters = Resource.LoadJson<ReadOnlyDictionary<string, NpcParameter>>(@"Data\Npc.json");
            var playerParameters = Resource.LoadJson<ReadOnlyDictionary<string, PlayerParameter>>(@"Data\Player.json");

            char type = entry[0];
            switch (type)
            {
                case 'P':
                    obj = new Player(id, playerParameters[id]);
                    break;
                case 'N':
                    obj = new Npc(id, npcParameters[id]);
                    break;
                case 'E':
                    // An enemy with the id Boss becomes a Boss, which receives only its
                    // parameters.
                    if (id == "Boss") obj = new Boss(enemyParameters[id]);
                    else obj = new Enemy(id, enemyParameters[id]);
                    break;
                case 'B':
                    string suffix = GetBlockSuffix(array, x, y, blockParameters);
                    obj = new Block(scene.ObjectAtlas, id, suffix, blockParameters[id]);
                    break;
                case 'D':
                    obj = new Decoration(scene.ObjectAtlas, id, decorationParameters[id]);
                    break;
                case 'M':
                    obj = new Mushroom(scene.ObjectAtlas);
                    break;
                case 'G':
                    obj = new Goal(scene.ObjectAtlas);
                    break;
                // A type letter other than P, N, E, B, D, M or G stops stage loading.
                default:
                    throw new NotSupportedException();
            }
            // Cell coordinates are scaled by Consts.GridSize. With a grid size of 32 on both axes,
            // cell (3, 5) lands at (96, 160).
            obj.Position = (new Vector2DI(x, y) * Consts.GridSize).To2DF();
            return obj;
        }

        private static string GetBlockSuffix(string[,] array, int x, int y, ReadOnlyDictionary<string, BlockParameter> parameters)
        {
            // Indexed by a three-bit mask: 1 for a differing left neighbour, 2 for a differing
            // right one and 4 for a differing top one. Index 7 is therefore TopBoth.
            var suffixMap = new[] { "", "Left", "Right", "Both", "Top", "TopLeft", "TopRight", "TopBoth" };

            // Blocks whose parameters do not set RequireSuffix always get the empty suffix.
            if (!(parameters[array[y, x].Substring(1)].RequireSuffix)) return "";
            // Neighbours are compared as whole entry strings, type letter included, and a null
            // cell counts as different. A cell on the left or right edge gets no bit for the
            // missing side, but every cell in row 0 gets the top bit. For example, a row-0 block
            // with a different cell on its left and the same cell on its right gives 1 | 4 = 5,
            // TopLeft.
            int index = (x > 0 && array[y, x] != array[y, x - 1] ? 1 : 0) |
                        (x < array.GetLength(1) - 1 && array[y, x] != array[y, x + 1] ? 2 : 0) |
                        (y == 0 || array[y, x] != array[y - 1, x] ? 4 : 0);
            return suffixMap[index];
        }

        protected override void OnDispose()
        {
            // Scene is taken from Layer, so the object must still be in its layer when this runs
            // for the removal to reach the set.
            Scene.GameObjects.Remove(this);
        }
    }

    class Player : Character
    {

        public PlayerParameter Parameter { get; private set; }

        public PlayerControllerType ControllerType { get; internal set; }

        public Player Partner { get; set; }

        /// <summary>
        /// Starts true, so players begin armed. Setting HasWeapon also shows or hides the weapon
        /// part.
        /// </summary>
        private bool _hasWeapon = true;

        public bool HasWeapon
        {
            get
            {
                return _hasWeapon;
            }
            set
            {
                _hasWeapon = value;
                // Expects exactly one animation part whose key contains Weapon. SingleOrDefault
                // throws if several match.
                Animation.Objects.SingleOrDefault(a => a.Key.Contains("Weapon")).Value.IsDrawn = value;
            }
        }

        public CharacterAttack Attack;

        /// <summary>
        /// MovingState is the movement state chosen by the control methods; it is copied to
        /// CurrentState unless an attack is running. JumpCharge counts the frames left before a
        /// charged jump takes off.
        /// </summary>
        CharacterState MovingState;
        int JumpCharge;
        /// <summary>
        /// Holds the gravity computed by CalcParameter, because a jump charge sets Gravity to 0 and
        /// the normal value must be restored afterwards.
        /// </summary>
        float ParamGravity;
        private System.Collections.Generic.IEnumerator<bool> AutoRunCoroutine;

        public bool IsOnGoalCircle { get; set; }
        public bool AutoRunning { get; private set; }
        public bool IsWasted { get; private set; }

        public Block LastRideSafeBlock { get; private set; }

        public Player(string id, PlayerParameter param)
        {
            Id = id;
            Parameter = param;
            base.Parameter = Parameter;
            HP = param.HP;
            AttackPower = param.Attack.AttackPower;
            KnockPower = param.Attack.KnockPower;

            CalcParameter();
            ParamGravity = Gravity;

            Size = Parameter.Size.To2DI();
            Direction = Direction.Right;

            // Loads one animation file per CharacterState value, named through State2Str. Popo's
            // Idle state therefore loads Animation\Popo_Idle.json.
            var animes = Enum.GetValues(typeof(CharacterState))
                .OfType<CharacterState>()
                .Select(State2Str)
                .Select(x => $"Animation\\{x}.json")
                .ToArray();
            InitializeAnimation(animes);

            IsDrawn = false;

            // Only Popo and Lily are supported, and each gets its own kind of attack. Any other id
            // throws.
            switch (id)
            {
                case "Popo":
                    Attack = new PlayerSwordAttack(this);
                    break;
                case "Lily":
                    Attack = new PlayerMagicAttack(this);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        protected void CalcParameter()
        {
            // With Reach 124, Duration 30 and Altitude 64, JumpVelocity is (124/31, 256/32) = (4,
            // 8), and Gravity is 2*8/30, about 0.53 per frame.
            JumpVelocity = new Vector2DF(Parameter.Jump.Reach / (Parameter.Jump.Duration + 1), 4 * Parameter.Jump.Altitude / (Parameter.Jump.Duration + 2));
            Gravity = 2.0f * JumpVelocity.Y / Parameter.Jump.Duration;
        }

        protected override void OnUpdate()
        {
            // AutoRunning is true while the auto-run coroutine is still yielding false, and turns
            // false on the step that yields true. It is false when no auto-run was ever started.
            AutoRunCoroutine?.MoveNext();
            AutoRunning = AutoRunCoroutine?.Current == false;
            // Control sets velocity and state first, so CheckWasted can override the state before
            // the animation is updated from it.
            Control();
            CheckWasted();
            UpdateAnimation();
            base.OnUpdate();

            // Remembers the last block stood on, for respawning after a fall. The value is kept
            // while the player is airborne.
            if (RidingBlock != null)
            {
                LastRideSafeBlock = RidingBlock;
            }
            if (LastRideSafeBlock == null)
            {
                Console.WriteLine("Warning: LastRideSafeBlock is null!");
            }
        }

        protected override string State2Str(CharacterState state) => $"{Id}_{state}";

        private void Control()
        {
            Input ctrl;
            switch (ControllerType)
            {
                case PlayerControllerType.Script:
                    // Scripted players read their entry from the scene's PlayerControllers. This
                    // is how the goal sequence, auto-runs and the wasted state drive them.
                    ctrl = Scene.PlayerControllers[Id];
                    break;
                case PlayerControllerType.User:
                    // User-controlled players get an all-Free input while a conversation is
                    // running, so they stand still and cannot attack.
                    ctrl = Scene.Conversation.IsTalking ? new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free) : Input.Current(Id);
                    break;
                default:
                    throw new ApplicationException();
            }
            // Horizontal speed is rebuilt from the input every frame, starting at 0, while
            // vertical speed carries over. IsStanding picks ground or air handling.
            Velocity = IsStanding ? ControlStanding(ctrl, new Vector2DF(0, Velocity.Y)) : ControlJumping(ctrl, new Vector2DF(0, Velocity.Y));
            // During an attack, CurrentState keeps the attack state, while MovingState is still
            // updated underneath.
            if (!Attack.Attacking)
            {
                CurrentState = MovingState;
            }
            ControlAttack(ctrl);
        }

        private Vector2DF ControlStanding(Input ctrl, Vector2DF vel)
        {
            // Pushing Jump on the ground starts a charge with gravity turned off. Each later frame
            // counts JumpCharge down, and the jump takes off once it is already 0. With JumpCharge
            // 3, the push frame is followed by three countdown frames and take-off on the fourth,
            // at -JumpVelocity.Y.
            if (ctrl.Jump == InputState.Push)
            {
                MovingState = CharacterState.JumpStart;
                JumpCharge = Parameter.JumpCharge;
                Gravity = 0;
            }
            else if (MovingState == CharacterState.JumpStart)
            {
                if (JumpCharge > 0)
                {
                    JumpCharge--;
                }
                else
                {
                    MovingState = CharacterState.Jump;
                    vel.Y = -JumpVelocity.Y;
                    Gravity = ParamGravity;
                    if (!IsOnGoalCircle) Resource.PlaySe(@"SE\Jump2.ogg");
                }
            }
            else
            {
                // With no charge in progress, the player is idle with normal gravity. Walking
                // below can turn Idle into Run but leaves JumpStart unchanged.
                MovingState = CharacterState.Idle;
                Gravity = ParamGravity;
            }
            if (ctrl.Left != InputState.Free)
            {
                vel.X = -Parameter.WalkSpeed;
                Direction = Direction.Left;
                if (MovingState == CharacterState.Idle) MovingState = CharacterState.Run;
            }
            // If both directions are held, Right is applied last and wins.
            if (ctrl.Right != InputState.Free)
            {
                vel.X = +Parameter.WalkSpeed;
                Direction = Direction.Right;
                if (MovingState == CharacterState.Idle) MovingState = CharacterState.Run;
            }
            return vel;
        }

        private Vector2DF ControlJumping(Input ctrl, Vector2DF vel)
        {
            // A charge can still complete in the air, for example after leaving a ledge in the
            // middle of a charge. Otherwise gravity stays at its normal value.
            if (MovingState == CharacterState.JumpStart)
            {
                if (JumpCharge > 0)
                {
                    JumpCharge--;
                }
                else
                {
                    MovingState = CharacterState.Jump;
                    vel.Y = -JumpVelocity.Y;
                    Gravity = ParamGravity;
                    if (!IsOnGoalCircle) Resource.PlaySe(@"SE\Jump2.ogg");
                }
            }
            else
            {
                Gravity = ParamGravity;
            }
            // Air control uses the jump's horizontal speed, not WalkSpeed, and does not change
            // MovingState.
            if (ctrl.Left != InputState.Free)
            {
                vel.X = -JumpVelocity.X;
                Direction = Direction.Left;
            }
            if (ctrl.Right != InputState.Free)
            {
                vel.X = +JumpVelocity.X;
                Direction = Direction.Right;
            }
            return vel;
        }

        private void ControlAttack(Input ctrl)
        {
            // Attack.Update runs every frame, before any new attack can start. A new attack needs
            // a fresh Push, no attack already running and a weapon.
            var attackCharge = Attack.Update();
            if (ctrl.Attack == InputState.Push && !Attack.Attacking && HasWeapon)
            {
                Attack.Start();
            }
            // The Attack state is shown only while the returned charge is strictly between 0 and
            // the attack's Duration.
            if (0 < attackCharge && attackCharge < Parameter.Attack.Duration)
            {
                CurrentState = CharacterState.Attack;
            }
        }

        protected override void OnDropout()
        {
            // Falling out costs the fixed 2 HP of a hit without a source. A surviving player is
            // then placed 1.5 grid cells above the centre of the last block stood on. The damage
            // is skipped during knockback, but the respawn still happens.
            AddDamage(null);
            if (HP > 0)
            {
                Position = LastRideSafeBlock.GetCenterPosition() - Consts.GridSize.To2DF() * new Vector2DF(0, 1.5f);
            }
        }

        public override void AddDamage(Object source)
        {
            // No damage is taken while knockback is still running or once HP is at or below 0,
            // which gives a short invulnerability after each hit.
            if (KnockbackRemain > 0 || HP <= 0) return;
            //no damage source override
            if (source != null)
            {
                HP -= source.AttackPower;
                KnockbackRemain = 20;
                // Knockback lasts 20 frames. Its sign follows the X of Helper.GetVector(source,
                // this): a positive X gives +KnockPower, and anything else gives -KnockPower.
                KnockbackAccel = source.KnockPower * (Helper.GetVector(source, this).X > 0 ? 1 : -1);
            }
            else
            {
                // A hit without a source, such as falling out, deals a fixed 2 damage and pushes
                // nowhere.
                HP -= 2;
                KnockbackRemain = 20;
                KnockbackAccel = 0;
            }
            Color = new Color(255, 50, 50);
            Resource.PlaySe(@"SE\Damaged.ogg");
        }

        private void CheckWasted()
        {
            if (HP > 0)
            {
                return;
            }
            // On the first frame at zero HP, the player enters Wasted and loses its knockback. It
            // and its partner switch to scripted input and stop reading the live controls, and
            // GameScene then sees IsWasted and calls GameOver.
            if (!IsWasted)
            {
                CurrentState = CharacterState.Wasted;
                KnockbackRemain = 0;
                KnockbackAccel = 0;
                IsWasted = true;
                ControllerType = PlayerControllerType.Script;
                Partner.ControllerType = PlayerControllerType.Script;
            }
            else
            {
                // On later frames both states are pinned to Wasted, and CurrentCount is capped so
                // it never passes 15.
                OldState = CurrentState = CharacterState.Wasted;
                if (CurrentCount > 15) CurrentCount = 15;
            }
        }

        public void AutoRunTo(float toX, Direction destinationDirection)
        {
            // Replaces any auto-run in progress. It only moves the player while its ControllerType
            // is Script, since only then does Control read PlayerControllers.
            AutoRunCoroutine = CreateAutoRunCoroutine(toX, destinationDirection);
        }

        private System.Collections.Generic.IEnumerator<bool> CreateAutoRunCoroutine(float toX, Direction destinationDirection)
        {
            // Holds Left or Right toward toX, measured from the player's centre. At exactly toX no
            // input is set, and the loop below ends on its first check.
            if (this.GetCenterPosition().X < toX)
            {
                Scene.PlayerControllers[Id] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free);
            }
            else if (this.GetCenterPosition().X > toX)
            {
                Scene.PlayerControllers[Id] = new Input(InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free, InputState.Free);
            }
            yield return false;
            while (true)
            {
                yield return false;
                // Keeps running while the held direction has not yet reached or passed toX, so the
                // run stops on the first frame at or beyond the target.
                if (Scene.PlayerControllers[Id].Left == InputState.Hold && this.GetCenterPosition().X > toX) continue;
                if (Scene.PlayerControllers[Id].Right == InputState.Hold && this.GetCenterPosition().X < toX) continue;
                break;
            }
            // Holds the requested direction for one more frame to face it, then releases all
            // inputs and yields true.
            if (destinationDirection == Direction.Right)
            {
                Scene.PlayerControllers[Id] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free);
            }
            else
            {
                Scene.PlayerControllers[Id] = new Input(InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free, InputState.Free);
            }
            yield return false;
            Scene.PlayerControllers[Id] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);
            yield return true;
        }
    }
}
