/*
 * Reads the keyboard and the first joystick and turns the bindings from a JSON key config into
 * input snapshots for the menu and the two characters. LoadKeyConfig must run before Update or
 * GetInputTypeOnTitle, because both read the static KeyConfig. Update first shifts the joystick
 * axis readings, then replaces Menu, Popo and Lily with new Input objects. Each command's state is
 * the bitwise OR of its keyboard, button and axis sources.
 */
using System.Runtime.CompilerServices;

namespace Together
{
	/// <summary>
	/// 入力を管理する
	/// </summary>
	/// <remarks>
	/// Applicationを参照すると環状結合が生じるため、Engineのメソッドを直接参照している。
	/// </remarks>
	internal sealed class Input
	{
		public InputState Up { get; private set; }
		public InputState Down { get; private set; }
		public InputState Left { get; private set; }
		public InputState Right { get; private set; }
		public InputState Jump { get; private set; }
		public InputState Attack { get; private set; }
		public InputState Pause { get; private set; }

		private Input() { }

		public Input(
			InputState up = InputState.Free,
			InputState down = InputState.Free,
			InputState left = InputState.Free,
			InputState right = InputState.Free,
			InputState jump = InputState.Free,
			InputState attack = InputState.Free,
			InputState pause = InputState.Free
		)
		{
			this.Up = up;
			this.Down = down;
			this.Left = left;
			this.Right = right;
			this.Jump = jump;
			this.Attack = attack;
			this.Pause = pause;
		}

		/// <summary>
		/// Stays null until LoadKeyConfig runs.
		/// </summary>
		private static KeyConfig KeyConfig;

		public static void LoadKeyConfig() => KeyConfig = Resource.LoadJson<KeyConfig>(@"Data\KeyConfig.json");

		/// <summary>
		/// Indexed by JoystickAxisType cast to int; the old array holds the previous Update's
		/// readings so that axis transitions can be detected.
		/// </summary>
		public static float[] joystickAxesNow = new float[6];
		public static float[] joystickAxesOld = new float[6];

		/// <summary>
		/// An axis counts only when its value times the binding's direction exceeds this.
		/// </summary>
		public const float Threshold = 0.5f;

		public static Input Menu { get; private set; }
		public static Input Popo { get; private set; }
		public static Input Lily { get; private set; }


		public static InputType InputType { get; private set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static asd.Joystick GetJoystick() => asd.Engine.JoystickContainer.GetIsPresentAt(0)
				? asd.Engine.JoystickContainer.GetJoystickAt(0)
				: null;

		/// <summary>
		/// Adds one to the engine's button-state value and keeps the low two bits, so a value of 3
		/// wraps to 0; the result is ORed with the other sources in GetInputState.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Convert(asd.ButtonState src) => ((int)src + 1) & 3;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Convert(asd.JoystickAxisType src, int dir)
		{
			// Max is the sentinel for no bound axis and gives 0. Otherwise bit 2 comes from the
			// previous reading and bit 1 from the current one. Example: dir -1, old -0.8 and now
			// -0.2 give 0.8 > 0.5 and 0.2 <= 0.5, so the code is 2. A null direction becomes 0, so
			// neither bit can be set.
			return src == asd.JoystickAxisType.Max ? 0 : (joystickAxesOld[(int)src] * dir > Threshold ? 2 : 0) | (joystickAxesNow[(int)src] * dir > Threshold ? 1 : 0);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static InputState GetInputState(Command cmd, asd.Joystick joystick)
		{
			// With no joystick the button source falls back to Free, and an unbound axis falls
			// back to Max, so only the keyboard contributes.
			return (InputState)(Convert(asd.Engine.Keyboard.GetKeyState(cmd.Keyboard)) |
				Convert(joystick?.GetButtonStateAt(cmd.JoystickButton) ?? asd.ButtonState.Free) |
				Convert(cmd.JoystickAxis ?? asd.JoystickAxisType.Max, cmd.JoystickAxisDirection ?? 0));
		}

		/// <summary>
		/// On the title screen, records which device first gives code 2 for the Menu Ok binding,
		/// checking the keyboard first. The static InputType is set as a side effect, and null is
		/// returned when neither device matched.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static InputType? GetInputTypeOnTitle()
		{
			var joystick = GetJoystick();
			var cmd = KeyConfig.Menu.Ok;
			var state = Convert(asd.Engine.Keyboard.GetKeyState(cmd.Keyboard));
			if (state == 2) return (InputType = InputType.Keyboard);
			state = Convert(joystick?.GetButtonStateAt(cmd.JoystickButton) ?? asd.ButtonState.Free);
			if (state == 2) return (InputType = InputType.Joystick);
			return null;
		}

		public static void Update()
		{
			var joystick = GetJoystick();
			if (joystick != null)
			{
				// Copies the current readings into the old array before overwriting them; with no
				// joystick present, both arrays keep their last values.
				joystickAxesNow.CopyTo(joystickAxesOld, 0);
				for (int i = 0; i < 6; i++)
					joystickAxesNow[i] = joystick.GetAxisStateAt((asd.JoystickAxisType)i);
			}

			// The private constructor leaves unset properties at default(InputState), not the Free
			// default used by the public constructor's parameters. Menu maps Ok to Jump and Cancel
			// to Pause and leaves Attack unset.
			Menu = new Input
			{
				Up = GetInputState(KeyConfig.Menu.Up, joystick),
				Down = GetInputState(KeyConfig.Menu.Down, joystick),
				Left = GetInputState(KeyConfig.Menu.Left, joystick),
				Right = GetInputState(KeyConfig.Menu.Right, joystick),
				Jump = GetInputState(KeyConfig.Menu.Ok, joystick),
				Pause = GetInputState(KeyConfig.Menu.Cancel, joystick),
			};
			// Both characters read the single top-level Pause binding and have no Up or Down.
			Popo = new Input
			{
				Left = GetInputState(KeyConfig.Popo.Left, joystick),
				Right = GetInputState(KeyConfig.Popo.Right, joystick),
				Jump = GetInputState(KeyConfig.Popo.Jump, joystick),
				Attack = GetInputState(KeyConfig.Popo.Attack, joystick),
				Pause = GetInputState(KeyConfig.Pause, joystick),
			};
			Lily = new Input
			{
				Left = GetInputState(KeyConfig.Lily.Left, joystick),
				Right = GetInputState(KeyConfig.Lily.Right, joystick),
				Jump = GetInputState(KeyConfig.Lily.Jump, joystick),
				Attack = GetInputState(KeyConfig.Lily.Attack, joystick),
				Pause = GetInputState(KeyConfig.Pause, joystick),
			};
		}

		/// <summary> キャラ名から操作を返す </summary>
		public static Input Current(string type) => type switch
		{
			"Menu" => Menu,
			"Popo" => Popo,
			"Lily" => Lily,
			_ => throw new System.ArgumentException(),
		};
	}

	/// <summary>
	/// Shape of KeyConfig.json. Newtonsoft fills the readonly fields through JsonProperty.
	/// </summary>
	internal sealed class KeyConfig
	{
		[Newtonsoft.Json.JsonProperty] public readonly CharacterControl Lily;
		[Newtonsoft.Json.JsonProperty] public readonly CharacterControl Popo;
		[Newtonsoft.Json.JsonProperty] public readonly Command Pause;
		[Newtonsoft.Json.JsonProperty] public readonly MenuControl Menu;

		public struct CharacterControl
		{
			[Newtonsoft.Json.JsonProperty] public readonly Command Left;
			[Newtonsoft.Json.JsonProperty] public readonly Command Right;
			[Newtonsoft.Json.JsonProperty] public readonly Command Jump;
			[Newtonsoft.Json.JsonProperty] public readonly Command Attack;
		}

		public struct MenuControl
		{
			[Newtonsoft.Json.JsonProperty] public readonly Command Up;
			[Newtonsoft.Json.JsonProperty] public readonly Command Down;
			[Newtonsoft.Json.JsonProperty] public readonly Command Left;
			[Newtonsoft.Json.JsonProperty] public readonly Command Right;
			[Newtonsoft.Json.JsonProperty] public readonly Command Ok;
			[Newtonsoft.Json.JsonProperty] public readonly Command Cancel;
		}
	}
}
