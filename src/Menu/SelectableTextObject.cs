/*
 * Menu button text with a background image. Each frame, a 0 to Duration counter rises while the
 * button is hovered, falls while it is free, and holds while it is clicked. The counter's fraction
 * blends the text and background colours and scales both by up to 20%. Size and the centre point
 * change only through SetText.
 */
using asd;

namespace Together.Menu
{
    class SelectableTextObject : TextObject2D
    {
        public SelectableTextState State { get; set; }
        public Vector2DF Size { get; private set; }
        public bool IsClickable { get; set; } = true;

        TextureObject2D Back;
        int Count = 0;
        const int Duration = 6;

        public SelectableTextObject()
        {
            Back = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["Button"],
                DrawingPriority = -1,
                TextureFilterType = TextureFilterType.Linear
            };
            Back.CenterPosition = Back.Src.Size / 2.0f;
            // The background is registered with the layer and disposed along with the text.
            AddDrawnChild(Back, ChildManagementMode.RegistrationToLayer | ChildManagementMode.Disposal | ChildManagementMode.IsUpdated | ChildManagementMode.IsDrawn, ChildTransformingMode.Nothing, ChildDrawingMode.IsDrawn);
            TextureFilterType = TextureFilterType.Linear;
        }

        protected override void OnUpdate()
        {
            switch (this.State)
            {
                case SelectableTextState.Free:
                    if (Count > 0)
                        Count--;
                    break;
                case SelectableTextState.Hover:
                    if (Count < Duration)
                        Count++;
                    break;
                // The Click state freezes the counter, keeping whatever look the press started
                // from.
                case SelectableTextState.Click:
                    break;
            }

            this.Color = Helper.Blend(Consts.FreeColor, Consts.HoverColor, (float)Count / Duration);
            Back.Color = Helper.Blend(new Color(220, 200, 200), new Color(255, 255, 255), (float)Count / Duration);
            // For example, Count 3 gives a fraction of 0.5 and a scale of 1.1.
            var scale = 1.0f + 0.2f * Count / Duration;
            Scale = new Vector2DF(scale, scale);
            Back.Scale = new Vector2DF(scale, scale);
        }

        public void SetText(string str)
        {
            Text = str;
            // Font must be set before calling this. The text is then centred on Position using the
            // measured size.
            Size = Font.CalcTextureSize(str, WritingDirection.Horizontal).To2DF();
            CenterPosition = Size / 2f;
        }
    }
}
