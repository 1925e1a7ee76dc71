/*
 * Wraps engine playback with stored 0 to 100 volumes for sound effects and background music,
 * tracking the current BGM id so volume changes and stops reach it.
 */
using asd;

namespace sollavex.Altseed
{
    public static class Sound
    {
		public static int SeVolume
		{
			get
			{
				return _SeVolume;
			}
			set
			{
				_SeVolume = MathHelper.Clamp(value, 100, 0);
			}
		}
		public static int BgmVolume
		{
			get
			{
				return _BgmVolume;
			}
			set
			{
				_BgmVolume = MathHelper.Clamp(value, 100, 0);
				if(CurrentBgm != null)
				{
					// Applied at once to the playing BGM, scaled to 0 to 1; 80 becomes 0.8.
					Engine.Sound.SetVolume((int)CurrentBgm, (float)_BgmVolume / 100);
				}
			}
		}
		static int _SeVolume = 100;
		static int _BgmVolume = 100;
		static int? CurrentBgm = null;

		public static int StartSe(SoundSource src)
		{
			var id = Engine.Sound.Play(src);
			// Volume is set only at start; later SeVolume changes leave playing effects unchanged.
			Engine.Sound.SetVolume(id, (float)SeVolume / 100);
			return id;
		}
		public static void StopSe(int id)
		{
			Engine.Sound.Stop(id);
		}

		public static void StartBgm(SoundSource src, float? fade = null)
		{
			var id = Engine.Sound.Play(src);
			// A non-positive id counts as failed playback and clears the tracked id. A BGM already
			// playing is not stopped here; its id is simply replaced.
			if (id > 0)
			{
				CurrentBgm = id;
				Engine.Sound.SetVolume((int)CurrentBgm, (float)BgmVolume / 100);
				if (fade != null) Engine.Sound.FadeIn((int)CurrentBgm, (float)fade);
			}
			else
			{
				CurrentBgm = null;
			}
		}
		public static void StopBgm(float? fade = null)
		{
			if (CurrentBgm != null && Engine.Sound.GetIsPlaying((int)CurrentBgm))
			{
				if (fade != null) Engine.Sound.FadeOut((int)CurrentBgm, (float)fade);
				else Engine.Sound.Stop((int)CurrentBgm);
				// Cleared even while a fade-out runs, so later volume changes no longer reach the
				// fading track.
				CurrentBgm = null;
			}
		}
	}
}
