/*
 * A bullet moves by its velocity every frame. It damages the character at its position only when
 * that character's type is assignable to TargetType, and then disposes. It also disposes on full
 * blocks and when farther than a window width from the view center horizontally. With an
 * AimTarget, it turns 0.3° per frame toward the target whenever it is off by more than 3°.
 */
using System;
using asd;



namespace Together.Game
{
    class Bullet : Object
    {
        public Type TargetType { get; }
        public Object AimTarget { get; }
        Vector2DF Velocity;
        public Bullet(Object source, Vector2DF velocity, AttackParameter param,Type targetType,Object aimTarget=null)
        {
            this.Velocity = velocity;
            this.TargetType = targetType;
            KnockPower = param.KnockPower;
            AttackPower = param.AttackPower;
            this.DrawingPriority = 1000;
            this.Texture = source.Scene.BulletAtlas.Texture;
            // The sprite is looked up by the shooter's Id, so every shooting object needs a
            // matching bullet-atlas entry.
            this.Src = source.Scene.BulletAtlas[source.Id];
            this.CenterPosition = this.Src.Size / 2;
            this.AimTarget = aimTarget;
            TextureFilterType = TextureFilterType.Linear;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            this.Position += this.Velocity;
            if (Math.Abs(Position.X - Scene.ViewCenter.X) > Engine.WindowSize.X)
            {
                this.Dispose();
            }
            var obj = Scene.GetObject(Position);
            Character character = obj as Character;
            if (character != null)
            {
                // A null TargetType makes the comparison false, so the bullet never damages
                // anything.
                if (this.TargetType?.IsAssignableFrom(character.GetType()) == true)
                {
                    character.AddDamage(this);
                    this.Dispose();
                }
            }
            Block block = obj as Block;
            // Half blocks let bullets pass through.
            if (block != null && !block.IsHalfBlock)
            {
                this.Dispose();
            }
            if (this.AimTarget != null)
            {
                // The angle difference is wrapped into −180..180. For example, 350 becomes −10, so
                // the bullet turns the shorter way by decreasing its angle.
                var ang = this.GetVector(this.AimTarget).Degree - this.Velocity.Degree;
                while (ang > 180) ang -= 360;
                while (ang < -180) ang += 360;
                if (3 < ang)
                {
                    this.Velocity.Degree += 0.3f;
                }
                if (ang < -3)
                {
                    this.Velocity.Degree -= 0.3f;
                }
            }
        }
    }
}
