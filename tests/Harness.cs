using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Together.Tests
{
	/// <summary>
	/// Starts the game the README's way (Program.Main, its frame loop and real scenes) in a fresh
	/// folder, and runs a script between its frames: each step of the script is one frame, keys are
	/// pressed through the stand-in keyboard, and the game ends when the script does.
	/// </summary>
	internal static class Harness
	{
		public static void Play(IEnumerable<object> script, params string[] args)
		{
			var folder = Path.Combine(Path.GetTempPath(), "together-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.CurrentDirectory = folder;
			Play(folder, script, args);
		}

		/// <summary>Starts again in the same folder, so the saves of an earlier start are read.</summary>
		public static void Play(string folder, IEnumerable<object> script, params string[] args)
		{
			Environment.CurrentDirectory = folder;
			Record.Current = null;
			var steps = script.GetEnumerator();
			asd.Engine.FrameStarted = () => { if (!steps.MoveNext()) asd.Engine.Close(); };
			try { Program.Main(args); }
			finally { asd.Engine.FrameStarted = null; }
		}

		public static asd.Scene CurrentScene => asd.Engine.CurrentScene;

		public static IEnumerable<T> Layers<T>() => CurrentScene.Layers.Where(l => l.IsAlive).OfType<T>();

		/// <summary>Waits until the condition holds, failing after the given number of frames.</summary>
		public static IEnumerable<object> Until(Func<bool> condition, int frames = 600, string what = "condition")
		{
			for (var i = 0; !condition(); i++)
			{
				if (i >= frames) throw new TimeoutException($"{what} not reached in {frames} frames");
				yield return null;
			}
		}

		public static IEnumerable<object> Wait(int frames)
		{
			for (var i = 0; i < frames; i++) yield return null;
		}

		public static IEnumerable<object> Hold(asd.Keys key, bool down)
		{
			asd.Engine.Keyboard.SetKey(key, down);
			yield return null;
		}

		/// <summary>Presses a key for a few frames and releases it (menus act on the release).</summary>
		public static IEnumerable<object> Press(asd.Keys key, int frames = 3)
		{
			asd.Engine.Keyboard.SetKey(key, true);
			for (var i = 0; i < frames; i++) yield return null;
			asd.Engine.Keyboard.SetKey(key, false);
			for (var i = 0; i < 3; i++) yield return null;
		}
	}
}
