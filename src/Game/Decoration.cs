/*
 * A decoration is a static atlas sprite whose origin and drawing priority come from its parameter.
 * When added, it shifts right half a cell and down a full cell, so its grid position anchors it at
 * the cell's bottom center.
 */
using System;
using asd;
using sollavex.Altseed;

namespace Together.Game
{
    sealed class Decoration : Object
    {
        public Decoration(TextureAtlas atlas, string id, DecorationParameter param)
        {
            this.Id = id;
            this.Texture = atlas.Texture;
            this.Src = atlas[id];
            this.CenterPosition = param.CenterPosition;
            this.DrawingPriority = param.DrawingPriority;
        }

        protected override void OnAdded()
        {
            this.Position += Consts.GridSize.To2DF() * new Vector2DF(0.5f, 1f);
        }
    }
}
