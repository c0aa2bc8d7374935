/*
 * Plays the game's music (one BGM at a time) and sound effects on AudioSources of its own object.
 * Clips are loaded by name from the "sound/common" assets and kept. The BGM and SFX switches are
 * kept in PlayerPrefs ("BgmEnable", "SfxEnable"); with BGM off the requested track is remembered
 * and PlayBGM() starts it when BGM is switched back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : Singleton<SoundManager>
{
	const string soundBundle = "sound/common";
	const int maxSourcesPerSound = 4;

	static readonly string[] titleSounds = { "bgm_home", "home_sfx", "bgm_intro", "intro_movie_fx", "tap", "tap_back" };
	static readonly string[] episodeSounds = { "bgm_lobby", "main_portal", "worldmap_tap", "worldmap_close", "popup_gift_box" };
	static readonly string[] characterSceneSounds = { "bgm_character" };

	public bool bgmEnable = true;
	public bool sfxEnable = true;

	Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	Dictionary<string, List<AudioSource>> sfxSources = new Dictionary<string, List<AudioSource>>();
	HashSet<string> pausedSounds = new HashSet<string>();
	AudioSource bgmSource;
	string bgmName;
	bool bgmLoop = true;

	protected override void Awake()
	{
		base.Awake();
		readVolumePreset();
	}

	public void readVolumePreset()
	{
		bgmEnable = PlayerPrefs.GetInt("BgmEnable", 1) == 1;
		sfxEnable = PlayerPrefs.GetInt("SfxEnable", 1) == 1;
	}

	public void setBgmEnable(bool enable)
	{
		bgmEnable = enable;
		PlayerPrefs.SetInt("BgmEnable", enable ? 1 : 0);
		PlayerPrefs.Save();
		if (!enable && bgmSource != null)
			bgmSource.Stop();
	}

	public void setSfxEnable(bool enable)
	{
		sfxEnable = enable;
		PlayerPrefs.SetInt("SfxEnable", enable ? 1 : 0);
		PlayerPrefs.Save();
		if (!enable)
			StopAllSound();
	}

	#region Clip
	public void importTitleScene()
	{
		importSounds(titleSounds);
	}

	public void importingEpisodeSound()
	{
		importSounds(episodeSounds);
	}

	public void importCharacterSceneSound()
	{
		importSounds(characterSceneSounds);
	}

	void importSounds(string[] names)
	{
		foreach (string name in names)
			getClip(name);
	}

	AudioClip getClip(string name)
	{
		AudioClip clip;
		if (!clips.TryGetValue(name, out clip) || clip == null)
		{
			clip = Singleton<ResourceManager>.instance.Load<AudioClip>(soundBundle, name);
			if (clip == null)
			{
				Debug.LogWarning("sound not exist : " + name);
				return null;
			}
			clips[name] = clip;
		}
		return clip;
	}
	#endregion

	#region BGM
	// continueIfSame: the same track already playing goes on instead of starting over.
	public void PlayBGM(string name, bool loop, bool continueIfSame = false)
	{
		if (string.IsNullOrEmpty(name))
			return;

		bool same = (name == bgmName);
		bgmName = name;
		bgmLoop = loop;
		if (!bgmEnable)
			return;
		if (same && continueIfSame && bgmSource != null && bgmSource.isPlaying)
			return;

		AudioClip clip = getClip(name);
		if (clip == null)
			return;

		if (bgmSource == null)
			bgmSource = gameObject.AddComponent<AudioSource>();
		bgmSource.Stop();
		bgmSource.clip = clip;
		bgmSource.loop = loop;
		bgmSource.Play();
	}

	// Starts the last requested track again (after BGM was switched back on).
	public void PlayBGM()
	{
		if (bgmName != null)
			PlayBGM(bgmName, bgmLoop, true);
	}

	public void StopBGM()
	{
		bgmName = null;
		if (bgmSource != null)
			bgmSource.Stop();
	}
	#endregion

	#region SFX
	// overlap: a sound already playing keeps on and another copy starts (typing, UI taps);
	// otherwise it starts over.
	public void PlaySound(string name, bool loop = false, float delay = 0f, bool overlap = false)
	{
		if (!sfxEnable || string.IsNullOrEmpty(name))
			return;

		if (pausedSounds.Remove(name))
		{
			foreach (AudioSource paused in sfxSources[name])
				paused.UnPause();
			return;
		}

		AudioClip clip = getClip(name);
		if (clip == null)
			return;

		AudioSource source = getSource(name, overlap);
		source.Stop();
		source.clip = clip;
		source.loop = loop;
		source.PlayDelayed(delay);
	}

	AudioSource getSource(string name, bool overlap)
	{
		List<AudioSource> sources;
		if (!sfxSources.TryGetValue(name, out sources))
		{
			sources = new List<AudioSource>();
			sfxSources.Add(name, sources);
		}

		if (sources.Count > 0 && !overlap)
			return sources[0];

		AudioSource free = sources.Find(s => !s.isPlaying);
		if (free != null)
			return free;
		if (sources.Count >= maxSourcesPerSound)
		{
			// All copies busy: the oldest one starts over.
			free = sources[0];
			sources.RemoveAt(0);
			sources.Add(free);
			return free;
		}

		free = gameObject.AddComponent<AudioSource>();
		sources.Add(free);
		return free;
	}

	// pause: the next PlaySound of this name resumes it where it was.
	public void StopSound(string name, bool pause = false)
	{
		List<AudioSource> sources;
		if (string.IsNullOrEmpty(name) || !sfxSources.TryGetValue(name, out sources))
			return;

		if (pause)
			pausedSounds.Add(name);
		else
			pausedSounds.Remove(name);
		foreach (AudioSource source in sources)
		{
			if (pause)
				source.Pause();
			else
				source.Stop();
		}
	}

	public bool IsPlayingSound(string name)
	{
		List<AudioSource> sources;
		if (string.IsNullOrEmpty(name) || !sfxSources.TryGetValue(name, out sources))
			return false;
		return sources.Exists(s => s.isPlaying);
	}

	// Stops every sound effect; the BGM goes on.
	public void StopAllSound()
	{
		pausedSounds.Clear();
		foreach (List<AudioSource> sources in sfxSources.Values)
		{
			foreach (AudioSource source in sources)
				source.Stop();
		}
	}
	#endregion
}
