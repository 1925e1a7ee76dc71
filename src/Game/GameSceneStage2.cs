/*
 * Runs the village stage, where talking to an NPC first gathers both players around it. An Npc
 * calls StartConversation, which picks a scenario array from the teller's Id and the saved record,
 * then replaces CongregateCoroutine. That coroutine walks both players beside the NPC and, once
 * all have stopped, sets ConversationCoroutine and returns user control. OnUpdating pumps both
 * coroutines once per unpaused frame and calls Goal once when any player leaves the village
 * bounds.
 */
namespace Together.Game;

using System;
using System.Collections.Generic;
using System.Linq;
using asd;
using sollavex.Altseed;

internal sealed class GameSceneStage2 : GameScene {

    IEnumerator<bool>? ConversationCoroutine;
    IEnumerator<bool>? CongregateCoroutine;

    IEnumerable<Npc> Npcs;
 
    /// <summary>
    /// Keys lose their first eight characters, the Village prefix plus one separator, so lookups
    /// use the teller Id, an underscore and an index.
    /// </summary>
    Dictionary<string, Scenario[]> Scenarios;

    public GameSceneStage2() {
        this.Scenarios = Resource.LoadJson<Dictionary<string, Scenario[]>>(@"Data\Scenario.json").Where(kv => kv.Key.StartsWith("Village")).OrderBy(kv => kv.Key).ToDictionary(kv => kv.Key.Substring(8), kv => kv.Value);
    }

    protected override void OnStartUpdating() {
        base.OnStartUpdating();

        foreach (var p in this.Players) p.HasWeapon = false;
        
        Npcs = GameObjects.OfType<Npc>().ToArray();
    }

    protected override void OnUpdating() {
        base.OnUpdating();

        // 終了
        if (!this.Terminating) {
            // Bounds are in grid columns: with a grid width of 32, a player left of x 352 or right
            // of x 1120 ends the stage.
            if (this.Players.Any(p => p.Position.X < Consts.GridSize.X * 11 || p.Position.X > Consts.GridSize.X * (15 + 20))) {
                this.Terminating = true;
                this.Goal();
            }
        }

        if (!this.IsPaused) {
            this.CongregateCoroutine?.MoveNext();
            this.ConversationCoroutine?.MoveNext();
        }
    }

    public void StartConversation(Player source, Npc teller) {
        Scenario[] conversation = null;

        // Counts this teller's variants, for example keys Lady_0 to Lady_2 give 3.
        var num = Scenarios.Count(kv => kv.Key.StartsWith(teller.Id));
        switch (teller.Id) {
            // 話しかけるたびに対話が変わるキャラ
            case "Scholar":
            case "Guardian":
            case "Doyen":
            case "Lady":
            {
                // The first talk gives 0 and each later one the stored count plus one, capped at
                // num minus 1: with 3 variants the talks go 0, 1, 2, 2, and the count is kept in
                // Record.
                var nextCount = Record.Current.ConversationCount.ContainsKey(teller.Id) ? Record.Current.ConversationCount[teller.Id] + 1 : 0;
                // 対話はスキップしない
                nextCount = Math.Min(num - 1, nextCount);
                conversation = Scenarios[$"{teller.Id}_{nextCount}"];

                Record.Current.ConversationCount[teller.Id] = nextCount;
                break;
            }
            // ランダムで対話が変わるキャラ
            case "Madam":
            {
                var i = Helper.GetRandomInt(num);
                conversation = Scenarios[$"{teller.Id}_{i}"];
                break;
            }
            // 保温ボトルならパターン2へ 
            // stage4前半を突破している場合は保温ボトル入手済みで、パターン2は出ない
            case "Gentleman":
            {
                // Starts from a random index that skips 0; without the thermos, a cleared stage 4
                // forces 0, otherwise 3 plus a random offset is used.
                var i = Helper.GetRandomInt(num - 1) + 1;
                if (!Record.Current.HasThermos) {
                    // stage4前半を突破している
                    if (Record.Current.Stages[4] == StageState.Cleared) {
                        i = 0;
                    }
                    // 未突破
                    else {
                        i = Helper.GetRandomInt(2) + 3; 
                    }
                }

                conversation = Scenarios[$"{teller.Id}_{i}"];
                // Only pattern 0 hands the thermos over, so it runs at most once.
                if (i == 0) Record.Current.HasThermos = true;
                break;
            }
            // 姉妹の会話はそれぞれ0かsisters　今んとこSisters1も存在してるのでこうしました
            case "Sisters0":
            case "Sisters1": {
                // Both sisters draw from one pool, counted over every key starting with Sisters
                // and looked up as Sisters_ plus the index.
                num = this.Scenarios.Count(kv => kv.Key.StartsWith("Sisters"));
                var i = Helper.GetRandomInt(num);
                conversation = Scenarios[$"Sisters_{i}"];
                break;
            }
            default:
                throw new NotImplementedException();
        }

        // Any gathering already in progress is replaced; the conversation itself starts only when
        // this coroutine finishes.
        this.CongregateCoroutine = this.CreateCongregateCoroutine(teller, source, conversation);
    }

    // 話し相手に最も近い2人程度を集めるコルーチン
    public IEnumerator<bool> CreateCongregateCoroutine(Npc target, Player source, Scenario[] conv) {
        var partner = source.Partner;
        foreach (var p in this.Players) p.ControllerType = PlayerControllerType.Script;


        // Example: NPC center 400 and grid 32 give dest0 368, dest1 432 and swapX 400; for
        // Sisters0 the pair becomes 336 and 432.
        float dest0;
        float dest1;
        // 話し相手に合わせて目的地を設定
        if (target.Id == "Sisters0") {    
            dest0 = target.GetCenterPosition().X - Consts.GridSize.X * 2;
            dest1 = target.GetCenterPosition().X + Consts.GridSize.X;
        }
        else if (target.Id == "Sisters1") {
            dest0 = target.GetCenterPosition().X - Consts.GridSize.X;
            dest1 = target.GetCenterPosition().X + Consts.GridSize.X * 2;
        }
        else {
            dest0 = target.GetCenterPosition().X - Consts.GridSize.X;
            dest1 = target.GetCenterPosition().X + Consts.GridSize.X;
        }

        // 移動したときにswapする
        var swapX = (dest0 + dest1) / 2; 

        // The source keeps its side of swapX and the partner takes the other spot: a source at 350
        // goes to 368 and its partner to 432.
        var dict = new Dictionary<string, float>() {
            [source.Id] = source.GetCenterPosition().X < swapX ? dest0 : dest1,
            [partner.Id] = source.GetCenterPosition().X < swapX ? dest1 : dest0,
        };

        // 移動する必要のある分、移動させる
        foreach (var c in this.Players) {
            // A player that is neither the source nor its partner has no key here and throws; each
            // faces toward the NPC's center.
            c.AutoRunTo(dict[c.Id], dict[c.Id] > swapX ? Direction.Left : Direction.Right);
        }

        yield return false;

        while (this.Players.Any(p => p.AutoRunning)) yield return false;

        this.ConversationCoroutine = CreateConversationCoroutine(conv);
        
        foreach (var player in this.Players) {
            player.ControllerType = PlayerControllerType.User;
        }

        yield return true;
    }
}
