/*
 * JSON player settings adding jump charge, a nested jump shape of altitude, reach and duration,
 * and the attack, plus the player controller type enum.
 */
using Together.Menu;

using Newtonsoft.Json;

namespace Together.Game {
	internal sealed class PlayerParameter : CharacterParameter {
		[JsonProperty] public readonly int JumpCharge;
		[JsonProperty] public readonly JumpParameter Jump;
		[JsonProperty] public readonly AttackParameter Attack;
		public sealed class JumpParameter {
			[JsonProperty] public readonly float Altitude;
			[JsonProperty] public readonly float Reach;
			[JsonProperty] public readonly float Duration;
		}
	}
	public enum PlayerControllerType {
		Following,
		Script,
		User
	}
}
