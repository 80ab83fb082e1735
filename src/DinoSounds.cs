/*
 * Plays one of four dinosaur sounds at the object's position. Each parameterless method pairs its
 * own clip with its own inspector volume and passes both, with transform.position, to
 * SoundManager.PlaySoundAt.
 */
using UnityEngine;

public class DinoSounds : MonoBehaviour 
{
	[SerializeField] public GameSound attackSound;
	[SerializeField] public GameSound stepSound;
	[SerializeField] public GameSound startSound;
	[SerializeField] public GameSound deathSound;

	[SerializeField] public float attackVolume = 1F;
	[SerializeField] public float stepVolume = 1F;
	[SerializeField] public float startVolume = 1F;
	[SerializeField] public float deathVolume = 1F;

	/// <summary>
	/// The position is read when the method is called, so the sound starts where the dinosaur is at
	/// that moment.
	/// </summary>
	public void PlayAttackSound () 
	{
		SoundManager.PlaySoundAt(attackSound, transform.position, attackVolume);
	}

	public void PlayStepSound () 
	{
		SoundManager.PlaySoundAt(stepSound, transform.position, stepVolume);
	}

	public void PlayStartSound () 
	{
		SoundManager.PlaySoundAt(startSound, transform.position, startVolume);
	}

	public void PlayDeathSound () 
	{
		SoundManager.PlaySoundAt(deathSound, transform.position, deathVolume);
	}
}
