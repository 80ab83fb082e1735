using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public partial class NetworkedPlayer : Photon.PunBehaviour  {

	IEnumerator GiveBonusToStock()
	{
		//Wait at least 5 seconds before even looking at this, then every 0.1 seconds after that
		yield return Util.WaitForSeconds(5, 0.1f);

		// Requests repeat every 3 seconds until receivedBonusGun turns true, so the master client
		// may receive the same descriptor more than once.
		while(!receivedBonusGun)
		{
			string descriptor = PlayerPrefs.GetString("StartBonusDescriptor");

			// With no stored descriptor nothing is sent, but the loop keeps polling in case one is
			// stored later.
			if (!string.IsNullOrEmpty(descriptor))
			{
				Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, descriptor, photonView.viewID);
			}

			yield return Util.WaitForSeconds(3, 0.1f);
		}
	}

	IEnumerator EndGameAfterTimer()
	{
		if (ArMatchManager.inArMode)
		{
			yield break;
		}

        //Increase the time limit based on how bad performance seems (max is 10 extra seconds)
        float performanceExtension = Mathf.Lerp(10f, 5f, Mathf.InverseLerp(4500f, 12500f, GameController.performanceRating));

		// performanceRating at or below 4500 gives 10 extra seconds, at or above 12500 gives 5;
		// e.g. 8500 sits halfway and gives 7.5.
		float matchTimeLimit = Time.time + MatchManager.StartTimerLength() + performanceExtension;
		// Both deadlines start equal, so the second wait loop only adds time if
		// lastMatchmakingChange moved after the first loop ended.
		float absoluteTimeLimit = matchTimeLimit;

		//If you haven't spawned in more than x seconds, end the game
		while ((Time.time < matchTimeLimit || Time.time < (UIManager.lastMatchmakingChange + 7f)))
		{
			yield return null;

			// AR mode can switch on during the wait; leaving here means an AR session is never
			// ended by this timer.
			if(ArMatchManager.inArMode)
            {
				yield break;
            }
		}

		while ((Time.time < absoluteTimeLimit || Time.time < (UIManager.lastMatchmakingChange + 7f)))
		{
			yield return null;

			if (ArMatchManager.inArMode)
			{
				yield break;
			}
		}

		// Only a player that never spawned ends the match here; a spawned player lets the
		// coroutine finish without effect.
		if (!hasSpawned)
		{
            if (ArMatchManager.inArMode)
            {
                yield break;
            }

            if (MatchManager.Instance() != null)
			{
				MatchManager.Instance().CloseRoom();
			}

			UIManager.Instance().CoverScreen();


			if(MatchManager.Instance().gameType == GameType.FREE_FOR_ALL)
            {
				MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());
            }
            else
            {
				MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingTeams(), MatchManager.Instance().Totalteams());
			}

			if (photonView != null)
			{
				photonView.RPC("PingRequest", PhotonTargets.MasterClient);
			}

			// Gives the master client half a second to answer the ping before masterIsResponsive
			// is written into the report.
			yield return Util.WaitForSeconds(0.5f, 0.1f);


			Dictionary<string, object> info = new Dictionary<string, object>();

			info.Add("isMasterClient", PhotonNetwork.isMasterClient);
			info.Add("gamesThisSession", GameController.gamesPlayed);
			info.Add("numPlayers", PhotonNetwork.room != null ? PhotonNetwork.room.PlayerCount : 0);
			info.Add("masterClientsSwitched", masterClientsSwitched);
			info.Add("masterIsResponsive", masterIsResponsive);
			info.Add("inOfflineMode", PhotonNetwork.offlineMode);
			info.Add("matchStarted", MatchManager.InGame());

			int spawnedPlayers = 0;
			int spawnedAI = 0;
			foreach(NetworkedPlayer p in MatchManager.Instance().NetworkedPlayers())
            {
				if(p != null && p.hasSpawned)
                {
					if(p is AIPlayer)
                    {
						spawnedAI++;
                    }
					else
                    {
						spawnedPlayers++;
                    }
                }
            }

			info.Add("spawnedPlayers", spawnedPlayers);

			AnalyticsManager.CustomEvent("Error26", info);
			AnalyticsManager.CustomEvent("DidNotSpawn", null);

			// Error code 26 matches the "Error26" analytics event and is passed on to the
			// join-fail prompt.
			StartCoroutine(WaitThenEndGame(1, 26));
		}
	}

	// Make Drop
	IEnumerator MakeDropAfterWait()
	{
		while (true)
		{
			yield return Util.WaitForSeconds(3f, 0.1f);

			// Only the owning client creates drops, and only when no crate exists, so each owner
			// has at most one crate pending from this loop.
			if(photonView.isMine && Crate() == null)
			{
				MakeDrops();
			}
		}
	}

	IEnumerator FinishTimeScaleChange()
	{
		UIManager.Instance().HideGameplayUI();

		// Lerp toward zero only shrinks timeScale by a fraction per frame; once it is below a
		// thousandth it is set to 0. Unscaled delta is used because scaled time stops as the
		// scale falls.
		while(Time.timeScale > 0.001f)
		{
			Time.timeScale = Mathf.Lerp(Time.timeScale, 0f, 5f * Time.unscaledDeltaTime);
			yield return null;
		}
		Time.timeScale = 0f;
	}

	IEnumerator WaitThenEndGame(float waitTime, int withError = -1)
	{
		if(!MatchManager.isInTutorial)
        {
			SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd, 1f);
		}

		if (hasSpawned)
        {
			UIManager.Instance().HideGameplayUI();
		}

		// A negative withError ends the match without showing a join-fail prompt.
		if(withError >= 0)
        {
			ConnectionOverlay.Instance().ShowJoinFailPrompt(withError);
		}

		yield return new WaitForSeconds(waitTime);
		MatchManager.Instance().EndMatch();
	}

	// Keep the player visible only while its owner is still in the room
	IEnumerator HideWhenOwnerLeaves()
	{
		// Ends when the view or its owner becomes null, or when the owner is not in the player
		// list; every path ends in Hide().
		while (photonView != null && photonView.owner != null)
		{
			bool ownerInRoom = false;

			foreach (PhotonPlayer p in PhotonNetwork.playerList)
			{
				if (p == photonView.owner)
				{
					ownerInRoom = true;
					break;
				}
			}

			if (!ownerInRoom)
			{
				break;
			}

			yield return Util.WaitForSeconds(3f, 0.1f);
		}

		Hide();
	}

	IEnumerator MakePartiallyInvisible(float multiplier)
	{
		Camera c = Camera.main;

		if(c != null)
		{
			float goalFov = baseFov * multiplier;

			// Runs until the field of view is within a hundredth of a degree of the goal; the arrow
			// indicator is repositioned each frame since screen projection changes with the field
			// of view.
			while(c != null && Mathf.Abs(c.fieldOfView - goalFov) > 0.01f)
			{
				c.fieldOfView = Mathf.Lerp(c.fieldOfView, goalFov, 3f * Time.deltaTime);

				if(Arrow.Instance() != null)
				{
					Arrow.Instance().FixScreenPositioning();
				}

				yield return null;
			}
		}
	}

	IEnumerator SetOuchieFrames(Transform t)
	{
		// Waits one frame before looking up the HealthBar child.
		yield return null;
		GetComponentInChildren<HealthBar>().SetTarget(t);
	}

	IEnumerator DecayAndStop(AudioSource a)
	{
		if(a == null || !a.isPlaying)
		{
			yield break;
		}

		while(a != null && a.volume > 0f)
		{
			// Fades at one volume unit per second, so a source at full volume goes silent in one
			// second.
			a.volume = Mathf.MoveTowards(a.volume, 0f, 1f * Time.deltaTime);
			yield return null;
		}

		if(a != null)
		{
			a.Stop();
		}
	}

	IEnumerator DelayLoadOnNetworkedPlayer(float timeout, Vector3 position, Quaternion rotation)
	{
		float stopLoading = Time.time + timeout;

		// Spawns only if body appears before the timeout; otherwise the spawn is dropped silently.
		while(body == null && Time.time < stopLoading)
		{
			yield return null;
		}

		if(body != null)
		{
			SpawnRPC(position, rotation);
		}
	}

	IEnumerator SpectateThenDestroy(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		UIManager.Instance().Spectate(teammates);
		Destroy(gameObject);
	}

	IEnumerator StopParticles(ParticleSystem p, bool clearParticles)
	{
		p.Stop();

		if (clearParticles)
		{
			p.Clear();
		}

		// Stop is repeated each frame while the system still reports playing.
		while (p.isPlaying)
		{
			p.Stop();

			if (clearParticles)
			{
				p.Clear();
			}

			yield return null;
		}
	}

	IEnumerator SpawnAfterWait(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		Spawn();
	}

	IEnumerator FlopLeap(float distance, float speed)
	{
		if (!_lunging && body != null && body.bodyPivot != null)
		{
			_lunging = true;

			Vector3 pos = transform.position;

			// Raycast the player to see if there is an obstruction,
			// and whether to use the raycast hit or the max distance down.
			NavMeshHit hit;
			Vector3 lungeEnd = transform.position + (body.bodyPivot.forward * distance);
			if(NavMesh.Raycast(
					pos,
					lungeEnd,
					out hit,
					NavMeshHandler.AreaMask(navGroup)
				)
			)
            {
				lungeEnd = hit.position;
            }

			// Remove any verticality from the lunge direction.
			lungeEnd.y = pos.y;

			while(transform.position != lungeEnd)
			{
				if(!IsAlive())
				{
					// A death mid-lunge ends the movement early and clears the flag so later
					// lunges are not blocked.
					_lunging = false;
					break;
				}

				transform.position = Vector3.MoveTowards(transform.position, lungeEnd, speed * Time.deltaTime);


				yield return null;
			}

			_lunging = false;

			yield break;
		}
	}

	 IEnumerator DoEmoteRoutine(int emoteType = 7)
    {
		// _emoting blocks overlapping emotes, so the saved rotations are never overwritten by a
		// second call.
		if(_emoting || (body == null) || (body.bodyPivot == null) || (body.bodyPivotAnim == null) || (body.legsPivot == null))
        {
			Util.LogErrorFormat("ABORTING emote player is already emoting or the body is missing references");
			yield break;
        }

		_emoting = true;

		Util.LogFormat("Setting up EMOTE rotations");

		//Only zero out the forward direction
		Quaternion zeroOutForward = Quaternion.LookRotation(new Vector3(body.bodyPivot.forward.x, 0f, body.bodyPivot.forward.z));

		Quaternion oldLocalPivotRotation = body.bodyPivot.localRotation;
        Quaternion oldLocalLegPivotRotation = body.legsPivot.localRotation;

		transform.rotation = zeroOutForward;

        yield return Util.WaitForSeconds(0.1f, 0.1f);

        Util.LogFormat("Setting animator 'EmoteType' integer to {0} and 'Emote' trigger to TRUE", emoteType);

        animator.SetInteger("EmoteType", emoteType);
        animator.SetTrigger("Emote");
        if (emoteEffect != null)
            emoteEffect.Play();

        //Wait for the animation to play through its transition and into the emote
        yield return Util.WaitForSeconds(emoteEffect != null ? emoteEffect.duration + 0.1f : 1f, 0.1f);

		animationState = AnimationState.NONE;

		yield return null;

		Util.LogFormat("Resetting EMOTE rotations");

		// The root resets to identity, not to the rotation it had before the emote.
		transform.rotation = Quaternion.identity;

        body.legsPivot.localRotation = oldLocalLegPivotRotation;
        body.bodyPivot.localRotation = oldLocalPivotRotation;

		_emoting = false;
    }

}
