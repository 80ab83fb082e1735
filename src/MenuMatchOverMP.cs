/*
 * Builds the end-of-match results screen and pays out its coins. Populate runs once per match: it
 * rates the local player's gear from clothing and weapon rarities, computes a score from rank,
 * kills and gear, turns the score into coins, updates stats, missions, high score and trophies,
 * and starts the outfit snapshots. OpenMenu then resets the prize pool, adds the collected coins
 * to it, offers a rewarded video that can triple them, and plays the result sound from the stored
 * placement. numPrizeCoins is the shared pool that collected, rewarded and trophy coins all add
 * into.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


#region Menu_MatchOverMP
public class MenuMatchOverMP : Menu
{
	#region SerializeFields
	[SerializeField]Button[] playAgainButtons;
	[SerializeField]Animator pictureButton;
	[SerializeField]Animator dmAnimator;
	[SerializeField]GameObject continueButtons;
	[SerializeField]GameObject rewardedAdButton;
	[SerializeField]GameObject[] trophies;
	[SerializeField]GameObject[] trophyTitles;
	[SerializeField]GameObject[] topBands;
	[SerializeField]GameObject[] midBands;
	[SerializeField]GameObject[] bottomBands;
	[SerializeField]Text trophyKills;
	[SerializeField]LootBoxMenuController lootBox;
	[SerializeField]Text getCoinsText;
	[SerializeField]ParticleSystem confettii;
	[SerializeField]Text killsLabelText;
	[SerializeField]Text rankValueText;
	[SerializeField]Text rankTitle;
	[SerializeField]Text killCountValueText;
	[SerializeField]Text gearValueText;
	[SerializeField]Text scoreValueText;
	[SerializeField]Text coinsValueText;
	[SerializeField]Text tripleCoinsText;
	[SerializeField]Transform trophyBodyParent;
	[SerializeField]GameObject resultsPanel_NORMAL;
	[SerializeField]GameObject resultsPanel_AR;
	[SerializeField]Text resultText_AR;
	[SerializeField]Text rewardText_AR;
	#endregion

	#region Fields
	private const int pointsPerKill 	= 10;
	private const int pointsPerLevel 	= 5;
	private const int pointsPerCoin 	= 1;

	/// <summary>
	/// Set by Populate (zero when the player had not spawned); DoResultsMenu adds it to the prize
	/// pool and the rewarded-video paths use it as their base.
	/// </summary>
	public static int coinsCollected;
	private static MenuMatchOverMP menu;
	
	/// <summary>
	/// Blocks a second scoring of the same match; PlayAgain and ClearDonePopulate clear it.
	/// </summary>
	private bool donePopulate = false;
	/// <summary>
	/// Rank kept for ResultsSound, or 0 when the player had not spawned, so Populate has to run
	/// before OpenMenu for the win sound and confetti.
	/// </summary>
	private int placement;
	private bool newTrophy;
	private int localMatchesRun;

	private bool doRewardedVid = false;

	/// <summary>
	/// Running coin prize for this screen: OpenMenu zeroes it, then the collected, rewarded and
	/// trophy methods add to it.
	/// </summary>
	public static int numPrizeCoins = 0;

	/// <summary>
	/// Static flag set when no rewarded video is offered or when the player declines one.
	/// </summary>
	public static bool noThanksPressed;
	#endregion

	#region Methods

	public void GiveCollectedCoins()
	{
		numPrizeCoins += coinsCollected;
	}

	public void GiveRewardedCoins(int amount)
	{
		numPrizeCoins += amount;
	}

	protected override void Awake()
	{
		base.Awake();
		// Instance() returns whichever results menu last ran Awake.
		menu = this;
	}

	public static MenuMatchOverMP Instance()
	{
		return menu;
	}
	
	/// <summary>
	/// In AR the picture button moves to the Default layer and its buttons, renderers and images
	/// are turned off; outside AR it goes back to the UI layer with all of them on, and the
	/// matching results panel is shown.
	/// </summary>
	private void StyleForAR(bool ar)
	{
		Util.SetLayerRecursively (pictureButton.gameObject, LayerMask.NameToLayer (ar ? "Default" : "UI"));

		foreach (Button button in pictureButton.GetComponentsInChildren<Button> (true))
		{
			button.interactable = !ar;
		}

		foreach (Renderer renderer in pictureButton.GetComponentsInChildren<Renderer> (true))
		{
			renderer.enabled = !ar;
		}
		
		foreach (Image image in pictureButton.GetComponentsInChildren<Image> (true))
		{
			image.enabled = !ar;
		}

		if (resultsPanel_AR != null)
		{
			resultsPanel_AR.SetActive (ar);
		}

		if (resultsPanel_NORMAL != null)
		{
			resultsPanel_NORMAL.SetActive (!ar);
		}
	}

	public void Populate(int rank, int outOf)
	{
		// Styling runs before the guard, so a repeated call still updates the AR look without
		// scoring again.
		StyleForAR (ArMatchManager.inArMode);

		// No scoring in the tutorial, after the match manager reports the game ended, or when this
		// match was already scored.
		if (donePopulate || MatchManager.isInTutorial || MatchManager.Instance().GameHasEnded())
		{
			return;
		}

		bool gameEndedOnPlayerDeath = false;

		Clothing.ClothingComboDescriptor[] clothingDescriptors = new Clothing.ClothingComboDescriptor[0];
		Weapon.WeaponDescriptor[] gunDescriptors = new Weapon.WeaponDescriptor[0];

		// A player object that never spawned counts as dying before the match ended, which blanks
		// kills and gear and zeroes score and coins further down.
		if (NetworkedPlayer.myPlayer != null)
		{
			clothingDescriptors = NetworkedPlayer.myPlayer.ClothingDescriptors();
			gunDescriptors = NetworkedPlayer.myPlayer.GunDescriptors();

			if (!NetworkedPlayer.myPlayer.hasSpawned)
			{
				gameEndedOnPlayerDeath = true;
			}
		}
		else
		{
			// Without a player object, the last saved descriptors are used; a null set leaves the
			// empty array, so gear comes out as 0.
			if (NetworkedPlayer.myClothingDescriptors != null)
			{
				clothingDescriptors = NetworkedPlayer.myClothingDescriptors;
			}

			if (NetworkedPlayer.myGunDescriptors != null)
			{
				gunDescriptors = NetworkedPlayer.myGunDescriptors;
			}
		}

		int kills = 0;
		
		ScoreboardEntry myScore;
		if (MatchManager.Instance().MyScore (out myScore))
		{
			kills = myScore.kills;
		}

		int pointsGotten = 0;
		int pointsPossible = 0;
		// Each slot, null or not, adds 30 possible points; common, uncommon and rare earn 10, 20
		// and 30. For example a rare outfit and an uncommon ranged gun give 30 + (20 - 10) = 40 of
		// 60, shown as CeilToInt(66.67) = 67%.
		foreach (Clothing.ClothingComboDescriptor clothingDescriptor in clothingDescriptors) 
		{
			if (clothingDescriptor != null) 
			{
				switch (clothingDescriptor.rarity) 
				{
				case (Rarity.COMMON):
					pointsGotten += 10;
					break;
				case (Rarity.UNCOMMON):
					pointsGotten += 20;
					break;
				case (Rarity.RARE):
					pointsGotten += 30;
					break;
				}
			}
			pointsPossible += 30;
		}

		// Weapons
		foreach (Weapon.WeaponDescriptor gunDescriptor in gunDescriptors) 
		{
			if (gunDescriptor != null) 
			{
				switch (gunDescriptor.rarity) {
				case (Rarity.COMMON):
					pointsGotten += 10;
					break;
				case (Rarity.UNCOMMON):
					pointsGotten += 20;
					break;
				case (Rarity.RARE):
					pointsGotten += 30;
					break;
				}
				// Any weapon that is not melee loses 10 points, so a common ranged gun earns 0.
				if (gunDescriptor.type != Weapon.Type.MELEE) {
					pointsGotten -= 10;
				}
			}
			pointsPossible += 30;
		}
		
		//Coin stuff
		rankValueText.text = string.Format ("{0}/{1}", rank.ToString (), outOf.ToString ());
		rankTitle.text = string.Format ("{0}: {1}", Localizer.String ("gr_56"), Util.OrdinalSuffix (rank));
		if (ArMatchManager.inArMode)
		{
			resultText_AR.text = Localizer.String (rank > 1 ? "gr_456" : "gr_455");
		}

		if (NetworkManagerWiz.IsInOfflineMode ()) {
			switch (GameController.difficulty) {
			case Difficulty.EASY:
				killsLabelText.text = string.Format ("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String ("gr_164", true), Localizer.String ("gr_79"));
				break;
			case Difficulty.MEDIUM:
				killsLabelText.text = string.Format ("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String ("gr_165", true), Localizer.String ("gr_79"));
				break;
			case Difficulty.HARD:
				killsLabelText.text = string.Format ("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String ("gr_166", true), Localizer.String ("gr_79"));
				break;
			case Difficulty.PRO:
				killsLabelText.text = string.Format ("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String ("gr_167", true), Localizer.String ("gr_79"));
				break;
			}
		} else {
			killsLabelText.text = Localizer.String ("gr_79");
		}

		if (gameEndedOnPlayerDeath)
		{
			killCountValueText.text = "--";
			gearValueText.text = "--";
		}
		else
		{
			killCountValueText.text = string.Format ("{0}", kills.ToString ());
			// With no descriptors pointsPossible is 0, and the gear shows 0%.
			gearValueText.text = string.Format ("{0}%", pointsPossible > 0 ? Mathf.CeilToInt ((float)pointsGotten / (float)pointsPossible * 100f) : 0);
		}

		donePopulate = true;
		// Later quick matches join random rooms once a first match has been scored.
		PlayerPrefs.SetInt("hasPlayedFirstGame", 1);

		{
			// Online the full kill bonus is 100; offline it is 50, 150 or 200 for easy, hard or
			// pro, and medium keeps 100.
			float killBonus = 100f;

			if (NetworkManagerWiz.IsInOfflineMode ()) {
				switch (GameController.difficulty) {
				case (Difficulty.EASY):
					killBonus = 50f;
					break;
				case (Difficulty.HARD):
					killBonus = 150f;
					break;
				case (Difficulty.PRO):
					killBonus = 200f;
					break;
				}
			}

			if (gameEndedOnPlayerDeath)
			{
				killBonus = 0;
			}

			// InverseLerp clamps to 0..1, so each term is at most its weight. Example: rank 1 of 4
			// with 3 kills and gear 40/60 gives 100 * 1 + 100 * 1 + 50 * 0.667 = 233.33, rounded
			// to 233. With outOf 1 or pointsPossible 0 the range is empty and that term gives 0.
			int score = Mathf.RoundToInt (
				100f * Mathf.InverseLerp (outOf, 1, rank) + killBonus * Mathf.InverseLerp (0, outOf - 1, kills) + 50f * Mathf.InverseLerp (0, pointsPossible, pointsGotten)
			);

			if (NetworkManagerWiz.IsInOfflineMode ()) {
				score = score / 2;
			}

			// Halving offline happens before the clamp to 5..250, so any finished match earns at
			// least 5.
			if (score < 5) {
				score = 5;
			} else if (score > 250) {
				score = 250;
			}

			// A player who never spawned scores 0, overriding the floor of 5.
			if (gameEndedOnPlayerDeath)
			{
				score = 0;
			}

			if (gameEndedOnPlayerDeath) 
			{
				coinsCollected = 0;
				scoreValueText.text = string.Format ("{0}: {1}", Localizer.String ("gr_179", true), "--");
				coinsValueText.text = coinsCollected.ToString ();
			} 
			else 
			{
				// Example: score 233 with coinMultLevel 0 gives 233 / 10 = 23 (integer division),
				// at least 5, plus 10 for first place = 33, then capped by earnableCoins.
				coinsCollected = Mathf.Max (score / (10 - GameController.coinMultLevel), 5);
				coinsCollected += (rank != 1 ? 0 : 10);
				coinsCollected = Mathf.Min (coinsCollected, GameController.earnableCoins);
				if (ArMatchManager.inArMode)
				{
					// In AR the formula is replaced by a flat 10 for first place or 5 otherwise,
					// still capped by earnableCoins.
					coinsCollected = Mathf.Min(rank > 1 ? 5 : 10, GameController.earnableCoins);
				}
				// The payout is taken out of the earnable pool, so later matches can earn less
				// once it runs low.
				GameController.AddEarnableCoins (-coinsCollected);
				scoreValueText.text = string.Format ("{0}: {1}", Localizer.String ("gr_179", true), score.ToString ());
				coinsValueText.text = coinsCollected.ToString ();

				if (rewardText_AR != null)
				{
					rewardText_AR.text = coinsValueText.text;
				}

				if (NetworkManagerWiz.IsInOfflineMode ()) {
					// Offline wins are counted only against at least one opponent, split by
					// difficulty.
					if (rank == 1 && outOf > 1) {
						switch (GameController.difficulty) {
						case (Difficulty.EASY):
				        	++GameController.playerStats.offlineEasyWins;
							break;
						case (Difficulty.MEDIUM):
				        	++GameController.playerStats.offlineMediumWins;
							break;
						case (Difficulty.HARD):
							++GameController.playerStats.offlineHardWins;
							break;
						case (Difficulty.PRO):
							++GameController.playerStats.offlineProWins;
							break;
						}
					}
					GameController.playerStats.offlineKills += kills;
					++GameController.playerStats.offlineMatches;
				} else {
					// Online podium places are counted only in matches of three or more players.
					if (outOf >= 3) {
						switch (rank) {
						case(1): 
							++GameController.playerStats.onlineFirstPlaces;
							break;
						case(2):
							++GameController.playerStats.onlineSecondPlaces;
							break;
						case(3):
							++GameController.playerStats.onlineThirdPlaces;
							break;
						}
					}
					GameController.playerStats.onlineKills += kills;
					++GameController.playerStats.onlineMatches;
				}
				// Stats are written as JSON to PlayerPrefs and saved only when serialization
				// yields text.
				string data = JsonUtility.ToJson (GameController.playerStats);

				if (!string.IsNullOrEmpty (data)) {
					PlayerPrefs.SetString ("playerStats", data);
					GameController.Save ();
				}
			}
			
			// Win missions use the same rule as the stats: first place with at least one opponent.
			if (rank == 1 && outOf > 1) {
				if (!NetworkManagerWiz.IsInOfflineMode ()) {
					MissionsManager.Instance ().ProgressMissions (MissionGoal.WIN_ONLINE);
				} else {
					switch (GameController.difficulty) {
					case (Difficulty.EASY):
						MissionsManager.Instance ().ProgressMissions (MissionGoal.WIN_EASY);
						break;
					case (Difficulty.MEDIUM):
						MissionsManager.Instance ().ProgressMissions (MissionGoal.WIN_MEDIUM);
						break;
					case (Difficulty.HARD):
						MissionsManager.Instance ().ProgressMissions (MissionGoal.WIN_HARD);
						break;
					case (Difficulty.PRO):
						MissionsManager.Instance ().ProgressMissions (MissionGoal.WIN_PRO);
						break;
					}
				}
			}
			MissionsManager.Instance ().ProgressMissions (MissionGoal.GEAR_SCORE, pointsGotten);
			MissionsManager.Instance ().ProgressMissions (MissionGoal.XP, score);

			{
				// highScore is a running total; each match's score is added to it and the sum goes
				// to the leaderboard.
				int totalScore = score + 
					PlayerPrefs.GetInt("highScore", 0);
					
				PlayerPrefs.SetInt("highScore", totalScore);

				AppAdvisory.social.LeaderboardManager.ReportScore (totalScore);

				// Save setup for snapshot
				if (rank <= HighScoreSnapshot.highestRank || HighScoreSnapshot.highestRank <= 0)
				{
					// The outfit is stored when this rank ties or beats the best recorded one, or
					// when none is recorded yet; a non-spawned player is stored as rank 0.
					HighScoreSnapshot.Instance ().SaveInfo (Head.SelectedHeadId (), clothingDescriptors, gunDescriptors, gameEndedOnPlayerDeath ? 0 : rank);
				}

				if (!ArMatchManager.inArMode)
				{
					// Outside AR the snapshots are taken after a 3 second delay.
					StartCoroutine (WaitThenMakeSnapshot (
						3f,
						Head.SelectedHeadId (),
						clothingDescriptors,
						gunDescriptors,
						gameEndedOnPlayerDeath ? 0 : rank
					));
				}
				
				// Kept for ResultsSound, which OpenMenu calls after scoring.
				placement = gameEndedOnPlayerDeath ? 0 : rank;

				trophyKills.text = TrophiesManager.Instance().GetCurrentTargetXP().ToString();
				// When the score unlocks a trophy, the target shows that trophy's XP and only the
				// matching entry in each of the five arrays stays active; the other four arrays
				// are indexed by trophies.Length, so they must be at least as long.
				if(TrophiesManager.Instance().SubmitXP(score)) {
					trophyKills.text = TrophiesManager.Instance().GetTargetXP(TrophiesManager.trophyUnlocked).ToString();
					newTrophy = true;
					for(int i=0;i<trophies.Length;i++) {
						trophies[i].SetActive(i == TrophiesManager.trophyUnlocked);
						trophyTitles[i].SetActive(i == TrophiesManager.trophyUnlocked);
						topBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
						midBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
						bottomBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
					}
				}
			}
		}
	}

	#region IEnumerators
	/// <summary>
	/// Renders the high score snapshot first, then waits before the share snapshot so the two run
	/// apart.
	/// </summary>
	private IEnumerator WaitThenMakeSnapshot(float waitTime, string headId,  Clothing.ClothingComboDescriptor[] clothingDescriptors, Weapon.WeaponDescriptor[] gunDescriptors, int rank)
	{
		yield return new WaitForSeconds (waitTime);
		HighScoreSnapshot.Instance ().MakeSnapshot(
			headId,
			clothingDescriptors,
			gunDescriptors,
			rank
		);
		yield return Util.WaitForSeconds (1.0f, 0.1f);
		ShareSnapshot.Instance ().MakeSnapshot(
			headId,
			clothingDescriptors,
			gunDescriptors,
			rank
		);
	}
	#endregion

	public override void OpenMenu() 
	{
		base.OpenMenu();

		// The pool restarts at zero before DoResultsMenu adds this match's coins to it.
		numPrizeCoins = 0;

		foreach (Button b in playAgainButtons)
		{
			if (b != null)
			{
				b.enabled = true;
			}
		}

		pictureButton.gameObject.SetActive(false);
		dmAnimator.SetTrigger("NoTrophy");
		// DoResultsMenu runs before ResultsSound, and both read the values Populate left.
		DoResultsMenu();
		ResultsSound();
	}

	public void ResultsSound()
	{
		//won
		if(placement == 1) {
			SoundManager.PlaySound2D(GameSound.Menu_Results_First, 1.0f);
			confettii.Play();
		}
		else {
			SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1.0f);
		}
	}

	public void DoResultsMenu() {
		// The event logs the match count from before IncrementMatchRun below.
		Dictionary<string, object> attributes = new Dictionary<string, object> { { "matchNum", GameController.matchesRun }, {"coins", coinsCollected} };
		AnalyticsManager.CustomEvent ("FinishedMatch", attributes);

		GameController.IncrementMatchRun();
		localMatchesRun++;
		GiveCollectedCoins ();

		continueButtons.SetActive(true);
		rewardedAdButton.SetActive(false);

		// A rewarded video is offered only when one is available and the match paid out coins;
		// otherwise the decline flag is set as if the offer had been refused.
		if(AdController.Instance().IsRewardedVideoAvailable() && coinsCollected > 0) {
			doRewardedVid = true;
		}
		else {
			noThanksPressed = true;
		}

		//chooses between the things to open
		if (doRewardedVid == true) {
			AnalyticsManager.CustomEvent ("OfferedRewardedAd_DM");
			dmAnimator.SetTrigger("OfferRewardedAd");
			AdController.vidOffered = true;
			doRewardedVid = false;
			// Shows three times the payout: the collected coins already in the pool plus the
			// double that FinishedRewardedVideo adds.
			tripleCoinsText.text = (coinsCollected * 3).ToString();
		}

		Debug.Log("SHOW AD HERE");

		try
		{
			// Calls a static method on the Android player class; any exception, such as on a
			// platform without that class, is caught and ignored so the screen keeps going.
			using (var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				UnityPlayer.CallStatic("showAd");
			}
		}
		catch (System.Exception)
		{
		}
	}

	// on 'done' button pressed when watching rewarded video
	public void FinishedRewardedVideo() {
		dmAnimator.SetTrigger("DismissRewardedAd");
		AnalyticsManager.CustomEvent ("WatchedRewardedAd_DM");
		
		// Adds twice the payout on top of the once already given, for three times in all.
		GiveRewardedCoins (coinsCollected * 2);
	
		dmAnimator.SetTrigger("GetCoins");
		//play sound here, GetCoins
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);
	}

	public void UpdateCoinsValueText() {
		// Same triple total that the ad offer displayed.
		coinsValueText.text = (coinsCollected * 3).ToString();
		if (rewardText_AR != null)
		{
			rewardText_AR.text = coinsValueText.text;
		}
	}
		

	public void ShowPictureButton()
	{
		// The picture button stays hidden in AR, matching StyleForAR.
		if (ArMatchManager.inArMode)
		{
			return;
		}

		pictureButton.gameObject.SetActive(true);
		pictureButton.Play("pictureButton_appear");
	}

	public void PlayAgain(string name, bool friendGame = false) 
	{
		// Lets the next match's Populate score again.
		donePopulate = false;
		
		dmAnimator.SetTrigger("static");
		MatchManager.Instance().CleanUp();
		SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1.0f);

		// A named room is joined directly; with no name, a random room is filled.
		if (!string.IsNullOrEmpty (name)) {
			NetworkManagerWiz.Instance ().JoinGame (name, false, friendGame, null);
		} else {
			Dictionary<string, object> attributes = new Dictionary<string, object> { { "matchNum", GameController.matchesRun } };
			AnalyticsManager.CustomEvent ("InitiatedJoinMatch", attributes);
			NetworkManagerWiz.Instance ().JoinRandomGame (false, MatchmakingMode.FillRoom);
		}
	}

	public void WatchAdPressed() {
		AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
	}

	public void TrophyPrizeAccepted() {
		dmAnimator.SetTrigger("Dismiss");
		//play perma coin sound here
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);
		// Trophy prize is a fixed 50 coins added to the pool.
		numPrizeCoins += 50;
	}

	public void ClearDonePopulate()
	{
		donePopulate = false;
	}

	public void NoThanksPressed() {
		dmAnimator.SetTrigger("DismissRewardedAd");
		noThanksPressed = true;
	}
	#endregion
}
#endregion
