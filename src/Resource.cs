/*
 * Loads assets through the engine's file layer as streams, UTF-8 strings, JSON, localized texts,
 * looping BGM and a preloaded SE table. LoadTexts and LoadSe must run before Text and PlaySe; the
 * BGM parameters are loaded on the first LoadBgm. ChangeBgm remembers the current path, so asking
 * again for the same track does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using sollavex.Altseed;

namespace Together
{
	internal sealed class BgmParameter
	{
		[JsonProperty]
		public readonly float LoopStart;
		[JsonProperty]
		public readonly float LoopEnd;
	}

	internal static class Resource
	{
		private static ReadOnlyDictionary<string, ReadOnlyDictionary<string, string>> _Texts;

		public static Stream LoadAsStream(string path)
		{
			var file = asd.Engine.File.CreateStaticFile(path);
			// Wraps the engine's buffer in a non-writable MemoryStream.
			return new MemoryStream(file.Buffer, false);
		}

		public static string LoadAsString(string path)
		{
			var file = asd.Engine.File.CreateStaticFile(path);
			return Encoding.UTF8.GetString(file.Buffer);
		}

		public static T LoadJson<T>(string path) => JsonConvert.DeserializeObject<T>(LoadAsString(path));

		public static string Text(string layer, string key) => _Texts[layer][key];

		public static void LoadTexts(string lang)
		{
			// Text.json nests layer, key, then language; this keeps only lang for each key, so a
			// key lacking that language throws while loading.
			_Texts = new ReadOnlyDictionary<string, ReadOnlyDictionary<string, string>>(
				LoadJson<ReadOnlyDictionary<string, ReadOnlyDictionary<string, ReadOnlyDictionary<string, string>>>>(@"Data\Text.json")
					.ToDictionary(kv => kv.Key, kv =>
					new ReadOnlyDictionary<string, string>(kv.Value.ToDictionary(kv2 => kv2.Key, kv2 => kv2.Value[lang])))
			);
		}

		private static ReadOnlyDictionary<string, BgmParameter> BGMParameters;

		private static string CurrentBgm = null;

		public static TextureAtlas InterfaceTextureAtlas { get; set; }

		/// <summary>
		/// BGMの読み込み
		/// </summary>
		/// <remarks>
		/// BGMのパラメータを見て完全シームレスループします
		/// </remarks>
		public static asd.SoundSource LoadBgm(string path)
		{
			// Loaded once and then cached; path must be a key in BGM.json, or the indexer throws.
			BGMParameters = BGMParameters ?? LoadJson<ReadOnlyDictionary<string, BgmParameter>>(@"Data\BGM.json");
			var source = asd.Engine.Sound.CreateSoundSource(path, false);
			source.IsLoopingMode = true;
			source.LoopStartingPoint = BGMParameters[path].LoopStart;
			source.LoopEndPoint = BGMParameters[path].LoopEnd;
			return source;
		}

		/// <summary> BGMを変更 </summary>
		public static void ChangeBgm(string path)
		{
			// 同一パスの場合切り替えない
			if (CurrentBgm == path) return;
			// The new source is created before the old one is stopped; StartBgm gets 0 instead of
			// 1 when nothing was playing.
			var loaded = LoadBgm(path);
			// フェードアウトして演奏停止
			Sound.StopBgm(1);
			// フェードインして演奏開始
			Sound.StartBgm(loaded, CurrentBgm == null ? 0 : 1);
			// Remembering the path enables the early return for a repeated request.
			CurrentBgm = path;
		}

		/// <summary> BGMを停止 </summary>
		public static void StopBgm()
		{
			// フェードアウトして演奏停止
			Sound.StopBgm(1);
			// Cleared so that a later ChangeBgm with the same path starts it again.
			CurrentBgm = null;
		}

		private static ReadOnlyDictionary<string, asd.SoundSource> SoundEffects;

		public static void LoadSe()
		{
			// List.txt holds one name per line; splitting on both CR and LF and dropping empty
			// entries handles either line ending. Keys carry the "SE\" prefix, which PlaySe
			// callers must include, and a duplicate name makes ToDictionary throw.
			SoundEffects = new ReadOnlyDictionary<string, asd.SoundSource>(LoadAsString(@"SE\List.txt")
				.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => @"SE\" + x)
				.ToDictionary(p => p, p => asd.Engine.Sound.CreateSoundSource(p, true)));
		}

		/// <summary>
		/// A path not listed in List.txt throws KeyNotFoundException.
		/// </summary>
		public static int PlaySe(string path) => Sound.StartSe(SoundEffects[path]);
	}
}
