/*
 * Plays background music and sound effects from clips loaded out of Resources under "Audio/", with
 * AudioConsts supplying the clip paths. Music alternates between two AudioSources: a new track
 * starts on the inactive one, an iTween value tween crossfades their volumes, and FadeComplete
 * swaps the active and inactive references. Sound effects play on one dedicated source, or through
 * a temporary one-shot source when it is busy, and each clip loaded by name is cached in
 * SoundBank. Mute state follows the player's settings on each PLAYER_SETTING_UPDATED broadcast
 * until code sets a mute property directly. Startup must run first, since it assigns the channels,
 * creates the cache and sets the Started status that the settings handler checks.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DorvaDex;

/// <summary>
/// Paths are relative to "Audio/" in Resources, because GetSound adds that prefix, so SOUND_ATTACK
/// loads "Audio/Combat/cardbabies_card_take_damage"; the first segment names the subfolder.
/// </summary>
public class AudioConsts
{
	// Store
	public const string SOUND_OUT_OF_CURRENCY = "Store/cardbabies_out_of_coins_gems";
	public const string SOUND_REWARD_ITEM = "Store/cardbabies_reveal_reward";
	public const string SOUND_CARD_OPENING_COMMON = "Store/cardbabies_pack_open_common";
	public const string SOUND_CARD_OPENING_RARE = "Store/cardbabies_pack_open_rare";
	public const string SOUND_CARD_OPENING_EPIC = "Store/cardbabies_pack_open_epic";
	public const string SOUND_CARD_OPENING_LEGENDARY = "Store/cardbabies_pack_open_legendary";
	public const string SOUND_PACK_OPENING = "Store/cardbabies_pack_open_intro";

	// Card Crafting
	public const string SOUND_REFRESH_OPPONENT = "PvP/cardbabies_refresh_opponent";
	public const string SOUND_HERO_UNLOCK = "PvP/sfx_throwdown_hero-unlock";

	public const string SOUND_UPGRADE_CARD = "UpgradeRecycle/cardbabies_upgrade";
	public const string SOUND_RECYCLE_CARD = "UpgradeRecycle/cardbabies_recycle";
	public const string SOUND_FUSION_CARD = "UpgradeRecycle/sfx_throwdown_fusion";
		
	public const string SOUND_MYTHIC_CRAFT = "UpgradeRecycle/sfx_throwdown_mythic_crafting";
	public const string SOUND_MYTHIC_UPGRADE = "UpgradeRecycle/sfx_throwdown_mythic_upgrade";
	public const string SOUND_STONE_CONVERSION = "UpgradeRecycle/sfx_throwdown_rocks_to_shards";

	// Research
	public const string SOUND_RESEARCH_START = "Research/cardbabies_start_research";
	public const string SOUND_RESEARCH_FINISH = "Research/cardbabies_finish_research";
	public const string SOUND_RESEARCH_REVEAL = "Research/cardbabies_discover_rarity_combo";

	// Map
	public const string SOUND_SWIPE_CAMPAIGN = "Map/cardbabies_swipe_through_levels";
	public const string SOUND_ISLAND_UNLOCK = "Map/cardbabies_adventure_world_unlock";	
	public const string SOUND_NODE_UNLOCK = "Map/cardbabies_adventure_level_unlock";	
	public const string SOUND_MASTERY_COMPLETED = "Map/sfx_throwdown_boss-node-fill";
	public const string SOUND_ONYX_COMPLETED = "Map/sfx_onyx_star";

	// Cliffs War
	public const string SOUND_CLIFF_MOVE = "GuildWar/SFX_island_move";
	public const string SOUND_CLIFF_EXPLOSION_1 = "GuildWar/SFX_explosion1";
	public const string SOUND_CLIFF_EXPLOSION_2 = "GuildWar/SFX_explosion2";

	public const string SOUND_GUILD_WAR_MATCH_START = "GuildWar/stg_sollenex_throwdown_battle_start"; 
	 
	// Combat
	public const string SOUND_ATTACK                                  = "Combat/cardbabies_card_take_damage";
	public const string SOUND_COMBO                                   = "Combat/cardbabies_card_combine";

	public const string SOUND_EPIC_DROP                               = "Combat/Epic_Drop";
	public const string SOUND_SUPER_RARE_DROP                         = "Combat/Super_Rare_Drop";
	public const string SOUND_RARE_DROP                               = "Combat/Rare_Drop";
	public const string SOUND_BASIC_DROP                              = "Combat/Basic_Drop";

	public const string SOUND_DEAL_CARDS                              = "Combat/cardbabies_dealing_cards";
	public const string SOUND_COMBO_MENU                              = "Combat/cardbabies_combo_menu";
	public const string SOUND_SELECT_CARD                             = "Combat/cardbabies_select_card";
	public const string SOUND_PLAY_CARD                               = "Combat/cardbabies_play_card";
	public const string SOUND_CARD_DESTROY                            = "Combat/sfx_throwdown_destroy-card";
	public const string SOUND_LEADER_DAMAGED                          = "Combat/cardbabies_leader_take_damage";
	public const string SOUND_LEADER_HEAL                             = "Combat/cardbabies_leader_gains_health";
	public const string SOUND_OPPONENT_FLIP                           = "Combat/cardbabies_card_opponent_flip";

	//Skills
	public const string SOUND_SKILL_PUNCH 							  = "Combat/cardbabies_strike";
	public const string SOUND_SKILL_CRIPPLE 						  = "Combat/cardbabies_cripple";
	public const string SOUND_SKILL_BOMB 							  = "Combat/cardbabies_bomb";
	public const string SOUND_SKILL_FART 							  = "Combat/cardbabies_fart";
	public const string SOUND_SKILL_POKE 							  = "Combat/cardbabies_poke";

	public const string SOUND_SKILL_PAYBACK 						  = "Combat/sfx_throwdown_payback";
	public const string SOUND_SKILL_BLOCK 							  = "Combat/sfx_throwdown_sturdy_appear";
	
	public const string SOUND_SKILL_ENERGIZE                          = "Combat/cardbabies_energize";
	public const string SOUND_SKILL_HEAL                              = "Combat/cardbabies_heal";
	public const string SOUND_SKILL_LEECH                             = "Combat/cardbabies_leech";
	public const string SOUND_SKILL_INSPIRE                           = "Combat/cardbabies_inspire";
	public const string SOUND_SKILL_SLOW                              = "Combat/cardbabies_slow";
	public const string SOUND_SKILL_BARRIER                           = "Combat/cardbabies_barrier";
	public const string SOUND_SKILL_BARRIER_BLOCK                     = "Combat/sfx_shield_card_hit";
	public const string SOUND_SKILL_CHARGE                            = "Combat/cardbabies_charge";
	public const string SOUND_SKILL_JAB_BODYGUARD					  = "Combat/cardbabies_jab_bodyguard";
	public const string SOUND_SKILL_JAB_BARRIER						  = "Combat/cardbabies_jab_barrier";
	public const string SOUND_SKILL_JAB								  = "Combat/cardbabies_jab";
	public const string SOUND_SKILL_RALLY                             = "Combat/cardbabies_rally";
	public const string SOUND_SKILL_STURDY                            = "Combat/cardbabies_sturdy";

	public const string SOUND_SKILL_GIVE_ACTOR                        = "Combat/sfx_give_actor";
	public const string SOUND_SKILL_GIVE_PROJECTILE                   = "Combat/sfx_give_projectile_throw";
	public const string SOUND_SKILL_GIVE_TARGET                       = "Combat/sfx_give_projectile_land";

	public const string SOUND_SKILL_HIJACK                            = "Combat/sfx_hijack";

	public const string SOUND_SKILL_BODYGUARD						  = "Combat/sfx_bodyguard_up";
	public const string SOUND_SKILL_BODYGUARD_BLOCK					  = "Combat/sfx_bodyguard_impact";

	public const string SOUND_DEFEAT_EXPLOSION1                       = "Combat/sfx_throwdown_defeat-explosions1";
	public const string SOUND_DEFEAT_EXPLOSION2                       = "Combat/sfx_throwdown_defeat-explosions2";
	public const string SOUND_DEFEAT_EXPLOSION3                       = "Combat/sfx_throwdown_defeat-explosions3";

	/// <summary>
	/// Played as a sound, this loads "Audio/Music/stg_sollenex_card_babies_win", the same folder
	/// PlayMusic reads from.
	/// </summary>
	public const string SOUND_VICTORY                                 = "Music/stg_sollenex_card_babies_win";
	public const string SOUND_DEFEAT                                  = "Music/stg_sollenex_card_babies_lose";

	// UI
	public const string SOUND_BUTTON_TAP							  = "UI/cardbabies_button_tap";
	public const string SOUND_SCREEN_CHANGE							  = "UI/cardbabies_screen_change";
	public const string SOUND_POPUP_OPEN							  = "UI/cardbabies_popup_open";
	public const string SOUND_POPUP_CLOSE							  = "UI/cardbabies_popup_close";
	public const string SOUND_SWIPE									  = "UI/cardbabies_swipe";
	public const string SOUND_QUEST_PROGRESS						  = "UI/cardbabies_quest_progress";
	public const string SOUND_QUEST_COMPLETE						  = "UI/cardbabies_quest_complete";
	public const string SOUND_CRATE_OPEN							  = "UI/cardbabies_crate_open";
	public const string SOUND_CRATE_OPEN_INTRO						  = "UI/cardbabies_crate_open_intro";
	public const string SOUND_DECK_SCROLL							  = "UI/cardbabies_deck_scroll";
	public const string SOUND_CLOUD_ENTER							  = "UI/sfx_throwdown_cloud-transition_open";
	public const string SOUND_CLOUD_LEAVE							  = "UI/sfx_throwdown_cloud-transition_close";

	// Tutorial
	public const string SOUND_IP_INTRO                                = "Tutorial/cardbabies_reveal_enemy_appear";
	public const string SOUND_SELECT_HERO                             = "Tutorial/cardbabies_tutorial_select_character_slide_in";
	public const string SOUND_CHARACTER_SLIDE_IN                      = "Tutorial/cardbabies_tutorial_character_slide_in";
	public const string SOUND_BOUNCING_ARROW                          = "Tutorial/cardbabies_tutorial_help_arrow";

	public const string SOUND_INTRO_VIDEO                             = "Tutorial/cardbabies_intro";
}

[AddComponentMenu("Tyrant/Managers/Audio Manager")]
public class AudioManager : GameManager
{
	/// <summary>
	/// These two are the crossfade channels; which one currently plays the heard track is tracked
	/// in _activeMusicSource and flips after every track change, so either field may hold it.
	/// </summary>
	public AudioSource musicSource;
	public AudioSource musicSource2;
	/// <summary>
	/// Dedicated effects channel; its mute flag is SoundMuted, and its position and volume are
	/// reused for overlapping one-shot clips.
	/// </summary>
	public AudioSource soundfxSource;

	/// <summary>
	/// Maps a clip name, without the "Audio/" prefix, to its loaded clip; only successful loads are
	/// stored, and Startup creates it.
	/// </summary>
	public Dictionary<string, AudioClip>  SoundBank;
	/// <summary>
	/// Fallback played when a sound is missing and playDefault is true; leaving it null turns the
	/// fallback off.
	/// </summary>
	public AudioClip DefaultSound;
	/// <summary>
	/// Seconds used both for the crossfade between tracks and for the fade-in after the app
	/// resumes.
	/// </summary>
	public float MusicCrossFadeTime = 2f;

	/// <summary>
	/// Track names under "Audio/Music/", passed to PlayMusic by the matching Play...Music methods.
	/// </summary>
	public string BGMusic;
	public string BGCombat;
	public string BGBoss;
	public string BGVictory;
	public string BGDefeat;

	public bool MusicMuted
	{
		// Reads true only when both channels are muted; a single muted channel counts as unmuted.
		get { return musicSource.mute && musicSource2.mute; }
		set
		{
			// Any assignment sets this flag; OnPlayerSettingUpdated clears it again after its own
			// assignment. Once set, the player setting no longer overrides music mute.
			_musicSet = true;
			musicSource.mute = value;
			musicSource2.mute = value;
		}
	}

	public bool SoundMuted
	{
		get { return soundfxSource.mute; }
		set
		{
			// As with MusicMuted, any assignment stops the player setting from controlling sound
			// mute afterwards.
			_soundSet = true;
			soundfxSource.mute = value;
		}
	}

	bool _musicSet;
	bool _soundSet;

	/// <summary>
	/// _activeMusicSource holds the track being heard and _inactiveMusicSource receives the next
	/// one; FadeComplete swaps them.
	/// </summary>
	protected AudioSource _activeMusicSource;
	protected AudioSource _inactiveMusicSource;
	/// <summary>
	/// Set while the post-pause fade-in runs, so further pause events are ignored until
	/// FadeResumeComplete clears it.
	/// </summary>
	protected bool        _appResuming;

	public override void Startup()
	{
		_activeMusicSource   = musicSource;
		_inactiveMusicSource = musicSource2;

		SoundBank = new Dictionary<string, AudioClip>();
		// Status has to be Started before OnPlayerSettingUpdated runs, since it returns early
		// otherwise; this is how the initial mute state comes from the player settings.
		_status = TManagerStatus.Started;

		OnPlayerSettingUpdated();
		PlayDefaultMusic();
	}

	private void OnEnable()
	{
		// OnEnable can run before Startup; the status check in the handler turns such early
		// broadcasts into no-ops.
		Messenger.AddListener("PLAYER_SETTING_UPDATED", OnPlayerSettingUpdated);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener("PLAYER_SETTING_UPDATED", OnPlayerSettingUpdated);
	}
	
	public override void Shutdown()
	{
		// From here on, settings broadcasts are ignored by OnPlayerSettingUpdated.
		_status = TManagerStatus.Shutdown;
	}

	private void OnPlayerSettingUpdated()
	{
		if (_status != TManagerStatus.Started)
		{
			return;
		}

		// Mute is the inverse of the setting: SoundSetting true means sound on, so SoundMuted
		// becomes false.
		if(!_soundSet)
		{
			SoundMuted = !Managers.Player.SoundSetting;
			_soundSet = false;
		}

		if(!_musicSet)
		{
			MusicMuted = !Managers.Player.MusicSetting;
			_musicSet = false;
		}
	}

	/// <summary>
	/// Unity calls this with true when the app is paused and with false when it resumes.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		// Events are ignored during a resume fade and before Startup has chosen an active channel.
		if (_appResuming || _activeMusicSource == null)
		{
			return;
		}

		if (paused)
		{
			// Pausing only silences the active channel without stopping it; the volume comes back
			// through the fade on resume.
			_activeMusicSource.volume = 0;
		}
		else
		{
			// NOTE: _appResuming gets reset inside DoResumeFade on its OnComplete hook.
			_appResuming = true;
			DoResumeFade();
		}
	}

	private void DoResumeFade()
	{
		if (_activeMusicSource == null)
		{
			_appResuming = false;
			return;
		}

		// Volume stays at zero through the 0.1 s delay, then the tween raises it from 0.1 to 1
		// over MusicCrossFadeTime; with the default 2 s the track reaches full volume about 2.1 s
		// after resuming.
		_activeMusicSource.volume = 0;

		Hashtable hash = new Hashtable();
		hash.Add("from", 0.1f);
		hash.Add("to", 1.0f);
		hash.Add("delay", 0.1f);
		hash.Add("time", MusicCrossFadeTime);
		// iTween calls these by method name on this gameObject, so renaming FadeResumeCallBack or
		// FadeResumeComplete breaks the fade.
		hash.Add("onupdate", "FadeResumeCallBack");
		hash.Add("oncomplete", "FadeResumeComplete");
		
		iTween.ValueTo(gameObject, hash);
	}

	private void FadeResumeCallBack(float newValue)
	{
		_activeMusicSource.volume = newValue;
	}

	private void FadeResumeComplete()
	{
		_appResuming = false;
	}

	public void MuteAll()
	{
		MusicMuted = true;
		SoundMuted = true;
	}

	public void PlayBossMusic () 
	{
		PlayMusic(BGBoss);
	}

	public void PlayCombatMusic()
	{
		PlayMusic(BGCombat);
	}

	public void PlayDefaultMusic()
	{
		PlayMusic(BGMusic);	
	}

	/// <summary>
	/// As an iterator this does nothing unless started with StartCoroutine. StopMusic comes first,
	/// so the default track restarts even if it was already playing, and switches in without a
	/// crossfade because nothing is audible.
	/// </summary>
	public IEnumerator PlayDefaultMusicWithDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		StopMusic();
		PlayDefaultMusic();
	}

	/// <summary>
	/// Names are relative to "Audio/Music/"; the clip loads asynchronously, so the switch happens
	/// after this call returns.
	/// </summary>
	public void PlayMusic(string clipname)
	{
		if (musicSource == null)
		{
			Debug.LogError("music source not set");
		}

		StartCoroutine(PlayMusicRoutine("Audio/Music/" + clipname));
	}

	private IEnumerator PlayMusicRoutine(string clipPath)
	{
		var request = Resources.LoadAsync<AudioClip>(clipPath);
		yield return request;
		var clip = (AudioClip)request.asset;

		// A track already audible on either channel is left alone, so repeated requests do not
		// restart it.
		if ((_activeMusicSource.clip == clip && _activeMusicSource.isPlaying) || 
			(_inactiveMusicSource.clip == clip && _inactiveMusicSource.isPlaying))
		{
			Debug.Log("Cannot play music " + clip.name + " because it is already playing.");
			yield break;
		}

		_inactiveMusicSource.clip = clip;
		_inactiveMusicSource.Play();

		// Crossfades only if the old track is audible; otherwise FadeCallBack(1f) puts the new
		// channel at full volume and the old at 0, and FadeComplete swaps them at once.
		if (_activeMusicSource.isPlaying)
		{
			DoFade();
		}
		else
		{
			FadeCallBack(1f);
			FadeComplete();
		}
	}

	public void DoFade()
	{
		Debug.Log("Fading music out");
		// The tween raises the incoming channel from 0.1 to 1 while FadeCallBack sets the outgoing
		// one to 1 minus that value, so at 0.4 the old track plays at 0.6.
		_inactiveMusicSource.volume = 0;
		
		Hashtable hash = new Hashtable();
		hash.Add("from", 0.1f);
		hash.Add("to", 1.0f);
		hash.Add("time", MusicCrossFadeTime);
		hash.Add("onupdate", "FadeCallBack");
		hash.Add("oncomplete", "FadeComplete");
		
		iTween.ValueTo(gameObject, hash);
	}

	private void FadeCallBack(float newValue)
	{
		_inactiveMusicSource.volume = newValue;
		_activeMusicSource.volume = 1 - newValue;
	}

	private void FadeComplete()
	{
		// The old track stops only once the fade ends; the swap then makes the new track the one
		// that Stop, Pause and Resume act on.
		_activeMusicSource.Stop();

		AudioSource tempSource = _inactiveMusicSource;
		_inactiveMusicSource   = _activeMusicSource;
		_activeMusicSource     = tempSource;
	}


	/// <summary>
	/// Acts on the active channel only; during a crossfade the incoming track on the other channel
	/// keeps playing.
	/// </summary>
	public void StopMusic()
	{
		_activeMusicSource.Stop();
	}

	/// <summary>
	/// Iterator; it waits and stops only when run with StartCoroutine.
	/// </summary>
	public IEnumerator StopMusicAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		_activeMusicSource.Stop();
	}

	public void PauseMusic()
	{
		_activeMusicSource.Pause();
	}

	public void ResumeMusic()
	{
		_activeMusicSource.Play();
	}

	// Plays an AudioClip as a Sound
	//-----------------------------------------------------------------------------
	public void PlaySound(AudioClip clip)
	{
		PlaySound(clip, true);
	}

	// Plays an AudioClip as a Sound
	//-----------------------------------------------------------------------------
	public void PlaySound(AudioClip clip, bool playDefault)
	{
		// Muting skips both the requested clip and the default fallback.
		if(SoundMuted)
		{
			return;
		}

		// The default plays through its own PlaySound call, and execution then continues below
		// with the null clip.
		if (clip == null && playDefault)
		{
			PlaySoundDefault();
		}

		// An idle dedicated source takes the clip, which lets StopSound stop it; when it is busy,
		// PlayClipAtPoint creates a temporary source at its position and volume, so sounds overlap
		// instead of cutting each other off.
		if (soundfxSource != null && !soundfxSource.isPlaying)
		{			
			soundfxSource.clip = clip;
			soundfxSource.Play();
		}
		else if (clip != null)
		{
			AudioSource.PlayClipAtPoint(clip, soundfxSource.transform.position, soundfxSource.volume);
		}
	}

	// Plays an Audio file as a Sounds
	// where the Audio file path contains the Resources path
	//-----------------------------------------------------------------------------
	public void PlaySound(string clipName)
	{
		PlaySound(clipName, true);
	}

	// Plays an Audio file as a Sounds
	// where the Audio file path contains the Resources path
	//-----------------------------------------------------------------------------
	public void PlaySound(string clipName, bool playDefault)
	{
		// The sound starts after its clip has loaded, not during this call.
		StartCoroutine(PlaySoundAsync(clipName, playDefault));
	}

	// Plays an Audio file as a Sounds
	// where the Audio file path contains the Resources path
	//-----------------------------------------------------------------------------
	public IEnumerator PlaySoundWithDelay(string clipName, bool playDefault, float delay)
	{
		// Iterator; the delay and the sound only happen when it is started with StartCoroutine.
		yield return new WaitForSeconds(delay);
		PlaySound(clipName, playDefault);
	}

	// Plays an Audio file as a Sounds
	// where the Audio file path contains the Resources path
	//-----------------------------------------------------------------------------
	private IEnumerator PlaySoundAsync(string clipName, bool playDefault)
	{
		AudioClip clip = null;
		// Unity runs the nested GetSound iterator to completion first; the lambda stores the clip,
		// which stays null if GetSound ended without calling back.
		yield return GetSound(clipName, (_clip)=>clip = _clip);

		if (clip != null)
		{
			PlaySound(clip);
		}
		else if (playDefault)
		{
			PlaySoundDefault();
		}
	}

	// Loads an Audio file, where the Audio file path contains the Resources path
	//-----------------------------------------------------------------------------
	private IEnumerator GetSound(string clipName, Action<AudioClip> callback)
	{
		// Empty names, and calls made before Startup creates SoundBank, end without invoking
		// callback, which PlaySoundAsync treats as a missing clip.
		if (String.IsNullOrEmpty(clipName) || SoundBank == null)
		{
			yield break;
		}

		AudioClip clip = null;
		if (SoundBank.ContainsKey(clipName))
		{
			clip = SoundBank[clipName];
		}
		else
		{
			// A cache miss loads "Audio/" plus the name, so "UI/cardbabies_swipe" becomes
			// "Audio/UI/cardbabies_swipe".
			var request = Resources.LoadAsync<AudioClip>("Audio/" + clipName);
			yield return request;
			clip = (AudioClip) request.asset;

			// Failed loads are not cached, so each later request for that name tries the load
			// again and logs the warning again.
			if (clip == null)
			{
				_Log<SLog.Assets>.Warn("Missing sound: {0}", clipName);
				yield break;
			}

			SoundBank[clipName] = clip;
		}

        callback(clip);
	}

	public void PlaySoundDefault()
	{
		// This guard also ends the chain: PlaySound(DefaultSound) passes playDefault true, which
		// calls back here only when the clip is null.
		if (DefaultSound == null)
		{
			return;
		}

		PlaySound(DefaultSound);
	}

	public void StopSound(string clipName)
	{
		if (String.IsNullOrEmpty(clipName))
		{
			return;
		}

		// Only the dedicated source can be stopped; clips handed to PlayClipAtPoint while it was
		// busy keep playing.
		if (!soundfxSource.isPlaying)
		{
			return;
		}

		// Names never loaded are absent from SoundBank and ignored; the source stops only if its
		// current clip is the cached one for this name.
		if (SoundBank.ContainsKey(clipName) && soundfxSource.clip == SoundBank[clipName])
		{
			soundfxSource.Stop();
		}
	}


	/// <param name="range">Range is exclusive</param>
	public string RandomizeClip(string clipName, int range)
	{
		string result = string.Empty;
		if (clipName != null)
		{
			// Unity's integer Random.Range excludes the maximum, so range 4 gives a suffix of 1, 2
			// or 3, and "Combat/cardbabies_fart" may become "Combat/cardbabies_fart_2". A null
			// name returns an empty string, which PlaySound treats as a missing clip.
			result = clipName + "_" + UnityEngine.Random.Range(1, range);
		}
		return result;
	}
}
