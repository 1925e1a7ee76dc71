/*
 * Builds a scene of clickable text links that jump to the title, to any stage, or toggle save-data
 * flags. Links are laid out top to bottom in columns by threading one LinkSetup through AddLink
 * and NextColumn, and each Link checks hover and click in its own update. Save slot 0 is loaded
 * into Record.Current during construction, and OnUpdating rewrites the two toggle labels each
 * frame so they show the current flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using asd;
using Together.Game;

namespace Together
{
    internal sealed class DebugMenu : Scene
    {
        private Layer2D Layer;

        /// <summary>
        /// Layout state shared by successive AddLink calls; passed by ref so each call advances the
        /// same position.
        /// </summary>
        struct LinkSetup
        {
            public Font font;
            public Vector2DF pos;
        }

        public DebugMenu()
        {
            var setup = new LinkSetup();
            setup.font = Engine.Graphics.CreateDynamicFont(string.Empty, 30, new Color(255, 255, 255), 0, new Color());

            Layer = new Layer2D();
            AddLayer(Layer);

            setup.pos = new Vector2DF(100, 100);
            var stages = Resource.LoadJson<Dictionary<string, StageParameter>>("Data\\Stage.json");

            // Loaded before the links so the toggle labels below can read Record.Current; a fresh
            // Record stands in when slot 0 returns null.
            Record.Current = Record.Load(0) ?? new Record();

            AddLink("タイトル画面", () =>
            {
                Record.Current = null;
                var menu = new Menu.MenuScene();
                menu.AddLayer(new Menu.TitleLayer());
                Engine.ChangeScene(menu);
            }, ref setup);

            AddLink("タイトル画面", () =>
            {
                Record.Current = null;
                var menu = new Menu.MenuScene();
                menu.AddLayer(new Menu.TitleLayer());
                Engine.ChangeScene(menu);
            }, ref setup);

            NextColumn(ref setup);

            for (var i = 0; i < Consts.NumStage; ++i)
            {
                // Copied per iteration so each lambda captures its own stage id rather than the
                // shared loop variable.
                var stageId = i;
                // Stage.json needs one key per stage id from "0" up to NumStage-1; a missing key
                // throws here.
                var text = stages[stageId.ToString()].Title;
                if (i == 0) text = "テスト用";
                if (i == 1) text = "プロローグ";
                if (i == 10) text = "エピローグ";
                AddLink(text, () => Engine.ChangeScene(GameScene.Create(stageId.ToString())), ref setup);
            }
            NextColumn(ref setup);
            AddLink("ダミーセーブ生成", () =>
            {
                Record.Current = new Record();
                Record.Current.Save();
            }, ref setup);
            // The label prefix must stay unique, since OnUpdating finds this link with Single by
            // StartsWith.
            AddLink($"HasThermos:{Record.Current.HasThermos}", () =>
            {
                Record.Current.HasThermos = !Record.Current.HasThermos;
                Record.Current.Save();
            }, ref setup);
            AddLink($"WaterPoured{Record.Current.WaterPoured}", () =>
            {
                Record.Current.WaterPoured = !Record.Current.WaterPoured;
                Record.Current.Save();
            }, ref setup);
        }

        protected override void OnUpdating()
        {
            // Single throws if no link, or more than one, starts with the prefix.
            Layer.Objects.OfType<Link>().Single(l => l.Text.StartsWith("HasThermos")).Text = $"HasThermos:{Record.Current.HasThermos}";
            Layer.Objects.OfType<Link>().Single(l => l.Text.StartsWith("WaterPoured")).Text = $"WaterPoured:{Record.Current.WaterPoured}";

        }

        /// <summary>
        /// Places the link at the current position, then moves 50 pixels down: in a column starting
        /// at y 100, the third link lands at y 200.
        /// </summary>
        private void AddLink(string text, Action onclick, ref LinkSetup setup)
        {
            Layer.AddObject(new Link(setup.font, text, onclick, setup.pos));
            setup.pos += new Vector2DF(0, 50);
        }

        /// <summary>
        /// Moves 300 pixels right and back to the top row at y 100.
        /// </summary>
        private static void NextColumn(ref LinkSetup setup)
        {
            setup.pos = new Vector2DF(setup.pos.X + 300, 100);
        }

        private class Link : TextObject2D
        {
            private Action Click = null;

            public Link(Font font, string text, Action onclick, Vector2DF pos)
            {
                Font = font;
                Text = text;
                Click = onclick;
                Position = pos;
            }

            protected override void OnUpdate()
            {
                // The hover box spans the text's rendered size from Position; IsInner excludes its
                // edges.
                if (Engine.Mouse.Position.IsInner(Position, Position + Font.CalcTextureSize(Text, WritingDirection.Horizontal).To2DF()))
                {
                    // Push fires on the frame the button goes down, so holding it does not repeat
                    // the action.
                    if (Engine.Mouse.LeftButton.ButtonState == ButtonState.Push) Click?.Invoke();
                    Color = new Color(150, 255, 100);
                }
                else
                {
                    Color = new Color(255, 255, 255);
                }
            }
        }
    }
}
