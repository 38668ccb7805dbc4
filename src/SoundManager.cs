using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays clips from Resources/Sounds on a pool of AudioSources, one clip per source. Clips are
/// loaded once and cached by name.
/// </summary>
public class SoundManager : SingletonBehaviour<SoundManager>
{
	private const int MAX_SOURCES = 24;

	private class Channel
	{
		public AudioSource Source;
		public string Name;
	}

	private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
	private readonly List<Channel> _channels = new List<Channel>();

	public AudioClip GetClip(string name)
	{
		AudioClip clip;
		if (!_clips.TryGetValue(name, out clip))
		{
			clip = Resources.Load<AudioClip>(Sounds.PATH + name);
			_clips[name] = clip;
		}
		return clip;
	}

	/// <summary>
	/// Plays the named clip after delay seconds and returns the source it plays on, or null when
	/// there is no such clip.
	/// </summary>
	public AudioSource Play(string name, HSAudioClipVO vo, float delay = 0f, float pitch = 1f)
	{
		AudioClip clip = GetClip(name);
		if (clip == null)
		{
			return null;
		}

		Channel channel = GetFreeChannel();
		channel.Name = name;

		AudioSource source = channel.Source;
		source.clip = clip;
		source.volume = vo.Volume;
		source.loop = vo.Loop;
		source.pitch = pitch;

		if (delay > 0f)
		{
			source.PlayDelayed(delay);
		}
		else
		{
			source.Play();
		}

		return source;
	}

	public bool IsPlaying(string name)
	{
		for (int i = 0; i < _channels.Count; i++)
		{
			if (_channels[i].Name == name && _channels[i].Source.isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	public void Stop(string name)
	{
		for (int i = 0; i < _channels.Count; i++)
		{
			if (_channels[i].Name == name)
			{
				_channels[i].Source.Stop();
			}
		}
	}

	private Channel GetFreeChannel()
	{
		for (int i = 0; i < _channels.Count; i++)
		{
			if (!_channels[i].Source.isPlaying)
			{
				return _channels[i];
			}
		}

		if (_channels.Count < MAX_SOURCES)
		{
			Channel created = new Channel();
			created.Source = gameObject.AddComponent<AudioSource>();
			created.Source.playOnAwake = false;
			_channels.Add(created);
			return created;
		}

		// All busy: the oldest non-looping channel is taken over.
		for (int i = 0; i < _channels.Count; i++)
		{
			if (!_channels[i].Source.loop)
			{
				Channel reused = _channels[i];
				_channels.RemoveAt(i);
				_channels.Add(reused);
				reused.Source.Stop();
				return reused;
			}
		}

		return _channels[0];
	}
}
