/*
 * A one-frame, grid-sized character with no state animation names; taking damage only sets its
 * gravity to 0.9.
 */
namespace Together.Game;

using System;
using asd;
using sollavex.Altseed;

internal sealed class Mushroom : Character {
    public Mushroom(TextureAtlas atlas) {
        this.Texture = atlas.Texture;
        this.Src = atlas["Mushroom"];
        this.Size = Consts.GridSize;
    }

    protected override string State2Str(CharacterState state) => "";

    public override void AddDamage(Object source) {
        this.Gravity = 0.9f;
    }
}
