/*
 * JSON-read input binding for one command: a keyboard key, a joystick button, and an optional
 * joystick axis with its direction.
 */
namespace Together {
	public struct Command {
		[Newtonsoft.Json.JsonProperty] public readonly asd.Keys Keyboard;
		[Newtonsoft.Json.JsonProperty] public readonly asd.JoystickButtonType JoystickButton;
		[Newtonsoft.Json.JsonProperty] public readonly asd.JoystickAxisType?  JoystickAxis;
		[Newtonsoft.Json.JsonProperty] public readonly int?                   JoystickAxisDirection;
	}
}
