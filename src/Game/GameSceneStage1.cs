/*
 * Plays a fully scripted prologue as one coroutine: OnUpdating advances it once per unpaused
 * update, and every yield return false is one frame. It loads the Prologue scenario arrays in key
 * order and puts both players under script control. It then alternates frame waits, AutoRunTo
 * moves, nested conversations and one-frame input overrides written to PlayerControllers. Waits on
 * AutoRunning and on the mushroom standing tie the script to what happens in the world. It ends by
 * saving the record and changing to a menu scene with a stage select layer.
 */
namespace Together.Game;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using sollavex.Altseed;
using asd;

internal sealed class GameSceneStage1 : GameScene {
    /// <summary>
    /// Created once, in the constructor; after the final yield return true, further MoveNext calls
    /// return false and do nothing.
    /// </summary>
    IEnumerator<bool> Coroutine;

    // ゲームシーンの現在のカメラ位置
    public override Vector2DF ViewCenter => new Vector2DF(Players.First(p => p.Id == "Popo").Position.X, Engine.WindowSize.Y / 2);

    /// <summary>
    /// Creating the iterator runs none of its body, so the scenario loading and player lookups in
    /// it happen on the first unpaused update, not here.
    /// </summary>
    public GameSceneStage1() {
        this.Coroutine = CreateCoroutine();
        Record.Current.LastTry = "2";
        Record.Current.Save();
    }

    protected override void OnUpdating() {
        base.OnUpdating();

        // While paused the script stays on its current frame, so every frame count in the
        // coroutine counts only unpaused updates.
        if (!this.IsPaused) this.Coroutine.MoveNext();
    }

    IEnumerator<bool> CreateCoroutine() {
        // Sorting by key fixes which array is conversations[0] through [4]; fewer than five
        // Prologue entries makes a later index throw, and First below throws if no player has the
        // Id.
        var conversations = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json").Where(kv => kv.Key.StartsWith("Prologue")).OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();

        var pPopo = Players.First(p => p.Id == "Popo");
        var pLily = Players.First(p => p.Id == "Lily");

        pPopo.ControllerType = PlayerControllerType.Script;
        pLily.ControllerType = PlayerControllerType.Script;

        pPopo.HasWeapon = false;

        // シーンを開始して60フレーム経ったら
        for (int i = 0; i < 60; ++i) yield return false;

        // "Lily"が歩き始める
        pLily.AutoRunTo(pLily.GetCenterPosition().X, Direction.Left);

        yield return false;

        // そして会話を始める
        {
            // The loop yields until the inner iterator is exhausted, so a conversation that ends
            // with yield return true still costs one more frame before the script moves on.
            var conv = CreateConversationCoroutine(conversations[0]);
            while (conv.MoveNext()) yield return false;
        }

        // "Lily"が会話を終えたら"Popo"が歩き始める
        pPopo.AutoRunTo(pLily.GetCenterPosition().X + Consts.GridSize.X, Direction.Left);

        yield return false;

        // "Popo"が動いている間待機
        while (Players.Any(p => p.AutoRunning)) yield return false;

        // 20フレーム待ってから会話を始める
        for (int i = 0; i < 20; ++i) yield return false;

        // Lilyは右を向く
        pLily.AutoRunTo(pLily.GetCenterPosition().X, Direction.Right);
        // Popoは左を向く
        pPopo.AutoRunTo(pPopo.GetCenterPosition().X, Direction.Left);

        yield return false;

        {
            var conv = CreateConversationCoroutine(conversations[1]);
            while (conv.MoveNext()) yield return false;
        }

        for (int i = 0; i < 20; ++i) yield return false;

        // キノコを取得
        var mushroom = GameObjects.OfType<Mushroom>().First();

        // キノコの左に"Popo"
        pPopo.AutoRunTo(mushroom.Position.X - Consts.GridSize.X, Direction.Right);
        // Lily is sent 30 frames after Popo, and her target, two grids left of the mushroom, lies
        // just behind Popo's one-grid spot.
        for (int i = 0; i < 30; ++i) yield return false;
        // キノコの横に"Lily"
        pLily.AutoRunTo(mushroom.Position.X - Consts.GridSize.X * 2, Direction.Right);

        while (Players.Any(p => p.AutoRunning)) yield return false;

        yield return false;

        {
            var conv = CreateConversationCoroutine(conversations[2]);
            while (conv.MoveNext()) yield return false;
        }

        // Popoのみ操作可能に
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Push, InputState.Free, InputState.Free);
        // Popoが着地する直前に誘導、Popoは誘導中操作不能にしたいため、あえてPushにしないでいる 
        for (int i = 0; i < pPopo.Parameter.Jump.Duration * 3; ++i) yield return false;
        // Jump is pressed once, then after three jump durations left is held for one frame to
        // steer Popo before landing.
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free, InputState.Free);
        // Left stays held for exactly this one frame; the next line writes back an all-Free input.
        yield return false;
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);

        {
            var conv = CreateConversationCoroutine(conversations[3]);
            while (conv.MoveNext()) yield return false;
        }

        // Right is held for a single frame, one scripted step.
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free);
        // Each scripted press lasts a single frame because the all-Free input is restored right
        // after one yield.
        yield return false;
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);

        // Lily presses Attack for one frame, then it is released.
        this.PlayerControllers["Lily"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Push, InputState.Free);
        yield return false;
        this.PlayerControllers["Lily"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);

        // キノコを取得するまで
        while (!mushroom.IsStanding) yield return false;
        for (int i = 0; i < 60; ++i) yield return false;

        // Popoを動かして終了
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Hold, InputState.Free, InputState.Free, InputState.Free, InputState.Free);
        yield return false;
        this.PlayerControllers["Popo"] = new Input(InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free, InputState.Free);

        {
            var conv = CreateConversationCoroutine(conversations[4]);
            while (conv.MoveNext()) yield return false;
        }

        for (int i = 0; i < 60; ++i) yield return false;

        Record.Current.LastTry = "2";
            Record.Current.Save();

        // Stopping world updates freezes the stage's objects while the transition to the menu
        // runs.
        this.WorldLayer.IsUpdated = false;
        var ms = new Menu.MenuScene();
        ms.AddLayer(new Menu.StageSelectLayer());
        Engine.ChangeSceneWithTransition(ms, Helper.Transition);

        // The only true yield; the scene change has already been requested.
        yield return true;
    }
}
