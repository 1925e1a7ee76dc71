/*
 * JSON settings for stage blocks and decorations, both inheriting DrawingPriority from
 * ObjectParameter; blocks add an alias, a BlockBehavior motion kind, and RequireSuffix and Half
 * flags.
 */
using System;

namespace Together.Game {
	internal enum BlockBehavior {
		Static,
		RoundTripV1,
		RoundTripV2,
		RoundTripH1,
		RoundTripH2,
		ConveyL,
		ConveyR
	}

	internal sealed class BlockParameter : ObjectParameter {
		[Newtonsoft.Json.JsonProperty] public readonly string Alias;
		[Newtonsoft.Json.JsonProperty] public readonly BlockBehavior Behavior;
		[Newtonsoft.Json.JsonProperty] public readonly bool RequireSuffix;
		[Newtonsoft.Json.JsonProperty] public readonly bool Half;
	}
	internal sealed class DecorationParameter : ObjectParameter {
		[Newtonsoft.Json.JsonProperty] public readonly asd.Vector2DF CenterPosition;
	}
	internal abstract class ObjectParameter {
		[Newtonsoft.Json.JsonProperty] public readonly int DrawingPriority;
	}
}
