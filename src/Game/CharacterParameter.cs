/*
 * JSON character settings for size, walk speed and hit points, shared by player and enemy
 * parameters, plus the character state enum.
 */
using Newtonsoft.Json;


namespace Together.Game {
	internal class CharacterParameter {
		[JsonProperty] public readonly asd.Vector2DF Size;
		[JsonProperty] public readonly float WalkSpeed;
		[JsonProperty] public readonly int HP;
	}

	internal enum CharacterState {
		Idle,
		Run,
		JumpStart,
		Jump,
		Attack,
		Wasted
	}
}
