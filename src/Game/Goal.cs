/*
 * A goal marker that, once added, moves half a grid right and one grid down and loops through
 * seven atlas frames.
 */
namespace Together.Game;

using System;
using asd;
using sollavex.Altseed;

#nullable disable

internal sealed class Goal : Object {
    TextureAtlas Atlas;
    int Count;

    public Goal(TextureAtlas atlas) {
        this.Atlas = atlas;
        this.Texture = atlas.Texture;
        this.Src = atlas["Goal0"];
        this.CenterPosition = new Vector2DF(72, 65);
        this.DrawingPriority = 20000;
    }

    protected override void OnAdded() {
        this.Position += Consts.GridSize.To2DF() * new Vector2DF(0.5f, 1);
    }

    protected override void OnUpdate() {
        // Each frame shows for three updates: Count 0 to 2 gives Goal0, 3 to 5 Goal1, and 21
        // returns to Goal0.
        this.Src = this.Atlas[$"Goal{Count++ / 3 % 7}"];
    }
}
