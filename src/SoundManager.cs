/*
 * Plays sounds looked up by GameSound through a persistent static instance, plus menu music or
 * wind on a separate source that can fade out. Positional sounds become 2D one-shots scaled by
 * horizontal distance from the followed player when there is one, and world-space clips otherwise.
 * Most static methods need Awake to have run, since only PlayMenuSoundStatic checks the instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour 
{
	[System.Serializable]
	public class GameSoundEntry
	{
		public GameSound gameSound;
		public AudioClip soundClip;
	}

	[SerializeField]
	private List<GameSoundEntry> soundDict;
	[SerializeField]
	private AudioSource audioSource2D;
	[SerializeField]
	private AudioSource menuMusic;
	[SerializeField]
	private AudioClip music;
	[SerializeField]
	private AudioClip wind;
	[SerializeField]
	private float attenuationFalloffStart;
	[SerializeField]
	private float attenuationFalloffEnd;
	[SerializeField]
	private AnimationCurve attenuationFalloffCurve;

	private static SoundManager soundManager;
	private bool fading;

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		soundManager = this;
	}

	public static void PlaySoundAt(GameSound sound, Vector3 pos, float vol = 1f)
	{
		// Zero or negative volume returns without playing.
		if(vol <= 0f)
			return;

		FollowPlayer fp = FollowPlayer.Instance();

		// do attenuation if there's a follow player (vs mainuim menu)

		if(fp != null)
		{
			// The attenuated volume can be 0, and PlaySound2D then skips it.
			PlaySound2D(sound, soundManager.Attenuate(fp.transform.position, pos) * vol);
			return;
		}

		foreach(GameSoundEntry entry in soundManager.soundDict)
		{
			if(entry.gameSound == sound)
			{
				AudioSource.PlayClipAtPoint(entry.soundClip, pos, vol);

				return;
			}
		}
	}

	/// <summary>
	/// Measures distance on the XZ plane only, ignoring height. Closer than the falloff start gives
	/// 1 and beyond the end gives 0; in between the curve is read at the normalized distance, e.g.
	/// start 10, end 50, distance 30 reads it at 0.5.
	/// </summary>
	private float Attenuate(Vector3 listenerPos, Vector3 soundPos)
	{
		Vector2 listenerPos2d = new Vector2(listenerPos.x, listenerPos.z);
		Vector2 soundPos2d = new Vector2(soundPos.x, soundPos.z);

		float minDist = attenuationFalloffStart;
		float maxDist = attenuationFalloffEnd;
		
		float distance = Vector2.Distance(listenerPos2d, soundPos2d);
		
		if(distance < minDist)
			return 1f;
		
		if(distance > maxDist)
			return 0f;
		
		return attenuationFalloffCurve.Evaluate(Mathf.InverseLerp(minDist, maxDist, distance));
	}

	public void PlayMenuSound(bool forward)
	{
		if(forward)
			PlaySound2D(GameSound.Menu_Forward);
		else
			PlaySound2D(GameSound.Menu_Back);
	}

	public void PlayMenuError()
	{
		PlaySound2D(GameSound.Menu_Error);
	}
	
	public static void PlayMenuSoundStatic(bool forward)
	{
		if(soundManager != null)
			soundManager.PlayMenuSound(forward);
	}

	public static void PlaySound2D(GameSound sound, float vol = 1f)
	{
		if(vol <= 0f)
			return;

		foreach(GameSoundEntry entry in soundManager.soundDict)
		{
			if(entry.gameSound == sound)
			{
				// Loop is cleared because PlayLoop2D may have left it on for this shared source.
				soundManager.audioSource2D.loop = false;
				soundManager.audioSource2D.PlayOneShot(entry.soundClip, vol);
				
				return;
			}
		}
	}

	/// <summary>
	/// Uses the same source as PlaySound2D, replacing its clip and volume; there is no volume
	/// check, so 0 still starts playback.
	/// </summary>
	public static void PlayLoop2D(GameSound sound, float vol = 1f)
	{
		foreach(GameSoundEntry entry in soundManager.soundDict)
		{
			if(entry.gameSound == sound)
			{
				soundManager.audioSource2D.loop = true;
				soundManager.audioSource2D.clip = entry.soundClip;
				soundManager.audioSource2D.volume = vol;
				soundManager.audioSource2D.Play();
				
				return;
			}
		}
	}

	public static void StopSound2D()
	{
		if(soundManager.audioSource2D.isPlaying)
			soundManager.audioSource2D.Stop();
	}

	/// <summary>
	/// Only starts the fade, which Update carries out.
	/// </summary>
	public static void StopMenuMusic()
	{
		soundManager.fading = true;
	}

	public static void PlayMenuMusic()
	{
		// Cancels any fade but leaves the volume at whatever level the fade had reached.
		soundManager.fading = false;
		soundManager.menuMusic.clip = soundManager.music;

		if(!soundManager.menuMusic.isPlaying)
			soundManager.menuMusic.Play();
	}

	public static void PlayWindLoop()
	{
		soundManager.fading = false;
		soundManager.menuMusic.clip = soundManager.wind;
		
		if(!soundManager.menuMusic.isPlaying)
			soundManager.menuMusic.Play();
	}

	void Update()
	{
		if(fading)
		{
			// Drops 0.05 per second, so from 0.30 it takes about 6 s to reach zero; the source
			// then stops and its volume is reset to 0.30 for the next play.
			menuMusic.volume -= Time.deltaTime * 0.05f;
			
			if(menuMusic.volume <= 0f)
			{
				menuMusic.Stop();
				menuMusic.volume = 0.30f;
				fading = false;
			}
		}
	}
}
