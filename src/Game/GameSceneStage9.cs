/*
 * Scripts the boss stage with a coroutine advanced once per unpaused frame. It plays the
 * BeforeBoss conversations and moves each player right by holding one input slot, then shakes the
 * camera. It drops in the boss and walls it in with two brick columns, then gives control to the
 * user until the boss's HP is zero or less. Afterwards it walks the players together, plays
 * AfterBoss groups 0 and 1, and switches to stage 10. The camera follows the script through
 * CenterCtrl, which ViewCenter reads on every query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;

namespace Together.Game
{
    /// <summary>
    /// ステージ9専用のシーン
    /// </summary>
    sealed class GameSceneStage9 : GameScene
    {
        ////////////////////////////////////////////////////////////////////////////////
        // メンバ変数
        ////////////////////////////////////////////////////////////////////////////////

        enum CenterCtrlEnum
        {
            /// <summary>
            /// 通常の中心位置
            /// </summary>
            Base,
            /// <summary>
            /// 小さく揺れる
            /// </summary>
            Shake,
            /// <summary>
            /// 特定の位置に固定
            /// </summary>
            Center,
        }

        IEnumerator<bool> Coroutine;

        /// <summary>
        /// Starts at Base, the default enum value, so the camera follows base.ViewCenter until the
        /// script changes it; it is never set back to Base.
        /// </summary>
        CenterCtrlEnum CenterCtrl;

        /// <summary>
        /// Advanced on each ViewCenter query while shaking, and never reset between the two shake
        /// phases.
        /// </summary>
        int Count;

        ////////////////////////////////////////////////////////////////////////////////
        // コンストラクタ
        ////////////////////////////////////////////////////////////////////////////////
        public GameSceneStage9() : base()
        {
            Coroutine = CreateCoroutine();
        }

        protected override void OnUpdating()
        {
            base.OnUpdating();
            if (!IsPaused) Coroutine?.MoveNext();
        }

        /// <summary>
        /// Evaluated on every read, so Count advances per query rather than per frame.
        /// </summary>
        public override Vector2DF ViewCenter => GetViewCenter();

        IEnumerator<bool> CreateCoroutine()
        {
            // Both parameter sets are read at the first step; a missing "Boss" or "Brick" key
            // throws from the dictionary indexer.
            var bossParam = Resource.LoadJson<Dictionary<string, EnemyParameter>>(@"Data\Enemy.json")["Boss"];
            var brickParam = Resource.LoadJson<Dictionary<string, BlockParameter>>(@"Data\Block.json")["Brick"];
            var scenarios = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json")
                .Where(kv => kv.Key.StartsWith("BeforeBoss")).OrderBy(kv => kv.Key).Select(kv=>kv.Value).ToArray();
            var pPopo = Players.First(p => p.Id == "Popo");
            var pLily = Players.First(p => p.Id == "Lily");
            // Both players stay under script control while the PlayerControllers entries below set
            // their inputs.
            pPopo.ControllerType = PlayerControllerType.Script;
            pLily.ControllerType = PlayerControllerType.Script;

            {
                // 会話
                var conv = CreateConversationCoroutine(scenarios[0]);
                while (conv.MoveNext()) yield return false;
            }

            // ポポイを右へ軽く動かす
            PlayerControllers["Popo"] = new Input(
                InputState.Free, InputState.Free, InputState.Free, InputState.Push, InputState.Free, InputState.Free, InputState.Free);
            while (pPopo.Position.X < Consts.GridSize.X * 22) yield return false;
            // Once Popo passes grid column 22, all seven slots are set back to Free to stop the
            // move.
            PlayerControllers["Popo"] = new Input(
                InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);

            {
                var conv = CreateConversationCoroutine(scenarios[1]);
                while (conv.MoveNext()) yield return false;
            }
            Resource.PlaySe(@"SE\BossKilled.ogg");

            // リリィを右へ軽く動かす
            PlayerControllers["Lily"] = new Input(
                InputState.Free, InputState.Free, InputState.Free, InputState.Push, InputState.Free, InputState.Free, InputState.Free);
            while (pLily.Position.X < Consts.GridSize.X * 20) yield return false;
            // The same stop for Lily, at grid column 20.
            PlayerControllers["Lily"] = new Input(
                InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);

            // ちょっと待つ 普通にWaitを使えばいいけど書きたかったので
            for (int i = 0; i < 20; i++) yield return false;

            // カメラ振動開始
            CenterCtrl = CenterCtrlEnum.Shake;
            // One step after switching to Shake, then 90 more before the boss appears.
            yield return false;

            // ちょっと待つ2
            for (int i = 0; i < 90; i++) yield return false;

            // ボスが落ちてくる
            Resource.PlaySe(@"SE\BossDamaged1.ogg");
            var boss = new Boss(bossParam);
            // The boss spawns at grid (34, 3); the loop below waits until its X is left of column
            // 26.
            boss.Position = new Vector2DF(34, 3) * Consts.GridSize.To2DF();
            AddGameObject(boss);
            while (boss.Position.X > 26 * Consts.GridSize.X) yield return false;
            // The boss stays frozen through the conversation and brick placement, and is unfrozen
            // only after the BGM change.
            boss.IsUpdated = false;
            // From here the camera X is fixed at 23.5 columns, for example 752 with a grid 32
            // wide.
            CenterCtrl = CenterCtrlEnum.Center;

            {
                var conv = CreateConversationCoroutine(scenarios[2]);
                while (conv.MoveNext()) yield return false;
            }

            // 地面にレンガ敷き詰め
            for (int i = 6; i >= 0; i--)
            {
                // Ten steps pass before each pair of bricks, placed at columns 14 and 32 from row
                // 6 down to row 0: seven per column over 70 steps.
                for (int j = 0; j < 10; j++) yield return false;
                var b = new Block(ObjectAtlas, "Brick", "", brickParam);
                b.Position = new Vector2DF(14, i) * Consts.GridSize.To2DF();
                AddGameObject(b);
                b = new Block(ObjectAtlas, "Brick", "", brickParam);
                b.Position = new Vector2DF(32, i) * Consts.GridSize.To2DF();
                AddGameObject(b);
            }

            // BGM変更
            Resource.ChangeBgm(@"BGM\Boss.ogg");

            // 主権渡与
            pPopo.ControllerType = PlayerControllerType.User;
            pLily.ControllerType = PlayerControllerType.User;
            // User control and boss updates resume together; the loop below ends when HP is zero
            // or less.
            boss.IsUpdated = true;

            // ボス討伐待機
            while (boss.HP > 0)
                yield return false;
            // Control goes back to the script as soon as the HP check fails.
            pPopo.ControllerType = PlayerControllerType.Script;
            pLily.ControllerType = PlayerControllerType.Script;

            // ちょっと待つ3
            for (int i = 0; i < 150; i++) yield return false;

            // The scenarios variable now holds the AfterBoss groups. Indices 0 and 1 are used
            // here, and 2 and 3 by the stage 10 scene.
            scenarios = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json")
                .Where(kv => kv.Key.StartsWith("AfterBoss")).OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();

            // Popo runs right to column 22 and Lily runs left to column 25; the loop below waits
            // until neither is auto-running.
            pPopo.AutoRunTo(Consts.GridSize.X * 22, Direction.Right);
            pLily.AutoRunTo(Consts.GridSize.X * 25, Direction.Left);

            yield return false;

            //歩き終わるまで待つ
            while (pPopo.AutoRunning || pLily.AutoRunning)
                yield return false;

            // ちょっと待つ4
            for (int i = 0; i < 60; i++) yield return false;

            {
                var conv = CreateConversationCoroutine(scenarios[0]);
                while (conv.MoveNext()) yield return false;
            }
            Resource.PlaySe(@"SE\BossKilled.ogg");

            //カメラ振動
            CenterCtrl = CenterCtrlEnum.Shake;

            // ちょっと待つ5
            for (int i = 0; i < 30; i++) yield return false;

            {
                var conv = CreateConversationCoroutine(scenarios[1]);
                while (conv.MoveNext()) yield return false;
            }

            // Both players run toward X 0 during the last 10 steps before the scene switch.
            pPopo.AutoRunTo(0,Direction.Left);
            pLily.AutoRunTo(0,Direction.Left);

            // ちょっと待つ6
            for (int i = 0; i < 10; i++) yield return false;

            // シーン切り替え
            Engine.ChangeSceneWithTransition(GameScene.Create("10"), Helper.Transition);

            // Yielding true ends the script; the next MoveNext finishes the iterator and later
            // calls do nothing.
            yield return true;
        }

        private Vector2DF GetViewCenter()
        {
            switch (CenterCtrl)
            {
                case CenterCtrlEnum.Base:
                    return base.ViewCenter;

                case CenterCtrlEnum.Shake:
                    Count++;
                    // Count / 20 is integer division, so the cosine argument steps by 1 every 20
                    // queries. For example, Count 40 gives cos(2) ≈ -0.42, an offset of about -2,
                    // and 752 becomes 749 after truncation.
                    return new Vector2DF((int)(Consts.GridSize.X * 23.5f + Math.Cos(Count / 20) * 5), base.ViewCenter.Y);

                case CenterCtrlEnum.Center:
                    return new Vector2DF(Consts.GridSize.X * 23.5f, base.ViewCenter.Y);

                default:
                    // Reached only if CenterCtrl holds a value outside the three members.
                    throw new InvalidOperationException();
            }
        }
    }
}
