/*
 * An NPC that on each update finds the player horizontally nearest to it, shows its balloon when
 * that player is within one grid width, and turns toward that player according to its motion type.
 * Releasing Attack in range while no conversation runs calls StartConversation on the scene, so
 * the scene must be a GameSceneStage2.
 */
namespace Together.Game;

using System;
using System.Linq;
using asd;

internal class Npc : Character {

    public NpcParameter Parameter { get; private set; }
    public NpcMotionType MotionType { get; set; }
    public NpcBalloon Balloon { get; private set; }

    /// <summary>
    /// Animation keys join Id and state, for example Lady and Idle give Lady_Idle.
    /// </summary>
    protected override string State2Str(CharacterState state) {
        return $"{Id}_{state}";
    }

    public Npc(string id, NpcParameter param) {
        this.Parameter = param;

        this.Size = Parameter.Size.To2DI();
        this.Gravity = 0.5f;
        this.Id = id;
        this.MotionType = Parameter.MotionType;

        this.Direction = Parameter.IntialDirection;
        this.InitializeAnimation(@"Animation\" + id + @"_Idle.json");

        this.IsDrawn = false;
        this.CurrentState = CharacterState.Idle;

        this.DrawingPriority = -30;

        this.Balloon = new NpcBalloon();
        this.Balloon.Position = new Vector2DF(Size.X / 2, -32);

        // The balloon follows the NPC's position and drawing priority and is updated and disposed
        // with it; its offset centers it above the NPC.
        this.AddDrawnChild(this.Balloon, asd.ChildManagementMode.RegistrationToLayer | asd.ChildManagementMode.Disposal | asd.ChildManagementMode.IsUpdated, asd.ChildTransformingMode.Position, asd.ChildDrawingMode.DrawingPriority);
    }

    /// <summary>
    /// The Aggregate over players throws when there are none, and on a tie in distance the later
    /// player wins.
    /// </summary>
    protected override void OnUpdate() {
        this.UpdateAnimation();

        base.OnUpdate();

        // プレイヤーとのベクター
        var result = Scene.GameObjects.OfType<Player>().Select(p => (Player: p, Vector: Helper.GetVector(this, p).X))
            .Aggregate((d0, d1) => Math.Abs(d0.Vector) < Math.Abs(d1.Vector) ? d0 : d1);

        // 近いプレイヤーがいたら吹き出しを表示
        this.Balloon.IsShown = result.Vector * result.Vector < Consts.GridSize.X * Consts.GridSize.X;

        // 振り返りながら待機
        if (this.MotionType == NpcMotionType.Always) {
            this.Direction = result.Vector > 0 ? Direction.Right : Direction.Left;
        }
        else if (this.MotionType == NpcMotionType.OnlyTalking) {
            // OnlyTalking NPCs face the player only while they are the current teller and a player
            // is in range; otherwise they return to their initial direction.
            if (Scene.Conversation.IsTalking && Scene.Conversation.Teller == this && this.Balloon.IsShown) {
                this.Direction = result.Vector > 0 ? Direction.Right : Direction.Left;
            }
            else {
                this.Direction = this.Parameter.IntialDirection;
            }
        }

        // 会話を開始
        if (this.Balloon.IsShown && Input.Current(result.Player.Id).Attack == InputState.Release && !Scene.Conversation.IsTalking) {
            (Scene as GameSceneStage2).StartConversation(result.Player, this);
        }
    }
}
