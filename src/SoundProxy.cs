using UnityEngine;
using DG.Tweening;

/// <summary>
/// The game's one way to play sound: effects go through SoundManager's pool, the music plays on
/// a source of its own. The music volume follows the current state: muted, stopped until a rank
/// sticker is claimed, lowered while a puzzle is played, or faded by hand.
/// </summary>
public class SoundProxy : SingletonBehaviour<SoundProxy>
{
	public const float BUTTON_VOLUME = 0.5f;
	public const float REGULAR_MUSIC_VOLUME = 0.3f;
	public const float IN_GAME_MUSIC_FACTOR = 0.5f;

	private const float MUSIC_FADE_TIME = 0.5f;
	private const float PITCH_VARIATION = 0.05f;

	private AudioSource _music;
	private Tween _musicTween;
	private float _musicVolume = REGULAR_MUSIC_VOLUME;
	private bool _muted;
	private bool _inGame;
	private bool _waitingForRank;
	private int _foldSoundFrame = -1;

	protected override void OnSingletonMade()
	{
		base.OnSingletonMade();
		// The saved volume holds from the start, not only once the settings' slider moves.
		AudioListener.volume = AbstractSingleton<SaveLoadManager>.Instance.GetVolume();
	}

	#region effects

	public AudioSource PlaySFX(string name, float volume = 1f, float delay = 0f, bool loop = false, bool randomPitch = false)
	{
		HSAudioClipVO vo = new HSAudioClipVO();
		vo.Volume = volume;
		vo.Loop = loop;

		float pitch = randomPitch ? Random.Range(1f - PITCH_VARIATION, 1f + PITCH_VARIATION) : 1f;
		return AbstractSingleton<SoundManager>.Instance.Play(name, vo, delay, pitch);
	}

	/// <summary>
	/// Plays the clip only when it is not already playing, so repeated calls do not stack.
	/// </summary>
	public AudioSource PlaySFXOnce(string name, float volume = 1f, float delay = 0f, bool loop = false, bool randomPitch = false)
	{
		if (AbstractSingleton<SoundManager>.Instance.IsPlaying(name))
		{
			return null;
		}
		return PlaySFX(name, volume, delay, loop, randomPitch);
	}

	public AudioSource PlayRandomSound(string[] names, float volume = 1f, float delay = 0f, bool loop = false, bool randomPitch = false)
	{
		if (names == null || names.Length == 0)
		{
			return null;
		}
		return PlaySFX(names[Random.Range(0, names.Length)], volume, delay, loop, randomPitch);
	}

	/// <summary>
	/// Plays one of the clips only when none of the group is playing.
	/// </summary>
	public AudioSource PlayRandomSoundOnce(string[] names, float volume = 1f, float delay = 0f, bool loop = false, bool randomPitch = false)
	{
		if (names == null)
		{
			return null;
		}

		for (int i = 0; i < names.Length; i++)
		{
			if (AbstractSingleton<SoundManager>.Instance.IsPlaying(names[i]))
			{
				return null;
			}
		}
		return PlayRandomSound(names, volume, delay, loop, randomPitch);
	}

	public AudioSource PlayWhoosh(float volume, float delay = 0f)
	{
		return PlayRandomSound(Sounds.WHOOSHES, volume, delay, false, true);
	}

	/// <summary>
	/// A fold wave starts many transitions in one frame; only the first of a frame is heard.
	/// </summary>
	public AudioSource PlayFoldStartSound(float volume)
	{
		if (_foldSoundFrame == Time.frameCount)
		{
			return null;
		}
		_foldSoundFrame = Time.frameCount;
		return PlayRandomSound(Sounds.FOLD_STARTS, volume, 0f, false, true);
	}

	#endregion

	#region music

	/// <summary>
	/// Starts the music from its beginning at volume after delay seconds. It also ends a wait for
	/// a rank sticker.
	/// </summary>
	public void PlayIntro(float volume, float delay = 0f)
	{
		_waitingForRank = false;
		_musicVolume = volume;
		KillMusicTweens();

		AudioSource music = GetMusicSource();
		music.clip = AbstractSingleton<SoundManager>.Instance.GetClip(Sounds.MUSIC_MAIN);
		music.loop = true;
		music.volume = TargetMusicVolume();

		if (delay > 0f)
		{
			music.PlayDelayed(delay);
		}
		else
		{
			music.Play();
		}
	}

	public void PlayIntroDelayed(float delay)
	{
		PlayIntro(REGULAR_MUSIC_VOLUME, delay);
	}

	public void FadeAllMusic(float volume, float duration)
	{
		FadeMusicTo(volume, duration);
	}

	public void StopAllMusic()
	{
		KillMusicTweens();
		if (_music != null)
		{
			_music.Stop();
		}
	}

	/// <summary>
	/// The music stays off until PlayIntro runs again, which the rank popup does when its sticker
	/// is claimed.
	/// </summary>
	public void StopMusicUntilRankGet()
	{
		_waitingForRank = true;
		StopAllMusic();
	}

	public void RegularMusicVolume()
	{
		_musicVolume = REGULAR_MUSIC_VOLUME;
		FadeMusicTo(TargetMusicVolume(), MUSIC_FADE_TIME);
	}

	public void MuteMusic()
	{
		_muted = true;
		FadeMusicTo(0f, 0f);
	}

	public void UnmuteMusic()
	{
		_muted = false;
		FadeMusicTo(TargetMusicVolume(), MUSIC_FADE_TIME);
	}

	/// <summary>
	/// Music plays softer while a puzzle is open.
	/// </summary>
	public void ToggleInGame(bool inGame)
	{
		_inGame = inGame;
		FadeMusicTo(TargetMusicVolume(), MUSIC_FADE_TIME);
	}

	private float TargetMusicVolume()
	{
		if (_muted || _waitingForRank)
		{
			return 0f;
		}
		return _musicVolume * (_inGame ? IN_GAME_MUSIC_FACTOR : 1f);
	}

	private void FadeMusicTo(float volume, float duration)
	{
		AudioSource music = GetMusicSource();
		if (_musicTween != null)
		{
			_musicTween.Kill();
			_musicTween = null;
		}

		if (duration <= 0f)
		{
			music.volume = volume;
			return;
		}

		_musicTween = DOTween.To(() => music.volume, v => music.volume = v, volume, duration);
	}

	private void KillMusicTweens()
	{
		if (_musicTween != null)
		{
			_musicTween.Kill();
			_musicTween = null;
		}
	}

	private AudioSource GetMusicSource()
	{
		if (_music == null)
		{
			_music = gameObject.AddComponent<AudioSource>();
			_music.playOnAwake = false;
			_music.loop = true;
		}
		return _music;
	}

	#endregion
}
