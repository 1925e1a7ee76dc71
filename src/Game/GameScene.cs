/*
 * Runs one playable stage. Create picks a scene type from the stage id. OnStartUpdating then loads
 * the stage parameters, converts the stage bitmap into a grid of cell strings, and turns each cell
 * into a game object on one world layer; that layer also holds the backgrounds, the camera and the
 * conversation frame. Every frame, OnUpdating advances the conversation and the goal and title
 * coroutines, opens a pause layer on request, and triggers game over once any player is wasted.
 * When both players reach the goal, the goal coroutine takes control of them through
 * PlayerControllers, and Goal then records progress and opens stage selection. The Terminating
 * flag, set by the goal sequence and by GameOver, stops pause and game over from firing after the
 * stage has ended.
 */
using sollavex.Altseed;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Together.Menu;

namespace Together.Game
{
    class GameScene : asd.Scene
    {
        /// <summary>
        /// Filled by CreateObjects with exactly two players, each the other's Partner. ViewCenter,
        /// the wasted check and the goal check all assume it is set.
        /// </summary>
        protected Player[] Players;

        /// <summary>
        /// Both are stepped once per frame by OnUpdating and yield false while running. The title
        /// coroutine yields true on its last step, while the goal coroutine ends by calling Goal.
        /// </summary>
        IEnumerator<bool> TitleCoroutine;
        IEnumerator<bool> GoalCoroutine;
        private asd.Vector2DF[] PlayersInitialPosition;
        /// <summary>
        /// Scripted inputs keyed by player Id. A player reads its entry only while its
        /// ControllerType is Script. Both entries start with every slot Free.
        /// </summary>
        public Dictionary<string, Input> PlayerControllers;
        /// <summary>
        /// Set when the stage ends by clear or by game over. It blocks opening the pause menu,
        /// resuming updates and a second GameOver.
        /// </summary>
        public bool Terminating;

        public StageParameter Parameter { get; private set; }
        public string Id { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public TextureAtlas ObjectAtlas { get; private set; }
        public TextureAtlas PlayerAtlas { get; private set; }
        public TextureAtlas EffectAtlas { get; private set; }
        public TextureAtlas BulletAtlas { get; private set; }
        protected asd.Layer2D WorldLayer { get; private set; }
        public HashSet<Object> GameObjects { get; private set; }
        /// <summary>
        /// X is the average of the players' X positions and Y is fixed at half the window height;
        /// players at X 100 and 300 give X 200. It needs Players, so it only works after
        /// CreateObjects.
        /// </summary>
        public virtual asd.Vector2DF ViewCenter => new asd.Vector2DF(Players.Average(p => p.Position.X), asd.Engine.WindowSize.Y / 2);

        /// <summary>
        /// False when no pause layer exists. It also turns false as soon as the pause layer stops
        /// being alive, even before PauseLayer is reset.
        /// </summary>
        public bool IsPaused => PauseLayer?.IsAlive ?? false;
        protected PauseLayer PauseLayer { get; private set; }

        public Conversation Conversation {
            get;
            private set;
        }

        protected GameScene() { }

        /// <summary>
        /// Stage ids must be numeric strings, because Initialize and Goal pass them to int.Parse.
        /// Ids without a dedicated subclass fall back to the plain GameScene.
        /// </summary>
        public static GameScene Create(string id)
        {
            GameScene scene;
            switch (id)
            {
                case "1":
                    scene = new GameSceneStage1();
                    break;
                case "2":
                    scene = new GameSceneStage2();
                    break;
                case "6":
                    scene = new GameSceneStage6();
                    break;
                case "7":
                    scene = new GameSceneStage7();
                    break;
                case "9":
                    scene = new GameSceneStage9();
                    break;
                case "10":
                    scene = new GameSceneStage10();
                    break;
                default:
                    scene = new GameScene();
                    break;
            }
            // Id is assigned after the constructor runs. Initialize reads it only from
            // OnStartUpdating, so it is set by then.
            scene.Id = id;
            return scene;
        }

        protected override void OnStartUpdating()
        {
            // Initialize must run first, because the BGM change reads Parameter.
            Initialize(this.Id);
            Resource.ChangeBgm(Parameter.Bgm);
            Record.Current.LastTry = Id;
        }

        private void Initialize(string id)
        {
            // The id must be a key of Stage.json, or the indexer throws KeyNotFoundException.
            Parameter = Resource.LoadJson<Dictionary<string, StageParameter>>(@"Data\Stage.json")[id];

            LoadAtlas();

            // The keys must equal the player Ids, because scripted players look up their input by
            // Id.
            PlayerControllers = new Dictionary<string, Input>
            {
                {"Popo",new Input(InputState.Free,InputState.Free,InputState.Free,InputState.Free,InputState.Free,InputState.Free,InputState.Free)},
                {"Lily",new Input(InputState.Free,InputState.Free,InputState.Free,InputState.Free,InputState.Free,InputState.Free,InputState.Free)},
            };

            WorldLayer = new asd.Layer2D();
            CreateBackgroundObjects();

            var array = LoadStage();
            CreateObjects(array);

            // The camera is centred after CreateObjects because ViewCenter averages the player
            // positions.
            var camera = new Camera();
            WorldLayer.AddObject(camera);
            camera.OverrideCenter(ViewCenter);

            Conversation = new Conversation();
            WorldLayer.AddObject(Conversation.Frame);

            AddLayer(WorldLayer);


            // HP indicators appear only on stages above 2. Any id that reaches this line must
            // parse as an int, or int.Parse throws.
            if (int.Parse(id) > 2)
            {
                foreach (Character character in GameObjects.OfType<Character>())
                {
                    character.AttachHPIndicator();
                }
            }

            // The coroutine bodies do not run until their first MoveNext in OnUpdating, after the
            // world layer is in place.
            TitleCoroutine = CreateTitleCoroutine();
            GoalCoroutine = CreateGoalCoroutine();
        }

        private void CreateBackgroundObjects()
        {
            var backgroundParameters = Resource.LoadJson<Dictionary<string, BackgroundParameter[]>>(@"Data\Background.json")[Parameter.Background];
            // Each background entry gets two objects that share one priority, passing 0 and 1 as
            // the third argument. The first entry uses -10000, the second -10001, and so on.
            int priority = -10000;
            foreach (var parameter in backgroundParameters)
            {
                WorldLayer.AddObject(new BackgroundObject(parameter.Texture, parameter.Speed, 0, priority));
                WorldLayer.AddObject(new BackgroundObject(parameter.Texture, parameter.Speed, 1, priority));
                priority--;
            }
        }

        private string[,] LoadStage()
        {
            // Keys are hex colour strings, and 0xff000000 is added so they match pixels read with
            // the top byte set; key "00FF00" becomes 0xFF00FF00. Two keys that parse to the same
            // value make ToDictionary throw.
            var dict = Parameter.PixelDictionary.ToDictionary(kv => 0xff000000 + uint.Parse(kv.Key, NumberStyles.HexNumber), kv => kv.Value);
            using var stream = Resource.LoadAsStream(Parameter.Bitmap);
            using var bitmap = new Bitmap(stream);
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Size.Width, bitmap.Size.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            // A negative stride marks a bottom-up bitmap, whose first row is not at Scan0.
            // Rejecting it lets the copy read Width*Height ints straight from Scan0, since 32-bit
            // rows are exactly 4*Width bytes.
            if (data.Stride < 0) throw new InvalidDataException();
            var backBuf = new int[data.Width * data.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, backBuf, 0, backBuf.Length);
            Height = data.Height;
            Width = data.Width;
            bitmap.UnlockBits(data);

            var parsedStage = new string[Height, Width];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    parsedStage[y, x] = dict[(uint)backBuf[y * Width + x]];
            return parsedStage;
        }

        private void LoadAtlas()
        {
            ObjectAtlas = new TextureAtlas(Parameter.Atlas);
            PlayerAtlas = new TextureAtlas(@"Texture\Player");
            EffectAtlas = new TextureAtlas(@"Texture\Effect");
            BulletAtlas = new TextureAtlas(@"Texture\Bullet");
        }

        private void CreateObjects(string[,] array)
        {
            GameObjects = new HashSet<Object>();
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    var obj = Object.Create(this, array, x, y);
                    if (obj != null) AddGameObject(obj);
                }
            }
            // The order of Players follows the set's enumeration, not the grid position. Any
            // player count other than two aborts loading with ApplicationException.
            Players = GameObjects.OfType<Player>().ToArray();
            if (Players.Length != 2)
            {
                throw new ApplicationException();
            }
            Players[0].Partner = Players[1];
            Players[1].Partner = Players[0];
            // Both players start under user control. The goal sequence and the wasted check later
            // switch them to Script.
            Players[0].ControllerType = PlayerControllerType.User;
            Players[1].ControllerType = PlayerControllerType.User;
        }

        public void AddGameObject(Object obj)
        {
            // Objects must be added here so the layer and GameObjects stay in step;
            // Object.OnDispose removes the object from the set again.
            WorldLayer.AddObject(obj);
            GameObjects.Add(obj);
        }

        /// <summary>
        /// Returns the first object whose rectangle from Position to Position+Size contains pos, as
        /// judged by IsInner, or null if none does. The scan is linear over all objects. Where
        /// objects overlap, the set's enumeration order decides which one is found.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Object GetObject(asd.Vector2DF pos) => GameObjects.FirstOrDefault(b => pos.IsInner(b.Position, b.Position + b.Size.To2DF()));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Object GetObject(asd.Vector2DF pos, asd.Vector2DF offset) => GetObject(pos + offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Object GetObject(asd.Vector2DF pos, float x, float y) => GetObject(pos + new asd.Vector2DF(x, y));

        /// <summary>
        /// Same rectangle test, but limited to objects of type T, so an overlapping object of
        /// another type cannot hide a T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetObject<T>(asd.Vector2DF pos) where T : Object => GameObjects.OfType<T>().FirstOrDefault(b => pos.IsInner(b.Position, b.Position + b.Size.To2DF()));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetObject<T>(asd.Vector2DF pos, asd.Vector2DF offset) where T : Object => GetObject<T>(pos + offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetObject<T>(asd.Vector2DF pos, float x, float y) where T : Object => GetObject<T>(pos + new asd.Vector2DF(x, y));


        protected override void OnUpdating()
        {
            // Both coroutines are stepped every frame, even after they finish. MoveNext on a
            // finished iterator just returns false.
            Conversation.OnUpdate();
            GoalCoroutine.MoveNext();
            TitleCoroutine.MoveNext();

            // Only Popo's controls open the pause menu, and only on a release while no pause layer
            // exists; stage 1 gets the tutorial variant. Freezing WorldLayer and Conversation
            // halts play while this scene keeps updating.
            if (Input.Popo.Pause == InputState.Release && PauseLayer == null && !Terminating)
            {
                var isTutorial = (Id == "1");
                PauseLayer = new PauseLayer(isTutorial);
                AddLayer(PauseLayer);
                WorldLayer.IsUpdated = false;
                Conversation.IsUpdated = false;
                Resource.PlaySe(@"SE\Pause.ogg");
            }

            // When the pause layer has died (or never existed), updates are resumed, unless the
            // stage is ending, as game over stops them. PauseLayer is reset to null so the next
            // release can open a new one.
            if (!IsPaused && !Terminating)
            {
                WorldLayer.IsUpdated = true;
                Conversation.IsUpdated = true;
                PauseLayer = null;
            }

            // This check runs every frame while a player stays wasted. The Terminating guard in
            // GameOver makes it act only once.
            if (Players.Any(p => p.IsWasted))
            {
                GameOver();
            }
        }

        protected IEnumerator<bool> CreateTitleCoroutine()
        {
            // A stage without a title ends the coroutine at once, so nothing is shown.
            if (Parameter.Title == null) yield break;
            var view = new asd.Layer2D();
            AddLayer(view);

            var back = new asd.TextureObject2D() { Texture = Resource.InterfaceTextureAtlas.Texture, Src = Resource.InterfaceTextureAtlas["StageTitle"], Position = asd.Engine.WindowSize.To2DF() / 2 };
            back.DrawingPriority = 99999;
            back.CenterPosition = back.Src.Size / 2;
            view.AddObject(back);

            var title = new asd.TextObject2D { Font = asd.Engine.Graphics.CreateFont(@"Font\Button.aff"), Position = asd.Engine.WindowSize.To2DF() / 2, Text = Parameter.Title };
            title.DrawingPriority = 100000;
            title.Color = Consts.HeaderColor;
            title.SetCenterPositionCenter();
            view.AddObject(title);

            // The layer and its objects are added on the first step, and the fade-in starts on the
            // next. The whole sequence takes 1 + 30 + 100 + 61 = 192 steps before it yields true.
            yield return false;

            // Fades in over 30 frames in integer steps. Alpha goes 0, 8, 17 and so on, and stops
            // at 255*29/30 = 246, the value held through the 100-frame pause below.
            for (int i = 0; i < 30; i++)
            {
                back.SetAlpha(255 * i / 30);
                title.SetAlpha(255 * i / 30);
                yield return false;
            }

            for (int i = 0; i < 100; i++)
            {
                yield return false;
            }

            // Fades out over 61 frames, because i runs to 60 inclusive. Alpha starts at 255 and
            // reaches exactly 0 on the last step, just before the layer is disposed.
            for (int i = 0; i <= 60; i++)
            {
                back.SetAlpha(255 - 255 * i / 60);
                title.SetAlpha(255 - 255 * i / 60);
                yield return false;
            }

            view.Dispose();
            yield return true;
        }

        protected IEnumerator<bool> CreateConversationCoroutine(Scenario[] array)
        {
            // While IsTalking is set, players under user control receive an all-Free input, so
            // they stand still during the dialogue.
            Conversation.IsTalking = true;
            var queue = new Queue<Scenario>(array);
            while (queue.Count > 0)
            {
                var scenario = queue.Dequeue();
                // The frame is placed at the first Character whose Id equals the Teller. First
                // throws InvalidOperationException if the stage has no such character.
                Conversation.SetPosition(GameObjects.OfType<Character>().First(c => c.Id == scenario.Teller));
                Conversation.SetText(scenario.Content);
                while (true)
                {
                    // A Jump release on the menu controls first reveals the rest of a partly shown
                    // line, and once the line is complete it moves on to the next line. No input
                    // is accepted while paused.
                    if (!IsPaused && Input.Menu.Jump == InputState.Release)
                    {
                        if (Conversation.AllRevealed)
                        {
                            break;
                        }
                        else
                        {
                            Conversation.AllReveal();
                        }
                    }
                    yield return false;
                }

                // Yielding once more makes the next line's input loop start on a new frame.
                // Without it, the loop would see this frame's Jump release again and reveal the
                // next line instantly.
                yield return false;
            }
            Conversation.IsTalking = false;
            yield return true;
        }

        protected IEnumerator<bool> CreateGoalCoroutine()
        {
            // The first step returns without doing any work, so the goal is looked up on the
            // second call.
            yield return false;
            // A stage without a goal ends this coroutine. SingleOrDefault throws if more than one
            // Goal exists.
            var goal = GameObjects.OfType<Goal>().SingleOrDefault();
            if (goal == null) yield break;
            // The zone reaches 70 units either side of the goal's position and runs from 100 above
            // it to 10 below; a goal at (500, 300) gives (430, 200) to (570, 310). Both corners of
            // every player's box must lie inside it.
            asd.Vector2DF p0 = goal.Position - new asd.Vector2DF(70, 100), p1 = goal.Position + new asd.Vector2DF(70, 10);
            while (!(Players.All(p => p.Position.IsInner(p0, p1) && (p.Position + p.Size.To2DF()).IsInner(p0, p1))))
            {
                yield return false;
            }
            Resource.StopBgm();
            Resource.PlaySe(@"SE\Clear.ogg");
            foreach (Player player in Players)
            {
                player.ControllerType = PlayerControllerType.Script;
                // Each player walks toward its partner. The third Input slot is Left and the
                // fourth is Right, as the auto-run code reads them. Players at exactly the same X
                // keep their previous scripted input.
                if (player.Position.X > player.Partner.Position.X) PlayerControllers[player.Id] = new Input(InputState.Free, InputState.Free, InputState.Push, InputState.Free, InputState.Free, InputState.Free, InputState.Free);
                if (player.Position.X < player.Partner.Position.X) PlayerControllers[player.Id] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Push, InputState.Free, InputState.Free, InputState.Free);
                player.IsOnGoalCircle = true;
            }
            // This inward walk lasts a single frame before the inputs are replaced.
            yield return false;

            foreach (Player player in Players)
            {
                // Both players then get the same input, with only the fifth slot pushed, for the
                // whole wait below.
                PlayerControllers[player.Id] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Push, InputState.Free, InputState.Free);
            }
            var popo = Players.First(p => p.Id == "Popo");
            // The wait lasts three times Popo's jump duration in frames, so a duration of 30 gives
            // 90 frames. First throws if no player has the Id Popo.
            for (int i = 0; i < popo.Parameter.Jump.Duration * 3f; i++)
                yield return false;

            // Terminating is set before Goal runs, so the pause key and GameOver are ignored
            // during the scene transition.
            Terminating = true;

            Goal();
        }

        public void Goal()
        {
            // Record.Current.Stages is indexed by the numeric stage id. The next stage is unlocked
            // only if it is still Locked, so Cleared is never downgraded.
            Record.Current.Stages[int.Parse(Id)] = StageState.Cleared;
            if (Parameter.Next != null && Record.Current.Stages[int.Parse(Parameter.Next)] == StageState.Locked)
                Record.Current.Stages[int.Parse(Parameter.Next)] = StageState.Available;
            // Clearing stage 4 also unlocks stages 5 and 6, under the same rule of raising only
            // Locked stages.
            if (Id == "4")
            {
                if (Record.Current.Stages[5] == StageState.Locked)
                    Record.Current.Stages[5] = StageState.Available;
                if (Record.Current.Stages[6] == StageState.Locked)
                    Record.Current.Stages[6] = StageState.Available;
            }

            Record.Current.Save();

            var menu = new MenuScene();
            menu.AddLayer(new StageSelectLayer());
            asd.Engine.ChangeSceneWithTransition(menu, Helper.GoalTransition, true);
        }

        protected void GameOver()
        {
            // Repeated calls, and calls after the goal sequence has set Terminating, do nothing.
            // Otherwise the world and the conversation are frozen and a game over layer is added.
            // Nothing here clears Terminating, so pausing stays disabled.
            if (Terminating) return;
            Resource.StopBgm();
            Resource.PlaySe(@"SE\Dead2.ogg");
            AddLayer(new GameoverLayer(false));
            WorldLayer.IsUpdated = false;
            Conversation.IsUpdated = false;
            Terminating = true;
        }
    }

    /// <summary>
    /// One line of dialogue read from JSON: Teller is matched against a Character Id, and Content
    /// is the text shown. Newtonsoft.Json fills the readonly fields through JsonProperty.
    /// </summary>
    class Scenario
    {
        [JsonProperty] public readonly string Teller;
        [JsonProperty] public readonly string Content;
    }
}
