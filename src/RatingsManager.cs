/*
 * Decides when to ask the player for a store rating and shows the platform's prompt. Three
 * triggers feed one path. A chapter change to Expansion waits for the galaxy cutscene to finish,
 * and a change to Epilogue waits for the Credits state plus two seconds. Each new leaderboard
 * level compares the player's rank before and after it. All three end in ShowRateUsPrompt, which
 * raises a shared event and then asks iOS for a native review or opens an Android dialog.
 * Suppression flags are cached from PlayerData settings and re-read after each write, so the
 * Android dialog stops after a rating or decline, and the performance prompt stops once it has
 * been shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SA.Common.Pattern;

public class RatingsManager : MonoBehaviour 
{
	public delegate void Broadcast();
	/// <summary>
	/// Raised on every prompt request, whatever the platform or trigger; the three numbered events
	/// add which trigger fired.
	/// </summary>
	public static event Broadcast Event_RatingsManager_PromptShown;
	public static event Broadcast Event_RatingsManager_Prompt1Shown_AfterSecurityNexus;
	public static event Broadcast Event_RatingsManager_Prompt2Shown_AfterGameOver;
	public static event Broadcast Event_RatingsManager_Prompt3Shown_AfterGoodPerformance;

	/// <summary>
	/// Prefix for the store link; the package name loaded at start is appended to it when the
	/// Android dialog is built.
	/// </summary>
	public string marketURLAndroid = "market://details?id=";
	private string packageNameAndroid;

	/// <summary>
	/// Cached copies of persisted settings; true skips the Android dialog or the rank check
	/// respectively.
	/// </summary>
	private bool supressRateUsAndroid; // android specific
	private bool supressGoodPerformance;

	void Start()
	{
		// Suppression and package name only matter for the Android dialog, so they are loaded only
		// there.
		if(Application.platform == RuntimePlatform.Android)
        {
            RefreshSupressRateUsAndroid();
            RefreshPackageNameAndroid();
        }

        RefreshSupressGoodPerformance();
    }

    /* Designers notes:
	 * iOS:
	 * 1. after Security Nexus - OnChapterChange for Expansion - waits for the galaxy cutscene to finish
	 * 2. After game over - OnChapterChange for Epilogue - coroutine that waits for the credits
	 * 3. Leaderboard ranking - after every single level, compare leaderboard rankings to see if changed - show if it has
	 * 
	 * Android:
	 * 4. Also doesn't pop up again if user rated or declined.
	 * */



	void OnEnable()
	{
		GameManager.Event_GameManager_NewLevel += OnNewLevel;
		StoryManager.Event_StoryManager_ChapterChange += OnChapterChange;
	}

	void OnDisable()
	{
		GameManager.Event_GameManager_NewLevel -= OnNewLevel;
		StoryManager.Event_StoryManager_ChapterChange -= OnChapterChange;
	}

	void OnChapterChange(StoryManager.Chapter newChapter)
	{
		if(newChapter == StoryManager.Chapter.Expansion)
		{
            AfterSecurityNexusPrompt();
        }
		else if(newChapter == StoryManager.Chapter.Epilogue)
		{
			AfterGameOverPrompt();
		}
	}

	void AfterSecurityNexusPrompt()
	{
		// Subscribes rather than prompting now, so the prompt waits until the galaxy cutscene
		// ends.
		GalaxyUIController.Event_GalaxyUI_CutsceneFinished += OnGalaxyCutsceneFinished;
	}

	void OnGalaxyCutsceneFinished()
	{
		// Unsubscribes first so later cutscenes don't prompt again.
		GalaxyUIController.Event_GalaxyUI_CutsceneFinished -= OnGalaxyCutsceneFinished;

		ShowRateUsPrompt ();
		if(Event_RatingsManager_Prompt1Shown_AfterSecurityNexus != null)
		{
			Event_RatingsManager_Prompt1Shown_AfterSecurityNexus ();
		}
	}

	void AfterGameOverPrompt()
	{
		StartCoroutine(AfterGameOverPromptCo ());
	}

	IEnumerator AfterGameOverPromptCo()
	{
		// Polls once per frame until the game reaches the Credits state.
		while(GameManager.instance.GetGameState() != GameManager.GameState.Credits)
		{
			yield return null;
		}

		// A realtime wait ignores Time.timeScale, so a paused or slowed game still gets its
		// two-second delay.
		yield return new WaitForSecondsRealtime (2f);

        ShowRateUsPrompt();
        if(Event_RatingsManager_Prompt2Shown_AfterGameOver != null)
		{
			Event_RatingsManager_Prompt2Shown_AfterGameOver ();
		}
	}

	void OnNewLevel()
	{
		StartCoroutine (TrackLevelPerformance ());
	}

	/// <summary>
	/// Reads the rank before the level, waits the level out, then reads it again; a smaller rank
	/// number is a better place, so a move from 12 to 9 shows the prompt, while 9 to 9 or 9 to 12
	/// does not.
	/// </summary>
	IEnumerator TrackLevelPerformance()
	{
		if(supressGoodPerformance)
		{
			yield break;
		}

		ChallengeManager cm = ChallengeManager.instance;
		int id = cm.challengeIndex;
		Google2u.ChallengesRow row = GameManager.instance.challenges.Rows [id];
		PlayerData.ChallengeDataRecord record = PlayerData.instance.GetChallengeDataRecord (id);
		int leaderboardID = row._Leaderboard;

		// Only leaderboard challenges whose record already shows stars are tracked; any other
		// challenge ends the coroutine here.
		if (!cm.isLeaderboard) 
		{
			yield break;
		}

		if (record.starsAwarded == 0)
		{
			yield break;
		}

		int oldRanking = GameServicesManager.instance.GetPlayerRank (leaderboardID);
		if(oldRanking == -1)
		{
			yield break; // no connection to leaderboard
		}

		// Waits frame by frame while a ChallengeManager instance still exists, so the second rank
		// is read only after it is gone.
		while(ChallengeManager.instance != null)
		{
			yield return null;
		}

		int newRanking = GameServicesManager.instance.GetPlayerRank (leaderboardID);
		if(newRanking == -1)
		{
			yield break; // no connection to leaderboard
		}

		if(newRanking < oldRanking)
		{
			ShowGoodPerformancePrompt ();
		}

	}

	void ShowGoodPerformancePrompt()
	{
		// Persisting the flag before showing makes TrackLevelPerformance exit at its first check
		// on later levels.
		PlayerData.instance.SetSupressGoodPerformanceRateUs (true);  
		RefreshSupressGoodPerformance ();

        ShowRateUsPrompt();
        if(Event_RatingsManager_Prompt3Shown_AfterGoodPerformance != null)
		{
			Event_RatingsManager_Prompt3Shown_AfterGoodPerformance ();
		}
	}


	void ShowRateUsPrompt()
	{
        // Raised before the platform check, so listeners hear of the request even on platforms
        // that show nothing.
        if (Event_RatingsManager_PromptShown != null)
        {
            Event_RatingsManager_PromptShown();
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			NativeReviewRequest.RequestReview ();
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			if(!supressRateUsAndroid)
			{
				ShowAndroidRateUsPopUp ();
			}
		}
	}


	void ShowAndroidRateUsPopUp()
	{
		// Dialog text comes from localized strings; the store link is the market prefix plus the
		// loaded package name.
		var popup = AndroidRateUsPopUp.Create(GameManager.GetString("RateUsAndroid_Title", true), GameManager.GetString("RateUsAndroid_Message", true), marketURLAndroid + packageNameAndroid, GameManager.GetString("RateUsAndroid_Yes", true), GameManager.GetString("RateUsAndroid_Later", true), GameManager.GetString("RateUsAndroid_No", true));
		popup.ActionComplete += OnRatePopUpClose;  
	}

	/// <summary>
	/// Rated and declined both persist suppression; remind leaves it unset, so the next trigger
	/// shows the dialog again.
	/// </summary>
	void OnRatePopUpClose(AndroidDialogResult result)
	{
		switch (result) 
		{
		case AndroidDialogResult.RATED:
			{
				PlayerData.instance.SetAndroidSupressRateUs (true);  
				RefreshSupressRateUsAndroid ();
				break;
			}
		case AndroidDialogResult.REMIND:
			{
				break;
			}
		case AndroidDialogResult.DECLINED:
			{
				PlayerData.instance.SetAndroidSupressRateUs (true);  
				RefreshSupressRateUsAndroid ();
				break;
			}
		}
	}

	void RefreshSupressRateUsAndroid()
	{
		// Without a PlayerData instance the cached flag keeps its last value, which is false by
		// default.
		if(PlayerData.instance)
		{
			supressRateUsAndroid = PlayerData.instance.GetSettings ().androidSupressRateUs;
		}
	}

    void RefreshPackageNameAndroid()
    {
        // Package info arrives through an event; the handler unsubscribes itself and stores the
        // name.
        AndroidAppInfoLoader.ActionPacakgeInfoLoaded += OnPackageInfoLoaded;
        Singleton<AndroidAppInfoLoader>.Instance.LoadPackageInfo();
    }

    void OnPackageInfoLoaded(PackageAppInfo PackageInfo)
    {
        AndroidAppInfoLoader.ActionPacakgeInfoLoaded -= OnPackageInfoLoaded;
        packageNameAndroid = PackageInfo.packageName;
    }

    void RefreshSupressGoodPerformance()
	{
		// Read on all platforms; ShowGoodPerformancePrompt sets it to true.
		supressGoodPerformance = PlayerData.instance.GetSettings ().supressGoodPerformanceRateUs;
	}
}
