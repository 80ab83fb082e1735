/*
 * Drives one health-pack slot in the HUD. Populate resets a full radial animation and plays an
 * equip sound when the pack count rises. SetComparison toggles the Active bool on the cached
 * animators while a pickup is offered. SelectComparedHealthPickup asks the master client to pick
 * that pickup up. UseHealth plays a press or an error animation depending on whether the local
 * player could heal.
 */
using UnityEngine;

public class HealthSlot : MonoBehaviour
{

	[SerializeField]
	private Animator radialAnimator;
	[SerializeField]
	private Animator cooldownAnimator;

	[HideInInspector]
	public HealthPickup currentComparisonPickup;

	private Animator[] animator;
	private int lastCount = 0;

	void Awake()
	{
		// The array holds this object's own animators and those on its active children, and
		// SetComparison toggles every one of them.
		animator = GetComponentsInChildren<Animator>();
	}

	public void Populate(int count)
	{
		if(radialAnimator != null)
		{
			if(radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
			{
				radialAnimator.SetTrigger("Clear");
			}
		}

		// The sound plays only on an increase: with lastCount 1, a count of 2 plays it, but a
		// repeat 2 or a drop to 0 does not.
		if(count > 0 && count > lastCount)
		{
			SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon, 1.0f);
		}

		lastCount = count;
	}

	public void SetComparison(HealthPickup forPickup)
	{
		if(forPickup == null)
		{
			// Animators are deactivated only when a comparison was set, so repeated null calls
			// change nothing.
			if(currentComparisonPickup != null)
			{
				foreach(Animator a in animator)
				{
					a.SetBool("Active", false);
				}
			}
		}
		else
		{
			foreach(Animator a in animator)
			{
				if(!a.GetBool("Active"))
				{
					a.SetBool("Active", true);
				}
			}
		}
		
		currentComparisonPickup = forPickup;
	}

	public void SelectComparedHealthPickup(HealthPickup referencePickup)
	{
		// Only the pickup currently shown for comparison can be taken, and the RPC carries the
		// local player's view ID.
		if(currentComparisonPickup != null && currentComparisonPickup == referencePickup)
		{
			if(NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.HasHealthPackSpace())
			{
				currentComparisonPickup.photonView.RPC ("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
			}
		}
	}

	public void UseHealth()
	{
		bool useOrError = false;
		
		if(NetworkedPlayer.myPlayer != null)
		{
			useOrError = NetworkedPlayer.myPlayer.UseHealth();
		}

		if(useOrError)
		{
			cooldownAnimator.SetTrigger("Press");
		}
		else
		{
			// Error is triggered only from the idle state, so a press during cooldown plays just
			// the error sound.
			if(cooldownAnimator.GetCurrentAnimatorStateInfo(0).IsName("CooldownIdle"))
			{
				cooldownAnimator.SetTrigger("Error");
			}

			SoundManager.PlaySound2D(GameSound.Menu_Error, 1.0f);
		}
	}
}
