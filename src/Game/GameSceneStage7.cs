/*
 * Plays the first "BeforeDesert" scenario group under script control, then returns to the stage
 * select menu. If the current record has the thermos and WaterPoured set, no coroutine is created
 * and this scene adds no script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;

namespace Together.Game
{
    /// <summary>
    /// ステージ7専用のシーン
    /// </summary>
    sealed class GameSceneStage7 : GameScene
    {
        ////////////////////////////////////////////////////////////////////////////////
        // メンバ変数
        ////////////////////////////////////////////////////////////////////////////////

        IEnumerator<bool> Coroutine;

        ////////////////////////////////////////////////////////////////////////////////
        // コンストラクタ
        ////////////////////////////////////////////////////////////////////////////////
        public GameSceneStage7() : base()
        {
            // Leaving Coroutine null makes the Coroutine?.MoveNext call in OnUpdating do nothing.
            // Stage 6 sets WaterPoured only when the thermos was held.
            if (Record.Current.HasThermos && Record.Current.WaterPoured)
                return;
            Coroutine = CreateCoroutine();
        }

        protected override void OnUpdating()
        {
            base.OnUpdating();
            if (!IsPaused) Coroutine?.MoveNext();
        }

        IEnumerator<bool> CreateCoroutine()
        {
            // Groups are filtered by key prefix and sorted by key, so index 0 is the first
            // BeforeDesert entry in key order.
            var scenarios = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json")
                .Where(kv => kv.Key.StartsWith("BeforeDesert")).OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();
            var pPopo = Players.First(p => p.Id == "Popo");
            var pLily = Players.First(p => p.Id == "Lily");
            pPopo.ControllerType = PlayerControllerType.Script;
            pLily.ControllerType = PlayerControllerType.Script;

            {
                var conv = CreateConversationCoroutine(scenarios[0]);
                while (conv.MoveNext()) yield return false;
            }
            WorldLayer.IsUpdated = false;

            var scene = new Menu.MenuScene();
            scene.AddLayer(new Menu.StageSelectLayer());
            Engine.ChangeSceneWithTransition(scene, Helper.Transition);

            yield return true;
        }
    }
}
