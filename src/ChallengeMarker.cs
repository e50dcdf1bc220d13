/*
 * Marks where a challenge node goes in the scene. On Start it instantiates the controller's
 * challenge control prefab under the same parent with the marker's anchors and local position,
 * copies its inspector settings, calls Init with the challenge row id, then destroys itself. In
 * the editor it draws a gizmo icon chosen by the row's type.
 */
using Google2u;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeMarker : MonoBehaviour
{
    public Challenges.rowIds challengeNumber;

    public GalaxyUIController galaxyUIController;

    [Tooltip("node is unavailable until this chapter")]
    public StoryManager.Chapter availableChapter;

    [Tooltip("will stop the unlock line's progress while the node is incomplete")]
    public bool impedeUnlockline;

    [Tooltip("node is unavailable until this challenge is completed (to at least one star)")]
    public int prerequisiteChallenge = -1;

    [Tooltip("node is locked until this challenge is completed (to at least one star)")] 
    public int prerequisiteChallengeUnlock = -1;

    public ChallengeControl.ChallengeAppearance challengeAppearance;

    public bool replayable = true;

    public bool showInteractionHint;

    void Start()
    {
        var control = Instantiate(galaxyUIController.challengeControlRef);
        var rect = GetComponent<RectTransform>();
        var controlRect = control.GetComponent<RectTransform>();
        controlRect.SetParent(rect.parent);
        controlRect.localScale = Vector3.one;
        controlRect.localRotation = Quaternion.identity;
        controlRect.anchorMin = rect.anchorMin;
        controlRect.anchorMax = rect.anchorMax;
        controlRect.localPosition = rect.localPosition;

        var challengeControl = control.GetComponent<ChallengeControl>();
        // Settings are copied before Init, because Init's first UpdateFromPlayerData reads them to
        // choose the state.
        challengeControl.availableChapter = availableChapter;
        challengeControl.prerequisiteChallenge = prerequisiteChallenge;
        challengeControl.prerequisiteChallengeUnlock = prerequisiteChallengeUnlock;
        challengeControl.impedeUnlockline = impedeUnlockline;
        challengeControl.challengeAppearance = challengeAppearance;
        challengeControl.replayable = replayable;
        challengeControl.showInteractionHint = showInteractionHint;
        // The row enum value is cast to the integer index the control uses for its table lookups.
        challengeControl.Init(galaxyUIController, (int)challengeNumber);

        // Once the control exists, the marker has no further role and is removed.
        Destroy(gameObject);
    }

    void OnDrawGizmos()
    {
        var challengeRow = Challenges.Instance.GetRow(challengeNumber);
        // Rogue is checked first, so a row with both a rogue mode and a leaderboard shows the
        // rogue icon; a missing row falls back to the default icon.
        if (challengeRow != null && challengeRow._RogueMode >= 0)
        {
            Gizmos.DrawIcon(transform.position, "ChallengeMarkerRogue.psd");  
        }
        else if (challengeRow != null && challengeRow._Leaderboard >= 0)
        {
            Gizmos.DrawIcon(transform.position, "ChallengeMarkerLeaderboard.psd");
        }
        else
        {
            Gizmos.DrawIcon(transform.position, "ChallengeMarker.psd");  
        }
    }
}
