/*
 * JSON NPC settings: size, motion type and initial facing, plus the enum of NPC motion types.
 */
namespace Together.Game {
	internal sealed class NpcParameter {
		[Newtonsoft.Json.JsonProperty] public readonly asd.Vector2DF Size;
		[Newtonsoft.Json.JsonProperty] public readonly NpcMotionType MotionType;
		[Newtonsoft.Json.JsonProperty] public readonly Direction IntialDirection;
	}

	internal enum NpcMotionType {
		Stay,
		OnlyTalking,
		Always
	}
}
