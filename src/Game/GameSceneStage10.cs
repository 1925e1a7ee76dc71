/*
 * Runs the post-boss ending. It hands both players to script control and plays the third and
 * fourth "AfterBoss" scenario groups in key order, with sounds and a run command between them. It
 * then freezes the world layer and switches to the staff roll. OnUpdating advances the coroutine
 * one step per unpaused frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using asd;
using Together.Game;

namespace Together.Game
{
    sealed class GameSceneStage10 : GameScene
    {
        IEnumerator<bool> Coroutine;

        public GameSceneStage10() : base()
        {
            Coroutine = CreateCoroutine();
        }

        protected override void OnUpdating()
        {
            base.OnUpdating();
            if (!IsPaused) Coroutine?.MoveNext();
        }

        IEnumerator<bool> CreateCoroutine()
        {
            var scenarios = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json")
                .Where(kv => kv.Key.StartsWith("AfterBoss")).OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();
            var pPopo = Players.First(p => p.Id == "Popo");
            var pLily = Players.First(p => p.Id == "Lily");
            pPopo.ControllerType = PlayerControllerType.Script;
            pLily.ControllerType = PlayerControllerType.Script;

            Resource.PlaySe(@"SE\BossKilled.ogg");
            {
                // Indices 2 and 3 are used because stage 9 plays AfterBoss groups 0 and 1 before
                // creating this scene.
                var conv = CreateConversationCoroutine(scenarios[2]);
                while (conv.MoveNext()) yield return false;
            }
            pPopo.AutoRunTo(pPopo.Position.X, Direction.Left);

            Resource.PlaySe(@"SE\BossKilled.ogg");
            {
                var conv = CreateConversationCoroutine(scenarios[3]);
                while (conv.MoveNext()) yield return false;
            }

            WorldLayer.IsUpdated = false;
            Engine.ChangeSceneWithTransition(new Menu.StaffRoll(), Helper.Transition);

            // Yielding true ends the script; the next MoveNext finishes the iterator and later
            // calls do nothing.
            yield return true;
        }
    }
}
