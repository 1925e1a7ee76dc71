/*
 * Implements an enemy whose constructor copies hit points, attack and knockback values, size and
 * id from an EnemyParameter, then picks a behaviour coroutine from Parameter.Behavior. Each frame
 * OnUpdate advances that coroutine one step and updates the animation. It then deals contact
 * damage to every intersecting Player and starts a fade-out once HP is zero or below. While
 * fading, alpha drops by 5 per frame from 255, and the enemy is disposed when it goes negative.
 * AddDamage lowers HP and sets knockback, with id-based exemptions. OnDropout starts the same fade
 * without the killed sound.
 */
using System.Collections.Generic;
using System.Linq;
using asd;

namespace Together.Game
{
    /// <summary>
    /// 敵キャラクターのクラス
    /// </summary>
    class Enemy : Character
    {
        /// <summary>
        /// パラメータ
        /// </summary>
        public EnemyParameter Parameter;

        /// <summary>
        /// 行動ルーチン
        /// </summary>
        protected IEnumerator<bool> BehaviorCoroutine { get; set; }

        /// <summary>
        /// 消滅中の不透明度
        /// </summary>
        protected int? Disappearing { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="param">パラメータ</param>
        public Enemy(string id, EnemyParameter param)
        {
            // Both this typed field and base.Parameter are set, so code in Character that reads
            // its own Parameter sees the same object.
            Parameter = param;
            base.Parameter = Parameter;
            HP = param.HP;
            KnockPower = Parameter.KnockPower;
            AttackPower = Parameter.AttackPower;
            // A non-null Alias replaces the id passed in. Id then drives animation names and the
            // id checks in AddDamage; for example, Id "Ghost" loads Animation\Ghost_Idle.json, and
            // an Id of "Boss" loads no idle animation here.
            Id = param.Alias ?? id;
            Size = param.Size.To2DI();
            IsDrawn = false;

            // IdをそのままImageAtlasに適用したアニメーションファイル名とみなす
            if (Id != "Boss")
                InitializeAnimation($"Animation\\{Id}_Idle.json");
            CurrentState = CharacterState.Idle;
            // CreateCoroutine is not an iterator, so an unmapped Behavior throws here in the
            // constructor. The iterator bodies it returns do not run until the first MoveNext, so
            // they read Position, Scene and Direction as they are at the first update.
            BehaviorCoroutine = CreateCoroutine(param.Behavior);
            // Set after the coroutine is created, but still before any iterator body runs, so the
            // flying routine's offset flip sees this Left value.
            Direction = Direction.Left;
        }


        ////////////////////////////////////////////////////////////////////////////////
        // 以下オーバーライドメソッド
        ////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// 状態をアニメーションファイル名に変換して返す
        /// </summary>
        protected override string State2Str(CharacterState state)
        {
            // The "g" format gives the enum member name, so Id "Ghost" with CharacterState.Idle
            // becomes "Ghost_Idle".
            return $"{Id}_{state.ToString("g")}";
        }

        /// <summary>
        /// フレーム更新の実装
        /// </summary>
        protected override void OnUpdate()
        {
            // A null Disappearing means alive. A value means the enemy is fading, and that value
            // is the current alpha. The behaviour step, contact damage and base update all stop
            // while it fades. Dive enemies also skip base.OnUpdate while alive, so their routine
            // moves them itself.
            if (Disappearing == null)
            {
                // Runs the behaviour up to its next yield; the yielded bool is ignored.
                BehaviorCoroutine.MoveNext();
                UpdateAnimation();

                // 当たり判定
                Scene.GameObjects.OfType<Player>().Where(p => Helper.HasIntersection(this, p)).ToList().ForEach(p => p.AddDamage(this));

                // 体力が無くなったら消滅
                if (HP <= 0)
                {
                    // Starting at 255 and losing 5 per frame, alpha reaches 0 on the 51st fading
                    // frame and -5 on the 52nd, which triggers Dispose.
                    Disappearing = 255;
                    Resource.PlaySe("SE\\Killed.ogg");
                }

                // フレーム更新処理
                if (Parameter.Behavior != EnemyBehavior.Dive) base.OnUpdate();
            }
            else
            {
                Disappearing -= 5;
                if (Disappearing < 0) Dispose();
                this.SetAlpha(Disappearing.Value);
            }
        }


        ////////////////////////////////////////////////////////////////////////////////
        // 以下Behavior用のメソッド
        ////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// コューチンの作成(行動ルーチン)
        /// </summary>
        protected virtual IEnumerator<bool> CreateCoroutine(EnemyBehavior behavior)
        {
            // Maps each EnemyBehavior to its iterator. Subclasses may override this to add
            // behaviours; any value not handled throws NotImplementedException.
            switch (behavior)
            {
                case EnemyBehavior.RoundTrip:
                    return CreateCoroutineRoundTrip();
                case EnemyBehavior.RoundTripFlying:
                    return CreateCoroutineRoundTripFlying();
                case EnemyBehavior.Dive:
                    return CreateCoroutineDive();
                case EnemyBehavior.SmartRoundTrip:
                    return CreateCoroutineSmartRoundTrip();
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Walks at WalkSpeed, using Direction's integer value as the sign of X velocity. It
        /// reverses when X moved less than 0.5 since the previous step, as when pressed against a
        /// wall, unless knockback is still active.
        /// </summary>
        private IEnumerator<bool> CreateCoroutineRoundTrip()
        {
            // Starts at 0, so on the first step it only turns if the enemy begins within 0.5 of X
            // = 0.
            var posXOld = 0.0f;
            Gravity = 0.9f;
            while (true)
            {
                // Only the X component is replaced; Y from the physics update, such as gravity, is
                // kept.
                var vel = Velocity; vel.X = 0;
                // Negating the integer value of Direction flips between the two facings.
                if (System.Math.Abs(posXOld - Position.X) < 0.5f && KnockbackRemain <= 0) Direction = (Direction)(-(int)Direction);
                vel.X = (int) Direction * Parameter.WalkSpeed;
                Velocity = vel;
                posXOld = Position.X;

                yield return false;
            }
        }

        /// <summary>
        /// Patrols two grid columns either side of its first-step X with gravity off. Every
        /// Attack.Interval steps it fires a Bullet at the nearest Player within Visibility.
        /// </summary>
        private IEnumerator<bool> CreateCoroutineRoundTripFlying()
        {
            Gravity = 0;
            // Bounds come from the position at the first MoveNext. For example, X 320 with a grid
            // 32 wide gives a range of 256 to 384.
            var posXMin = Position.X - Consts.GridSize.X * 2;
            var posXMax = Position.X + Consts.GridSize.X * 2;

            // The player list is captured once, at the first step.
            var players = Scene.GameObjects.OfType<Player>().ToArray();

            // 射撃間隔カウント
            int Count = 0;

            // 射撃位置はオフセットあり
            var offset = Parameter.Attack.Offset.Value;
            // The offset is mirrored only from the facing at the first step; later turns at the
            // patrol bounds leave it unchanged.
            if (Direction == Direction.Right) offset *= new Vector2DF(-1, 1);

            while (true)
            {
                var vel = Velocity;
                vel.X = 0;
                // Turning is suspended while knockback remains, so an enemy pushed past a bound
                // keeps its facing until knockback ends.
                if (KnockbackRemain <= 0)
                {
                    // 反転
                    if (Position.X < posXMin) Direction = Direction.Right;
                    if (Position.X > posXMax) Direction = Direction.Left;
                }
                vel.X = (int) Direction * Parameter.WalkSpeed;
                Velocity = vel;

                // 攻撃 
                if(Count++ % Parameter.Attack.Interval == 0)
                {
                    // Count is post-incremented, so with Interval 60 this runs on steps 0, 60, 120
                    // and so on. The target is the player with the smallest squared distance.
                    var target = players.MinOne(p => Helper.GetVector(this, p).SquaredLength);
                    // Squared lengths are compared, so Visibility 200 means a squared distance
                    // under 40000.
                    if(Helper.GetVector(this, target).SquaredLength < Parameter.Visibility * Parameter.Visibility)
                    {
                        var vec = Helper.GetVector(this, target);
                        // Keeps the aim direction but scales it to Attack.Speed, so shots fly at a
                        // fixed speed whatever the distance. Attack.Speed and Attack.Offset are
                        // read with .Value, so a flying enemy's parameters must supply both.
                        vec.Length = Parameter.Attack.Speed.Value;
                        // typeof(Player) becomes the bullet's TargetType, the same property
                        // AddDamage checks against typeof(Enemy).
                        var bullet = new Bullet(this, vec, Parameter.Attack, typeof(Player));
                        bullet.Position = this.GetCenterPosition() + offset;
                        bullet.Angle = vec.Degree + 180f;
                        Scene.AddGameObject(bullet);
                    }
                }

                yield return false;
            }
        }

        /// <summary>
        /// Moves Position directly with its own gravity of 0.6 instead of the Gravity property.
        /// Because OnUpdate skips base.OnUpdate for Dive, this routine also counts down knockback
        /// and clears the damage tint.
        /// </summary>
        private IEnumerator<bool> CreateCoroutineDive()
        {
            var topPos = Position;
            var velocity = new Vector2DF(-Parameter.WalkSpeed, 0);
            var gravity = 0.6f;
            // The first step only records topPos and velocity; movement starts on the second step.
            yield return false;
            while (true)
            {
                velocity += new Vector2DF(0, gravity);
                Position += velocity;
                // Triggers when the enemy drops below Scene.Height rows of grid height while
                // moving down.
                if (Position.Y > Scene.Height * Consts.GridSize.Y && velocity.Y > 0)
                {
                    velocity *= new Vector2DF(1, -1);
                    // Reverses vertical speed and mirrors X about topPos.X. For example, topPos.X
                    // 500 and X 440 shift X by 120, to 560 plus the new velocity.
                    Position += new Vector2DF((topPos.X - Position.X) * 2, 0) + velocity;
                }
                // Post-decrement: once the value before decrementing is negative, the red tint
                // from AddDamage is reset to white.
                if (KnockbackRemain-- < 0) Color = new Color(255, 255, 255);

                yield return false;
            }
        }

        /// <summary>
        /// Like the plain round trip, but it also turns whenever GetObject&lt;Block&gt; returns
        /// null for the probe from Position. The probe is offset by half the width plus a
        /// direction-dependent 0.3, and by the height plus 10.
        /// </summary>
        private IEnumerator<bool> CreateCoroutineSmartRoundTrip()
        {
            var posXOld = 0.0f;
            Gravity = 0.9f;
            while (true)
            {
                var vel = Velocity; vel.X = 0;

                // ブロック検索
                Block b = Scene.GetObject<Block>(Position, Size.X * 0.5f + (int)Direction * 0.3f, Size.Y + 10);
                // && binds tighter than ||, so a missing block flips Direction even while
                // knockback is active.
                if (System.Math.Abs(posXOld - Position.X) < 0.5f && KnockbackRemain <= 0 || b == null) Direction = (Direction)(-(int)Direction);
                vel.X = (int)Direction * Parameter.WalkSpeed;
                Velocity = vel;
                posXOld = Position.X;

                yield return false;
            }
        }

        // 死亡
        protected override void OnDropout()
        {
            // Sets HP to 0 and enters the fade directly, without the killed sound that OnUpdate
            // plays. The next OnUpdate goes straight to the fade branch.
            HP = 0;
            Disappearing = 255;
        }

        // ダメージを受ける
        public override void AddDamage(Object source)
        {
            if (source != null)
            {
                // A Scorpion cancels bullets whose TargetType is Enemy: it plays the cancel sound
                // and returns before any damage, knockback or tint.
                if (Id == "Scorpion")
                {
                    // Sの針を弾に変えたのでそれも打ち消す
                    var bullet = source as Bullet;
                    if (bullet != null && bullet.TargetType == typeof(Enemy))
                    {
                        Resource.PlaySe("SE\\Cancel.ogg");
                        return;
                    }
                }
                // An enemy with Id "Ghost" takes nothing from a source with Id "Popo".
                if (Id == "Ghost" && source.Id == "Popo") return;

                HP -= source.AttackPower;
                KnockbackRemain = 20;
                // The sign follows the X of Helper.GetVector(source, this): above zero gives
                // +KnockPower, otherwise -KnockPower. For example, KnockPower 3 and X -10 give -3.
                KnockbackAccel = source.KnockPower * (Helper.GetVector(source, this).X > 0 ? 1 : -1);
            }
            else
            {
                // With no source object, the enemy takes a fixed 2 HP and a 20-step knockback
                // timer, but no push.
                HP -= 2;
                KnockbackRemain = 20;
                KnockbackAccel = 0;
            }
            Color = new Color(255, 50, 50);
            Resource.PlaySe("SE\\Damaged.ogg");
        }
    }
}
