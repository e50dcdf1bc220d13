// The game's own LBContentController, re-created from its callers in src/ (not the original source).
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// The leaderboard list in the galaxy-map popup (8 entries) and in the racing HUD (3 entries): a
// window of player-centred scores from GameServicesManager, rebuilt whenever its data changes.
public class LBContentController : MonoBehaviour
{
    public enum DisplayContext { GalaxyUI, RacingUI }

    // Row template (kept inactive) with children "Rank", "Name" and "Score" (TextMeshProUGUI) and
    // "Player" (shown on the player's own row); each score gets a clone under entryContainer.
    public GameObject entryRef;
    public Transform entryContainer;
    // Shown in place of rows: while game services are not connected / while the board is empty.
    public GameObject notConnected;
    public GameObject noScores;

    int leaderboardID = -1;
    int entryCount;
    readonly List<GameObject> rows = new List<GameObject>();
    string lastListing;

    public void Init(int leaderboardID, DisplayContext context, int entryCount)
    {
        this.leaderboardID = leaderboardID;
        this.entryCount = entryCount;
        GameServicesManager.GSManager_LeaderboardDataChanged += Refresh;
        GameServicesManager.GSManager_LeaderboardRequestFailed += Refresh;
        GameServicesManager.GSManager_ConnectionStateChanged += Request;
        // The racing HUD stays up while the finished run's score goes in; the map popup is built
        // afresh each time it opens.
        if (context == DisplayContext.RacingUI)
            GameServicesManager.GSManager_PlayerScoreSubmitSuccess += Request;
        Request();
    }

    void OnDestroy()
    {
        GameServicesManager.GSManager_LeaderboardDataChanged -= Refresh;
        GameServicesManager.GSManager_LeaderboardRequestFailed -= Refresh;
        GameServicesManager.GSManager_ConnectionStateChanged -= Request;
        GameServicesManager.GSManager_PlayerScoreSubmitSuccess -= Request;
    }

    // Asks for fresh scores (they arrive as LeaderboardDataChanged) and shows what is known now.
    void Request()
    {
        GameServicesManager gsm = GameServicesManager.instance;
        if (gsm && gsm.IsServiceConnected)
            gsm.RequestPlayerCentredScores(leaderboardID, entryCount);
        Refresh();
    }

    void Refresh()
    {
        GameServicesManager gsm = GameServicesManager.instance;
        RenrovanLeaderboard board = gsm ? gsm.GetPlayerCentredScores(leaderboardID, entryCount) : null;

        foreach (GameObject old in rows)
        {
            old.SetActive(false);
            Destroy(old);
        }
        rows.Clear();

        notConnected.SetActive(board == null);
        noScores.SetActive(board != null && board.scores.Count == 0);
        if (board == null) return;

        var shown = new List<string>();
        foreach (RenrovanLeaderboard.Score s in board.scores)
        {
            string time = GameManager.FormatTime(s.score);
            shown.Add(s.rank + ". " + s.playerName + " " + time + (s.isPlayer ? " (player)" : ""));
            GameObject row = Instantiate(entryRef, entryContainer);
            row.name = "Entry_" + s.rank;
            row.transform.Find("Rank").GetComponent<TextMeshProUGUI>().text = s.rank.ToString();
            row.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = s.playerName;
            row.transform.Find("Score").GetComponent<TextMeshProUGUI>().text = time;
            row.transform.Find("Player").gameObject.SetActive(s.isPlayer);
            row.SetActive(true);
            rows.Add(row);
        }
        string listing = "Leaderboard " + leaderboardID + ": " + (shown.Count > 0 ? string.Join(", ", shown) : "no scores");
        if (listing != lastListing) Debug.Log(listing);
        lastListing = listing;
    }
}
