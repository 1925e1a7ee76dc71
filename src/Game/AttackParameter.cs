/*
 * JSON attack settings; Delay picks the tick within Interval when the hit lands. The sword reads
 * Range and magic reads Offset and Speed through Value, so each must be present for its attack.
 */
using Newtonsoft.Json;

namespace Together.Game {
	internal sealed class AttackParameter {
		[JsonProperty] public readonly int Interval;
		[JsonProperty] public readonly int Duration;
		[JsonProperty] public readonly string Effect;
		[JsonProperty] public readonly int Delay;
		[JsonProperty] public readonly float KnockPower;
		[JsonProperty] public readonly int AttackPower;
		[JsonProperty] public readonly int? Range;
		[JsonProperty] public readonly asd.Vector2DF? Offset;
		[JsonProperty] public readonly float? Speed;
	}
}
