/*
 * Acts as a barrier that blocks with its collider and line until Unlock is called. Unlock removes
 * both and breaks the line into fragment objects. It also scales and fades the icon, emits
 * particles along the line and plays a sound. Reset returns it to locked in Awake and, after the
 * level loads, on each player restart reported by the challenge manager.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(ParticleSystem))]
public class Lock : MonoBehaviour
{
    State state;
    public Collider2D col;
    public GameObject lockLine;
    public GameObject lockIcon;
    public GameObject lockLineFragment;
    [Header("Sound")]
    [DarkTonic.MasterAudio.SoundGroup] public string unlock;

    Vector3 lockIconOrigScale;

    public enum State
    {
        Locked,
        Unlocked
    }

    void OnEnable()
    {
        if (LevelManager.instance)
        {
            // Subscription to restarts is deferred until the level finishes loading; without a
            // level manager it never happens.
            LevelManager.instance.Event_LevelManager_LoadComplete += SubscribeEvents;
        }
    }

    void SubscribeEvents()
    {
        // The handler removes itself, so it subscribes once per load event.
        LevelManager.instance.Event_LevelManager_LoadComplete -= SubscribeEvents;
        if (ChallengeManager.instance)
        {
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += Reset;
        }
    }

    void Awake()
    {
        transform.localScale = Vector3.one; //important
        // The line's length lives only in its x scale, which RefreshLineRenderers and
        // SpawnFragments both read.
        lockLine.transform.localScale = new Vector3(lockLine.transform.localScale.x, 1.0f, 1.0f);
        RefreshLineRenderers();
        // The icon scale is captured before Reset, which restores it.
        lockIconOrigScale = lockIcon.transform.localScale;
        Reset();
    }

    void OnDisable()
    {
        if (ChallengeManager.instance)
        {
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= Reset;
        }
    }

    void Reset()
    {
        state = State.Locked;
        col.enabled = true;
        lockLine.SetActive(true);
        // Cancelling stops an unlock animation still running from scaling or fading the icon after
        // the reset.
        LeanTween.cancel(lockIcon);
        lockIcon.SetActive(true);
        lockIcon.transform.localScale = lockIconOrigScale;
        lockIcon.GetComponent<MeshRenderer>().material.color = Color.white;
    }

    public void Unlock()
    {
        state = State.Unlocked;
        col.enabled = false;
        lockLine.SetActive(false);
        SpawnFragments();

        //also lockIcon delete, with anim!
        LeanTween.cancel(lockIcon);
        LeanTween.scale(lockIcon, lockIconOrigScale * 3.0f, 1.0f).setEase(LeanTweenType.easeOutQuint);
        // The icon fades to zero alpha over one second and is deactivated when the fade completes.
        LeanTween.color(lockIcon, new Color(1, 1, 1, 0), 1.0f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() => { lockIcon.SetActive(false); });
        // RequireComponent guarantees this ParticleSystem exists.
        ParticleSystem ps = GetComponent<ParticleSystem>();
        EdgeCollider2D ec = lockLine.GetComponent<EdgeCollider2D>();
        // The first two points of the edge collider, converted to world space, give the line's
        // endpoints.
        Vector2 edge1 = lockLine.transform.TransformPoint(ec.points[0]);
        Vector2 edge2 = lockLine.transform.TransformPoint(ec.points[1]);
        // One particle is emitted per world unit of line length, truncated; a 7.8 unit line gives
        // 7 particles.
        int particleCount = (int)Vector2.Distance(edge1, edge2);
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        for (int idx = 0; idx < particleCount; ++idx)
        {
            emitParams.position = Vector2.Lerp(edge1, edge2, Random.value);
            // Each particle gets a random direction within a square, scaled by the system's start
            // speed.
            emitParams.velocity = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)) * ps.startSpeed;
            ps.Emit(emitParams, 1);
        }

        MasterAudio.PlaySoundAndForget(unlock);
    }

    void SpawnFragments()
    {
        // One fragment per 3 units of x scale, rounded: a scale of 10 gives 3.33, so 3 fragments;
        // scales below 1.5 give none.
        int count = (int)Mathf.Round(lockLine.transform.localScale.x / 3.0f);

        for (int i = 0; i < count; i++)
        {
            Transform fragment = Instantiate(lockLineFragment).transform;
            // i / count - 0.5 spaces fragments from the line's local -0.5 toward 0.5; with 3
            // fragments x is -0.5, -0.167 and 0.167. The fragment has no parent yet, so this local
            // position is a world position.
            fragment.localPosition = lockLine.transform.TransformPoint(new Vector3((float)i / count - 0.5f, 0.0f, 0.0f));
            fragment.rotation = lockLine.transform.rotation;
            fragment.parent = transform;
        }
    }

    void RefreshLineRenderers()
    {
        float newScale;
        // Child line renderers are shrunk so they render 2.5 units shorter than the line: a scale
        // of 10 gives 0.75, so 7.5 units drawn.
        newScale = ((lockLine.transform.localScale.x - 2.5f) / lockLine.transform.localScale.x);
        foreach (Transform t in lockLine.transform.GetChildren())
        {
            if (t.GetComponent<LineRenderer>())
            {
                t.localScale = new Vector3(newScale, 1.0f, 1.0f);
            }
        }
    }
}
