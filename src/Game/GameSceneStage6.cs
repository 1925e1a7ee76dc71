/*
 * Scripts stage 6's waterfall. Every frame OnUpdating advances the coroutine when not paused and
 * cycles the CenterPosition of each Decoration with Id "Fall". The coroutine stacks the falls
 * three grid rows apart, then waits until both players are near and no Enemy is close to the fall.
 * After that it walks the players up and plays a conversation chosen by Record.Current.HasThermos.
 * It then calls Goal and opens stage select, setting WaterPoured first if the thermos is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;

namespace Together.Game
{
    /// <summary>
    /// ステージ6専用のシーン
    /// </summary>
    sealed class GameSceneStage6 : GameScene
    {
        ////////////////////////////////////////////////////////////////////////////////
        // メンバ変数
        ////////////////////////////////////////////////////////////////////////////////

        IEnumerator<bool> Coroutine;

        /// <summary>
        /// Grows by 12 every frame, paused or not; only its value modulo 216 is used.
        /// </summary>
        int FallOffsetCount;

        ////////////////////////////////////////////////////////////////////////////////
        // コンストラクタ
        ////////////////////////////////////////////////////////////////////////////////
        public GameSceneStage6() : base()
        {
            Coroutine = CreateCoroutine();
        }


        protected override void OnUpdating()
        {
            base.OnUpdating();
            if (!IsPaused) Coroutine?.MoveNext();
            FallOffsetCount += 12;
            foreach (var f in GameObjects.OfType<Decoration>().Where(o => o.Id == "Fall"))
            {
                // For example, a count of 228 gives 228 % 216 = 12 and a centre Y of 96. Y steps
                // from 108 down to -96, then jumps back to 108.
                f.CenterPosition = new Vector2DF(108, 108 - FallOffsetCount % 216);
            }
        }

        IEnumerator<bool> CreateCoroutine()
        {
            // Read once at the first step, so the scenario prefix and the WaterPoured write below
            // use the same value.
            bool hasThermos = Record.Current.HasThermos;

            var scenarios = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json")
                .Where(kv => kv.Key.StartsWith(hasThermos ? "WaterfallWithBottle" : "WaterfallNoBottle")).OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();
            var pPopo = Players.First(p => p.Id == "Popo");
            var pLily = Players.First(p => p.Id == "Lily");

            //滝の位置を設定
            var fs = GameObjects.OfType<Decoration>().Where(f => f.Id == "Fall").ToArray();
            for(int i = 0; i < fs.Length; i++)
            {
                // Piece i goes to grid row 3i-3, giving rows -3, 0, 3 and so on.
                fs[i].Position = new Vector2DF(fs[i].Position.X, Consts.GridSize.Y * (i*3-3));
            }

            // The first piece's X is the reference for every distance check below.
            var fall = fs.First();

            // 射程外待機ループ
            while (pPopo.Position.X < fall.Position.X - Consts.GridSize.X * 10 ||
                pLily.Position.X < fall.Position.X - Consts.GridSize.X * 10 ||
                GameObjects.OfType<Enemy>().Any(e => e.Position.X >= fall.Position.X - 12 * Consts.GridSize.X))
                yield return false;

            // Reached only when both players are at most 10 grid columns left of the fall, or past
            // it, and no Enemy has X at or beyond 12 columns left of it.
            pPopo.ControllerType = PlayerControllerType.Script;
            pLily.ControllerType = PlayerControllerType.Script;
            pPopo.AutoRunTo(fall.Position.X - Consts.GridSize.X * 2, Direction.Right);
            pLily.AutoRunTo(fall.Position.X - Consts.GridSize.X * 3, Direction.Right);

            yield return false;

            while (pPopo.AutoRunning || pLily.AutoRunning)
                yield return false;

            {
                var conv = CreateConversationCoroutine(scenarios[0]);
                while (conv.MoveNext()) yield return false;
            }
            WorldLayer.IsUpdated = false;

            // WaterPoured is set only on the thermos path. Stage 7 creates no coroutine when both
            // HasThermos and WaterPoured are true.
            if (hasThermos) Record.Current.WaterPoured = true;
            Goal();
            var scene = new Menu.MenuScene();
            scene.AddLayer(new Menu.StageSelectLayer());
            Engine.ChangeSceneWithTransition(scene, Helper.Transition);

            yield return true;
        }
    }
}
