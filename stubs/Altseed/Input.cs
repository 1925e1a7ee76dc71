// A plain stand-in for the Altseed engine's keyboard, mouse and joysticks: not the engine. Keys and
// the mouse come from the window (or a test, through the same entries); no gamepad is read: a
// Joystick is present only where one was put. See README.md.
using System.Collections.Generic;

namespace asd
{
	/// <summary>The order matters: the game turns it into its own state with ((int)state + 1) &amp; 3.</summary>
	public enum ButtonState { Push, Release, Hold, Free }

	/// <summary>The keys that Data\KeyConfig.json binds, named as Windows Forms names them.</summary>
	public enum Keys { Up, Down, Left, Right, Z, X, Escape, A, D, W, S }

	public enum JoystickButtonType { LeftUp, LeftDown, LeftLeft, LeftRight, RightDown, RightLeft, RightRight, L1, R1, L2, R2, Start }

	public enum JoystickAxisType { LeftH, LeftV, RightH, RightV, L2, R2, Max }

	internal static class ButtonStates
	{
		internal static ButtonState Next(bool wasDown, bool isDown)
			=> isDown ? (wasDown ? ButtonState.Hold : ButtonState.Push) : (wasDown ? ButtonState.Release : ButtonState.Free);
	}

	public class Keyboard
	{
		private readonly HashSet<Keys> Down = new HashSet<Keys>();
		private readonly HashSet<Keys> Pressed = new HashSet<Keys>();
		private HashSet<Keys> WasDown = new HashSet<Keys>();
		private HashSet<Keys> IsDown = new HashSet<Keys>();

		/// <summary>What the window's key events call.</summary>
		internal void SetKey(Keys key, bool isDown)
		{
			if (isDown)
			{
				Down.Add(key);
				Pressed.Add(key);
			}
			else Down.Remove(key);
		}

		/// <summary>A key pressed and released between two frames is down for one frame.</summary>
		internal void NextFrame()
		{
			WasDown = IsDown;
			IsDown = new HashSet<Keys>(Down);
			IsDown.UnionWith(Pressed);
			Pressed.Clear();
		}

		public ButtonState GetKeyState(Keys key) => ButtonStates.Next(WasDown.Contains(key), IsDown.Contains(key));
	}

	public class MouseButton
	{
		public ButtonState ButtonState { get; internal set; } = ButtonState.Free;
	}

	public class Mouse
	{
		private bool Down;
		private bool Pressed;
		private bool WasDown;

		public Vector2DF Position { get; private set; }
		public MouseButton LeftButton { get; } = new MouseButton();

		/// <summary>What the window's mouse events call.</summary>
		internal void SetPosition(Vector2DF position) => Position = position;
		internal void SetLeftButton(bool isDown)
		{
			Down = isDown;
			Pressed |= isDown;
		}

		/// <summary>A click between two frames is down for one frame.</summary>
		internal void NextFrame()
		{
			LeftButton.ButtonState = ButtonStates.Next(WasDown, Down || Pressed);
			WasDown = Down || Pressed;
			Pressed = false;
		}
	}

	/// <summary>A stand-in pad: its buttons and axes hold the values set on it.</summary>
	public class Joystick
	{
		private readonly Dictionary<JoystickButtonType, ButtonState> Buttons = new Dictionary<JoystickButtonType, ButtonState>();
		private readonly float[] Axes = new float[(int)JoystickAxisType.Max];

		internal void SetButtonState(JoystickButtonType button, ButtonState state) => Buttons[button] = state;
		internal void SetAxisState(JoystickAxisType axis, float value) => Axes[(int)axis] = value;

		public ButtonState GetButtonStateAt(JoystickButtonType button) => Buttons.TryGetValue(button, out var state) ? state : ButtonState.Free;
		public float GetAxisStateAt(JoystickAxisType axis) => Axes[(int)axis];
	}

	public class JoystickContainer
	{
		private readonly Dictionary<int, Joystick> Joysticks = new Dictionary<int, Joystick>();

		/// <summary>Puts a stand-in pad at an index (no gamepad is read).</summary>
		internal void SetJoystickAt(int index, Joystick joystick) => Joysticks[index] = joystick;

		public bool GetIsPresentAt(int index) => Joysticks.ContainsKey(index);
		public Joystick GetJoystickAt(int index) => Joysticks[index];
	}
}
