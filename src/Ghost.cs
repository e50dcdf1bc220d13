// The game's own Ghost, re-created from its callers in src/ (not the original source).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

// A ghost racer: it replays a recorded run and takes no part in the race (it does not register,
// collide or count). The run named by replayName is read from Ghosts/<replayName>.csv beside the
// game; with no name, or no such file, the ghost stays disabled. Each run the player starts restarts
// the replay; a restart puts the ghost back at the run's first point.
// With GameManager.writeGhostDataToDisk on, one ghost of the level records the player's run and
// writes it, whenever it is a best attempt or best lap, to Ghosts/Ghost_<challenge id>.csv in the
// same form: a header, then one line per fixed step: time since the run started, x, y, rotation in
// degrees, thrusting (0 or 1).
public class Ghost : MonoBehaviour
{
    public string replayName;

    struct Sample { public float time, x, y, rotation; public bool accelerate; }

    const string header = "time,x,y,rotation,accelerate";
    static Ghost recorder;

    Racer racer;
    Rigidbody2D rbody;
    ChallengeManager challengeManager;
    readonly List<Sample> replay = new List<Sample>();
    readonly List<Sample> record = new List<Sample>();
    float runTime;
    bool running;

    static string FilePath(string name) => Path.Combine(AppContext.BaseDirectory, "Ghosts", name + ".csv");

    void Awake()
    {
        racer = GetComponent<Racer>();
        rbody = GetComponent<Rigidbody2D>();
        rbody.simulated = false;
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(replayName)) Load(FilePath(replayName));
        racer.SetGhostDisabled(replay.Count == 0);
        if (GameManager.instance.writeGhostDataToDisk && recorder == null) recorder = this;

        challengeManager = ChallengeManager.instance;
        if (!challengeManager) return;
        challengeManager.Event_ChallengeManager_PlayerRestarted += OnRestarted;
        challengeManager.Event_ChallengeManager_PlayerRunStarted += OnRunStarted;
        challengeManager.Event_ChallengeManager_PlayerSetBestAttempt += Save;
        challengeManager.Event_ChallengeManager_PlayerSetBestLap += Save;
    }

    void OnDestroy()
    {
        if (recorder == this) recorder = null;
        if (!challengeManager) return;
        challengeManager.Event_ChallengeManager_PlayerRestarted -= OnRestarted;
        challengeManager.Event_ChallengeManager_PlayerRunStarted -= OnRunStarted;
        challengeManager.Event_ChallengeManager_PlayerSetBestAttempt -= Save;
        challengeManager.Event_ChallengeManager_PlayerSetBestLap -= Save;
    }

    void OnRestarted()
    {
        running = false;
        runTime = 0f;
        Show(0f);
    }

    void OnRunStarted()
    {
        running = true;
        runTime = 0f;
        record.Clear();
    }

    void FixedUpdate()
    {
        if (!running || !challengeManager || challengeManager.challengeState != ChallengeManager.ChallengeState.Active) return;
        Show(runTime);
        if (recorder == this && GameManager.instance.player)
        {
            Transform p = GameManager.instance.player.transform;
            record.Add(new Sample { time = runTime, x = p.position.x, y = p.position.y, rotation = p.eulerAngles.z,
                accelerate = GameManager.instance.player.GetComponent<Racer>().isAccelerating });
        }
        runTime += Time.fixedDeltaTime;
    }

    // Puts the ghost where the replay was at time t (between two samples, or at the last one).
    void Show(float t)
    {
        if (replay.Count == 0) return;
        int i = 0;
        while (i < replay.Count - 1 && replay[i + 1].time <= t) i++;
        Sample a = replay[i], b = replay[Mathf.Min(i + 1, replay.Count - 1)];
        float f = b.time > a.time ? Mathf.Clamp01((t - a.time) / (b.time - a.time)) : 0f;
        rbody.position = Vector2.Lerp(new Vector2(a.x, a.y), new Vector2(b.x, b.y), f);
        rbody.rotation = Mathf.LerpAngle(a.rotation, b.rotation, f);
        racer.controls.Accelerate = a.accelerate && i < replay.Count - 1;
    }

    void Load(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogWarning("Ghost: no replay at " + path);
            return;
        }
        foreach (string line in File.ReadAllLines(path))
        {
            string[] fields = line.Split(',');
            if (fields.Length < 5 || line == header) continue;
            replay.Add(new Sample { time = Parse(fields[0]), x = Parse(fields[1]), y = Parse(fields[2]), rotation = Parse(fields[3]), accelerate = fields[4].Trim() == "1" });
        }
    }

    static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    void Save()
    {
        if (recorder != this || record.Count == 0) return;
        var csv = new StringBuilder(header + "\n");
        foreach (Sample s in record)
            csv.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.####},{2:0.####},{3:0.###},{4}\n",
                s.time, s.x, s.y, s.rotation, s.accelerate ? 1 : 0));
        string path = FilePath("Ghost_" + challengeManager.challengeIndex);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, csv.ToString());
        Debug.Log("Ghost: wrote " + record.Count + " steps to " + path);
    }
}
