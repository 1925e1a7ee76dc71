// A plain stand-in for the Altseed engine's files, textures, fonts and sounds: not the engine.
// Packages are plain folders beside the program; textures know their size and draw nothing;
// sounds keep their state and output nothing. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace asd
{
	public class File
	{
		private readonly List<string> Packages = new List<string>();

		/// <summary>A package is the folder of that name beside the program; the password is not used.</summary>
		public void AddRootPackageWithPassword(string path, string password)
		{
			var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
			if (Directory.Exists(folder)) Packages.Insert(0, folder);
		}

		/// <summary>The latest package added that holds the path wins.</summary>
		public StaticFile CreateStaticFile(string path)
		{
			var relative = path.Replace('\\', Path.DirectorySeparatorChar);
			var found = Packages.Select(p => Path.Combine(p, relative)).FirstOrDefault(System.IO.File.Exists);
			if (found == null) throw new FileNotFoundException("No package holds " + path, path);
			return new StaticFile(System.IO.File.ReadAllBytes(found));
		}
	}

	public class StaticFile
	{
		public byte[] Buffer { get; }

		internal StaticFile(byte[] buffer) { Buffer = buffer; }
	}

	public class Texture2D
	{
		public Vector2DI Size { get; }

		internal Texture2D(Vector2DI size) { Size = size; }
	}

	public class Font
	{
		internal int Size { get; }

		internal Font(int size) { Size = size; }

		/// <summary>A plain metric: characters of the longest line by lines, each the font's size.</summary>
		public Vector2DI CalcTextureSize(string text, WritingDirection direction)
		{
			var lines = (text ?? "").Split('\n');
			return new Vector2DI(lines.Max(l => l.Length) * Size, lines.Length * Size);
		}
	}

	public class Graphics
	{
		private const int FontSize = 32;
		private readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();

		public Texture2D CreateTexture2D(string path)
		{
			if (!Textures.TryGetValue(path, out var texture))
			{
				using (var image = System.Drawing.Image.FromStream(new MemoryStream(Engine.File.CreateStaticFile(path).Buffer)))
					Textures[path] = texture = new Texture2D(new Vector2DI(image.Width, image.Height));
			}
			return texture;
		}

		public Font CreateFont(string path)
		{
			Engine.File.CreateStaticFile(path);
			return new Font(FontSize);
		}

		public Font CreateDynamicFont(string font, int fontSize, Color color, int outlineSize, Color outlineColor) => new Font(fontSize);
	}

	public class SoundSource
	{
		public bool IsLoopingMode { get; set; }
		public float LoopStartingPoint { get; set; }
		public float LoopEndPoint { get; set; }
	}

	/// <summary>Keeps which sounds are playing and their volumes; outputs nothing.</summary>
	public class Sound
	{
		private readonly Dictionary<int, float> Playing = new Dictionary<int, float>();
		private int LastId;

		public SoundSource CreateSoundSource(string path, bool isDecompressed)
		{
			Engine.File.CreateStaticFile(path);
			return new SoundSource();
		}

		public int Play(SoundSource source)
		{
			Playing[++LastId] = 1;
			return LastId;
		}

		public void Stop(int id) => Playing.Remove(id);
		public void FadeOut(int id, float second) => Playing.Remove(id);
		public void FadeIn(int id, float second) { }
		public void SetVolume(int id, float volume) { if (Playing.ContainsKey(id)) Playing[id] = volume; }
		public bool GetIsPlaying(int id) => Playing.ContainsKey(id);
	}
}
