/*
 * World-map stage select. Stage markers and route lines are loaded from Data\Map.json. Only routes
 * between unlocked stages become walkable, stored in both directions and keyed by compass
 * direction. Releasing an arrow key walks the cursor along the matching route one point per frame.
 * Jump starts the stage under the cursor, and Pause returns to record select. This layer creates
 * no buttons and does its own input handling without calling the base OnUpdating.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using asd;
using Newtonsoft.Json;
using Together.Game;

namespace Together.Menu
{
    sealed class StageSelectLayer : MenuLayerBase
    {
        public string Current { get; private set; }

        /// <summary>
        /// The keys are stage ids with the first character of the JSON key removed, for example
        /// "1".
        /// </summary>
        readonly ReadOnlyDictionary<string, Vector2DF> Positions;
        /// <summary>
        /// Each open route is stored twice, with the reverse direction holding the points in
        /// reverse order.
        /// </summary>
        readonly ReadOnlyDictionary<(string source, string destination), Vector2DF[]> Routes;
        /// <summary>
        /// The direction key is 0 for right, 1 for down, 2 for left and 3 for up, the same order as
        /// Inputs.
        /// </summary>
        readonly ReadOnlyDictionary<(string stage, int key), string> Connections;
        private InputState[] Inputs;
        private StageCursor Cursor;
        /// <summary>
        /// This is the index of the next route point while the cursor is moving, and null when it
        /// is idle.
        /// </summary>
        private int? MovingCursor;
        private string MovingSrc;
        private string MovingDst;

        class MapParameter
        {
            [JsonProperty]
            public readonly ReadOnlyDictionary<string, Vector2DF[]> Routes;
            [JsonProperty]
            public readonly ReadOnlyDictionary<string, Vector2DF> Stages;
        }

        sealed class StageCursor : TextureObject2D
        {
            int Count = 0;
            public StageCursor()
            {
                this.Texture = Resource.InterfaceTextureAtlas.Texture;
                this.CenterPosition = new Vector2DF(36, 60);
                // Calling this here sets Src before the first frame. The image then alternates
                // between Cursor_0 and Cursor_1 every 20 frames.
                this.OnUpdate();
            }
            protected override void OnUpdate()
            {
                this.Src = Resource.InterfaceTextureAtlas[$"Cursor_{Count++ / 20 % 2}"];
            }
        }

        public StageSelectLayer()
        {
            Inputs = new InputState[4];

            var font = Engine.Graphics.CreateFont("Font\\Button.aff");
            // LastTry must be a key in Positions, or placing the cursor throws.
            this.Current = Record.Current.LastTry;

            var json = Resource.LoadJson<MapParameter>("Data\\Map.json");
            this.Positions = new ReadOnlyDictionary<string, Vector2DF>(json.Stages.ToDictionary(m => m.Key.Substring(1), m => m.Value));
            foreach (var item in this.Positions)
            {
                // The atlas region name is "Stage" followed by the name of the record's state for
                // that stage.
                var state = Record.Current.Stages[int.Parse(item.Key)].ToString();
                var stage = new TextureObject2D()
                {
                    Texture = Resource.InterfaceTextureAtlas.Texture,
                    Src = Resource.InterfaceTextureAtlas[$"Stage{state}"],
                    Position = item.Value,
                    DrawingPriority = 100
                };
                stage.CenterPosition = stage.Src.Size / 2f;
                this.AddObject(stage);
            }
            var routes = new Dictionary<(string, string), Vector2DF[]>();
            var connections = new Dictionary<(string stage, int key), string>();
            foreach (var item in json.Routes)
            {
                // The first character is dropped and the rest split on '-', so the two parts are
                // the endpoint stage ids.
                var movePair = item.Key.Substring(1).Split('-');
                // Routes touching a locked stage are left out, so the cursor can never reach
                // locked stages.
                if (Record.Current.Stages[int.Parse(movePair[0])] != StageState.Locked && Record.Current.Stages[int.Parse(movePair[1])] != StageState.Locked)
                {
                    routes.Add((movePair[0], movePair[1]), item.Value);
                    routes.Add((movePair[1], movePair[0]), item.Value.Reverse().ToArray());
                    var dir = this.Positions[movePair[1]] - this.Positions[movePair[0]];
                    // This snaps the route's angle to the nearest axis. For example, 0 degrees
                    // gives 405 / 90 = 4, and 4 % 4 = 0 (right). 90 gives 495 / 90 = 5, which is 1
                    // (down). -90 gives 315 / 90 = 3 (up). 180 gives 6 % 4 = 2 (left).
                    var key = ((int)(dir.Degree + 360 + 45) / 90) % 4;
                    // Dictionary.Add throws if two open routes from one stage snap to the same
                    // direction.
                    connections.Add((movePair[0], key), movePair[1]);
                    dir = this.Positions[movePair[0]] - this.Positions[movePair[1]];
                    key = ((int)(dir.Degree + 360 + 45) / 90) % 4;
                    connections.Add((movePair[1], key), movePair[0]);
                }
            }
            this.Routes = new ReadOnlyDictionary<(string source, string destination), Vector2DF[]>(routes);
            this.Connections = new ReadOnlyDictionary<(string stage, int key), string>(connections);

            this.Cursor = new StageCursor()
            {
                Position = Positions[Current],
                TextureFilterType = TextureFilterType.Linear,
                DrawingPriority = 1000
            };
            this.AddObject(this.Cursor);

            // Every route is drawn, locked ones included, as line segments between consecutive
            // points.
            foreach (var item in json.Routes)
            {
                foreach (var line in item.Value.Zip(item.Value.Skip(1), (s, d) => new LineShape { StartingPosition = s, EndingPosition = d, Thickness = 5 }))
                {
                    var geo = new GeometryObject2D()
                    {
                        Shape = line,
                        Color = Consts.HeaderColor
                    };
                    this.AddObject(geo);
                }
            }
            this.SetHeader("StageSelect", font);

            var hint = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["MenuHint"],
                Position = new Vector2DF(20, 20)
            };
            this.AddObject(hint);
        }

        protected override void OnUpdating()
        {
            this.Inputs[0] = Input.Menu.Right;
            this.Inputs[1] = Input.Menu.Down;
            this.Inputs[2] = Input.Menu.Left;
            this.Inputs[3] = Input.Menu.Up;

            for (int i = 0; i < this.Inputs.Length; i++)
            {
                // A move starts only when the cursor is idle. Once MovingCursor is set, later
                // directions in the same frame are skipped, so the lowest index wins.
                if (!this.MovingCursor.HasValue && this.Inputs[i] == InputState.Release && this.Connections.ContainsKey((this.Current, i)))
                {
                    this.MovingSrc = this.Current;
                    this.MovingDst = this.Connections[(this.Current, i)];
                    this.MovingCursor = 0;
                }
            }
            // Pause is checked even while the cursor is moving.
            if (Input.Menu.Pause == InputState.Release && this.CanControl)
            {
                this.Cancel();
            }

            if (this.MovingCursor.HasValue)
            {
                var route = this.Routes[(this.MovingSrc, this.MovingDst)];
                // The cursor visits one route point per frame. The frame after the last point,
                // Current switches to the destination. Jump is ignored for the whole move because
                // of the else branch.
                if (this.MovingCursor < route.Length)
                {
                    this.Cursor.Position = route[this.MovingCursor.Value];
                    this.MovingCursor = this.MovingCursor + 1;
                }
                else
                {
                    this.MovingCursor = null;
                    this.Current = MovingDst;
                }
            }
            else if (Input.Menu.Jump == InputState.Release && this.CanControl)
            {
                this.CanControl = false;
                // Input is turned off so the stage is not started twice.
                Engine.ChangeSceneWithTransition(GameScene.Create(Current), Helper.Transition, true);
                Resource.PlaySe("SE\\OK_02.ogg");
            }
        }

        /// <summary>
        /// This plays its own cancel sound because the base OnUpdating, which plays it for other
        /// menus, is not called here.
        /// </summary>
        protected override void Cancel()
        {
            this.Scene.AddLayer(new RecordSelectLayer());
            this.CanControl = false;
            this.Dispose();
            Resource.PlaySe("SE\\Cancel.ogg");
        }
    }
}
