/*
 * Shared base for the vertical button menus. CreateButtons fills Buttons and hovers the first one.
 * OnUpdating then reads menu input each frame while CanControl is set. Up and Down move Selected
 * only while Jump is free. Pressing Jump shows the Click state, releasing it calls OnClicked, and
 * releasing Pause calls Cancel. Subclasses must call CreateButtons before the first update, since
 * OnUpdating indexes Buttons[Selected].
 */
using System.Collections.Generic;
using System.Linq;
using asd;
using Together.Game;

namespace Together.Menu
{
    abstract class MenuLayerBase : Layer2D
    {
        protected SelectableTextObject[] Buttons;
        protected TextObject2D Header;
        private float IndicatorWidth;
        /// <summary>
        /// Subclasses clear this when handing control to another layer or disposing, so one release
        /// cannot trigger twice.
        /// </summary>
        protected bool CanControl = true;
        protected int Selected = 0;

        protected virtual void Cancel()
        {

        }

        protected override void OnUpdating()
        {
            if (CanControl)
            {
                var state = Input.Menu.Jump;

                // The cursor moves only when Jump is not held, so the highlighted button cannot
                // change during a press.
                if (state == InputState.Free) // 自由
                {
                    this.MoveSelected();
                    this.OnEnterFree();
                }
                else if (Buttons[this.Selected].IsClickable)
                {
                    if (state == InputState.Push) // 押されている
                    {
                        Buttons[this.Selected].State = SelectableTextState.Click;
                    }
                    else if (state == InputState.Release) // クリックされた
                    {
                        // The button returns to Free before OnClicked, so a subclass that keeps
                        // the layer open must restore the Hover look itself.
                        Buttons[this.Selected].State = SelectableTextState.Free;
                        this.OnClicked();
                        Resource.PlaySe("SE\\OK_02.ogg");
                    }
                }

                // This check runs whatever the Jump state is. The base Cancel is empty, so the
                // sound plays even in menus that do not override it.
                if (Input.Menu.Pause == InputState.Release)
                {
                    this.Cancel();
                    Resource.PlaySe("SE\\Cancel.ogg");
                }
            }
        }

        protected void SetHeader(string layerName, Font font)
        {
            var p = new Vector2DF(Engine.WindowSize.X / 2, 100);
            var deco = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["StageTitle"],
                Position = p
            };
            deco.CenterPosition = deco.Src.Size / 2f;
            this.AddObject(deco);

            this.Header = new TextObject2D()
            {
                Font = font,
                Color = Consts.HeaderColor,
                Position = p,
                Text = Resource.Text(layerName, "Header")
            };
            this.Header.SetCenterPositionCenter();
            this.AddObject(this.Header);
        }

        protected void CreateButtons(string layerName, Font font, Vector2DF origin, Vector2DF offset, params string[] texts)
        {
            this.Buttons = new SelectableTextObject[texts.Length];
            for (int f = 0; f < texts.Length; f++)
            {
                SelectableTextObject button = new SelectableTextObject();
                button.Font = font;
                button.State = SelectableTextState.Free;
                // For example, with origin (640, 360) and offset (0, 100), button 2 lands at (640,
                // 560).
                button.Position = origin + offset * f;
                button.SetText(Resource.Text(layerName, texts[f]));
                this.AddObject(button);
                this.Buttons[f] = button;
            }
            // This matches the initial Selected of 0. Passing no texts makes this index throw.
            this.Buttons[0].State = SelectableTextState.Hover;
            // This records the width of the widest button.
            this.IndicatorWidth = Buttons.Max(b => b.Size.X);
        }

        protected IEnumerator<bool> MakeFadeCoroutine(bool fadein = true)
        {
            // The fade runs over 30 frames, and each button starts 30 alpha units after the one
            // before it. With 3 buttons, step = (255 + 90) / 30 = 11. In the last frame, button 2
            // gets 29 * 11 - 60 = 259, which is clamped to 255, so every button finishes opaque.
            int step = (255 + 30 * this.Buttons.Length) / 30;

            for (int i = 0; i < 30; i++)
            {
                for (int f = 0; f < this.Buttons.Length; f++)
                {
                    var progress = (byte)MathHelper.Clamp(i * step - f * 30, 255, 0);
                    this.Buttons[f].SetAlpha(fadein ? progress : 255 - progress);
                }

                if (this.Header != null)
                {
                    // The header has no stagger, so it reaches full alpha first.
                    var progress = (byte)MathHelper.Clamp(i * step, 255, 0);
                    this.Header.SetAlpha(fadein ? progress : 255 - progress);
                }

                // The coroutine yields false for each of the 30 fade frames and true once after
                // the fade completes.
                yield return false;
            }

            // A fade-out ends by disposing the layer. Input is re-enabled in both directions.
            if (!fadein)
            {
                this.Dispose();
            }

            CanControl = true;
            yield return true;
        }

        /// <summary>
        /// The cursor moves on key release and stops at either end without wrapping. If Down and Up
        /// are released in the same frame, both are applied.
        /// </summary>
        private void MoveSelected()
        {
            if (Input.Menu.Down == InputState.Release) // ↓
            {
                if (this.Selected < this.Buttons.Length - 1)
                {
                    this.Buttons[this.Selected].State = SelectableTextState.Free;
                    this.Selected++;
                    this.Buttons[this.Selected].State = SelectableTextState.Hover;
                    Resource.PlaySe("SE\\CursorMove.ogg");
                }
            }

            if (Input.Menu.Up == InputState.Release) // ↑
            {
                if (this.Selected > 0)
                {
                    this.Buttons[this.Selected].State = SelectableTextState.Free;
                    this.Selected--;
                    this.Buttons[this.Selected].State = SelectableTextState.Hover;
                    Resource.PlaySe("SE\\CursorMove.ogg");
                }
            }
        }

        protected virtual void OnEnterFree()
        {

        }

        protected virtual void OnClicked()
        {

        }
    }
}
