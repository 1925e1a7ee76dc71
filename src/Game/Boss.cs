/*
 * The boss walks in its facing direction and re-picks its facing every 120 frames toward the
 * nearest player. Once its HP is below 70% of the maximum, it can fire a beam at most every 350
 * frames. Hits from a "Popo" object only count within 120 frames after a Bullet hit, because each
 * bullet hit resets DamageUnlock to zero. While a beam exists, walking and the animation are
 * frozen and both arms point along the beam. BossBeam follows the boss center through three
 * phases: charge, damage and fade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;



namespace Together.Game
{
    sealed class Boss : Enemy
    {
        public Vector2DF BeamOffset { get; private set; }
        public Boss(EnemyParameter param) : base("Boss", param)
        {
            this.InitializeAnimation("Animation\\Boss_Idle.json", "Animation\\Boss_Run.json");
            this.CurrentState = CharacterState.Run;
        }
        /// <summary>
        /// Starts above the 120 threshold, so the boss ignores Popo hits until its first bullet
        /// hit.
        /// </summary>
        int DamageUnlock = 150;
        protected override IEnumerator<bool> CreateCoroutine(EnemyBehavior behavior)
        {
            int targetUpdateCount = 0;
            this.Gravity = 0.9f;
            AttachHPIndicator();
            while (true)
            {
                DamageUnlock++;
                targetUpdateCount++;
                // Vertical distance is weighted by 2.5. A player 100 away horizontally scores
                // 10000, and one 50 away vertically scores 125² = 15625, so the horizontal one is
                // chosen.
                var target = Scene.GameObjects.OfType<Player>().MinOne(p => ((p.GetCenterPosition() - this.GetCenterPosition()) * new Vector2DF(1, 2.5f)).SquaredLength);
                {
                    if (targetUpdateCount % 120 == 0)
                    {
                        Direction = target.GetCenterPosition().X > this.GetCenterPosition().X ? Direction.Right : Direction.Left;
                    }
                    var v = Velocity;
                    v.X = 0;
                    if (!AnimationStopped)
                    {
                        // The speed is the Direction's integer value times WalkSpeed. It stays
                        // zero while the animation is stopped for a beam.
                        v.X = (int)Direction * Parameter.WalkSpeed;
                    }
                    Velocity = v;
                }
                {
                    // Run-cycle frame index at half the update rate. An otherwise eligible beam
                    // waits until this index reaches 0 or 16.
                    var i = (CurrentCount / 2) % this.Animation.FrameCounts["Boss_Run"];
                    Console.WriteLine(i);
                    if (targetUpdateCount >= 350 && this.HP < 0.7 * this.Parameter.HP)
                    {
                        if (i == 0 || i == 16)
                        {
                            AnimationStopped = true;
                            // Resetting the counter means the next beam needs another 350 frames.
                            // Knockback is cleared so the boss stays in place while charging.
                            targetUpdateCount = 0;
                            KnockbackAccel = 0;
                            KnockbackRemain = 0;
                            // The aim is captured once, so the beam does not follow the player
                            // after firing.
                            beamVec = target.GetCenterPosition() - this.GetCenterPosition();
                            Beam = new BossBeam(this, this.beamVec);
                            this.Scene.AddGameObject(Beam);
                            Resource.PlaySe("SE\\BossCharge.ogg");
                        }
                    }
                }
                yield return false;
            }
        }
        public override void AddDamage(Object source)
        {
            if (source.Id == "Popo")
            {
                if (this.DamageUnlock > 120)
                {
                    Resource.PlaySe("SE\\OK_02.ogg");
                    return;
                }
                this.HP -= source.AttackPower;
                this.KnockbackRemain = 15;
                this.KnockbackAccel = 0.3f * source.KnockPower * (source.GetVector(this).X > 0 ? 1 : -1);
                Resource.PlaySe("SE\\BossDamaged2.ogg");
                this.Color = new Color(255, 50, 50);
            }
            else if (source is Bullet)
            {
                this.DamageUnlock = 0;
                Resource.PlaySe("SE\\BossDamaged1.ogg");
            }
        }
        protected override void OnUpdate()
        {
            // This cancels the per-frame increment of CurrentCount made by the animation
            // coroutine, which holds the current pose.
            if (this.AnimationStopped) this.CurrentCount--;
            base.OnUpdate();
            if (Beam != null && Beam.IsAlive)
            {
                // Turns both arms to the beam vector's degree, adjusted by the current facing.
                float ang = 90 - ((int)Direction * 90) + beamVec.Degree;
                this.Animation.Objects["BossArmL"].Angle = ang;
                this.Animation.Objects["BossArmR"].Angle = ang;

            }
            else
            {
                // Once the beam is gone, walking resumes and the reference is dropped.
                this.AnimationStopped = false;
                this.Beam = null;
            }
        }
        bool AnimationStopped = false;
        BossBeam Beam;
        Vector2DF beamVec;
    }
    sealed class BossBeam : Object
    {
        Boss Boss;
        Vector2DF Vector;
        RectF RectPre, RectMain;
        public int Count { get; private set; }
        /// <summary>
        /// The origin is at the charge sprite's right-middle edge, and the angle is the vector's
        /// degree plus 180. The sprite therefore extends from the boss center along the aim.
        /// </summary>
        public BossBeam(Boss boss, Vector2DF vec)
        {
            this.Boss = boss;
            this.Texture = boss.Scene.BulletAtlas.Texture;
            this.RectPre = boss.Scene.BulletAtlas["Beam0"];
            this.RectMain = boss.Scene.BulletAtlas["Beam1"];
            this.Vector = vec;
            this.CenterPosition = RectPre.Size * new Vector2DF(1, 0.5f);
            this.Position = boss.GetCenterPosition();
            this.Angle = vec.Degree + 180;
            this.Src = RectPre;
            TextureFilterType = TextureFilterType.Linear;
            this.AttackPower = 1;
            this.KnockPower = 4f;
        }
        /// <summary>
        /// Timeline: counts 1–149 show the charge sprite. At 150 the sprite swaps and a sound
        /// plays. From 151 to 209 the beam attacks every frame. From 210 to 260 alpha falls from
        /// 255 to 5 in steps of 5. At 261 the beam is disposed.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!Boss.IsAlive)
            {
                this.Dispose();
                return;
            }
            this.Position = Boss.GetCenterPosition();
            Count++;
            if (Count >= 150)
            {
                if (Count == 150)
                {
                    this.Src = RectMain;
                    Resource.PlaySe("SE\\BossBeam.ogg");
                }
                else if (Count < 210)
                {
                    Attack();
                }
                else if (Count < 210 + 51)
                {
                    this.SetAlpha(255 - ((Count - 210) * 5));
                }
                else this.Dispose();
            }
        }
        /// <summary>
        /// Hits each player whose rectangle intersects the segment from the boss center to twice
        /// the captured vector. The reach is therefore double the distance to the target at firing
        /// time.
        /// </summary>
        private void Attack()
        {
            foreach (var p in Scene.GameObjects.OfType<Player>().Where(p => Helper.HasIntersection(new RectF(p.Position, p.Size.To2DF()), Boss.GetCenterPosition(), Boss.GetCenterPosition() + (Vector * 2))))
            {
                p.AddDamage(this);
            }
        }
    }
}
