/*
 * JSON enemy settings adding alias, visibility, a movement behavior, an attack, knockback and
 * attack power to the shared character settings, plus the behavior enum.
 */
namespace Together.Game {
	internal sealed class EnemyParameter : CharacterParameter {
		[Newtonsoft.Json.JsonProperty] public readonly string Alias;
		[Newtonsoft.Json.JsonProperty] public readonly int Visibility;
		[Newtonsoft.Json.JsonProperty] public readonly EnemyBehavior Behavior;
		[Newtonsoft.Json.JsonProperty] public readonly AttackParameter Attack;
		[Newtonsoft.Json.JsonProperty] public readonly float KnockPower;
		[Newtonsoft.Json.JsonProperty] public readonly int AttackPower;

		public EnemyParameter() { }
	}
	
	internal enum EnemyBehavior {
		Static,
		RoundTrip,
		RoundTripFlying,
		Dive,
		SmartRoundTrip
	}
}
