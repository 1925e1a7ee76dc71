/*
 * Input states as bit flags, Hold equal to Push | Release (3), plus input device types.
 */
namespace Together {
	internal enum InputState {
		Free = 0,
		Push = 1,
		Release = 2,
		Hold = Push | Release
	}
	internal enum InputType {
		Keyboard,
		Joystick
	}
}
