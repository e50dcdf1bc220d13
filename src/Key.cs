/*
 * Drives a key pickup through Default, Collected and Used. Setting the state property runs
 * ConfigureState only on a real change, and ConfigureState applies the collider, tweens, effects
 * and sound for the new state. Update sways the key every frame and, once it is collected or used,
 * drags it toward owner, which SetCollected supplies. A ChallengeManager restart calls Reset,
 * which puts the key back at its starting position and scale.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Key : MonoBehaviour
{
    public enum State { Default, Collected, Used }

    State _state;
    public State state
    {
        get
        {
            return _state;
        }
        private set
        {
            if (_state != value)
            {
                _state = value;
                ConfigureState();
            }
        }
    }

    Vector3 originalPos;
    Vector3 originalScale;
    Collider2D col;
    /// <summary>
    /// Set by SetCollected; in the Used state the key keeps chasing the same owner.
    /// </summary>
    Transform owner;
    MeshRenderer mr;

    public GameObject collectFX;

    [Tooltip("object to send trigger to upon collection")]
    public GameObject onCollectTrigger;

    [Header("Sound")]
    [SoundGroup]
    public string collectSound;

    // idle sway
    const float swayAngle = 8;
    const float swaySpeed = 2;

    float swayOffset;

    // size / chase
    const float collectedScale = 0.5f;

    const float collectedChase = 7.8f;
    const float usedChase = 6f;

    void OnEnable()
    {
        if (LevelManager.instance)
            LevelManager.instance.Event_LevelManager_LoadComplete += SubscribeEvents;
        // Enabled again after the load, whose event has been sent: subscribe at once.
        if (LevelManager.instance && LevelManager.instance.levelState == LevelManager.LevelState.Ready)
            SubscribeEvents();
    }
    void SubscribeEvents()
    {
        LevelManager.instance.Event_LevelManager_LoadComplete -= SubscribeEvents;

        if (ChallengeManager.instance)
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += Reset;
    }
    void Awake()
    {
        originalPos = this.transform.position;
        originalScale = this.transform.localScale;

        col = this.GetComponent<Collider2D>();

        mr = this.GetComponent<MeshRenderer>();

        // A random phase over one full sine period keeps keys from swaying in step.
        swayOffset = Random.Range(0, Mathf.PI * 2);

        // Because _state is already Default, the assignment in Reset sees no change, so
        // ConfigureState does not run from Awake.
        _state = State.Default;
        Reset();
    }
    void OnDisable()
    {
        if (LevelManager.instance)
            LevelManager.instance.Event_LevelManager_LoadComplete -= SubscribeEvents;
        if (ChallengeManager.instance)
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= Reset;
    }

    void ConfigureState()
    {
        // Cancelling first stops a running Collected or Used tween, so it cannot override
        // Default's snap back to the original scale and colour.
        LeanTween.cancel(gameObject);

        switch (state)
        {
            case State.Default:
                col.enabled = true;

                transform.position = originalPos;
                transform.localScale = originalScale;
                mr.enabled = true;
                // White at full alpha undoes the Used fade.
                mr.material.color = Color.white;

                owner = null;

                SetParticlesEmission(true);
                break;

            case State.Collected:
                CreateFX();

                col.enabled = false;

                LeanTween.scale(gameObject, originalScale * collectedScale, 0.3f).setEase(LeanTweenType.easeOutCubic);

                MasterAudio.PlaySoundAndForget(collectSound);

                break;
            case State.Used:
                CreateFX();

                col.enabled = false;

                LeanTween.scale(gameObject, originalScale * 3, 0.3f).setEase(LeanTweenType.easeOutCubic);
                // The key grows to triple size while fading to clear over 0.3 s, and only then is
                // the renderer hidden.
                LeanTween.color(gameObject, new Color(1, 1, 1, 0), 0.3f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
                {
                    mr.enabled = false;
                });

                SetParticlesEmission(false);
                break;
        }
    }

    void SetParticlesEmission(bool emit)
    {
        ParticleSystem emitter = GetComponent<ParticleSystem>();
        if (emitter == null) return;

        ParticleSystem.EmissionModule em = emitter.emission;
        em.enabled = emit;
    }

    void Update()
    {
        // The angle is sin((time + offset) × 2) × 8, so it swings between −8 and 8 degrees with a
        // period of π seconds.
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Sin((Time.time + swayOffset) * swaySpeed) * swayAngle);

        switch (state)
        {
            case State.Default:
                break;

            case State.Collected:
                // The key moves a fixed fraction of the remaining gap each frame. At 60 fps that
                // is 7.8 × 0.0167, about 13%, so it eases in and never quite arrives.
                transform.position = Vector2.Lerp(transform.position, owner.position, collectedChase * Time.deltaTime);
                break;

            case State.Used:
                transform.position = Vector2.Lerp(transform.position, owner.position, usedChase * Time.deltaTime);
                break;
        }
    }

    void Reset()
    {
        state = State.Default;
    }

    void CreateFX()
    {
        GameObject fx = Instantiate(collectFX, transform.position, Quaternion.identity);
        fx.transform.parent = this.transform.parent;
    }


    #region interface
    public void SetCollected(Transform newOwner)
    {
        owner = newOwner;
        // owner is updated before this check, so a second call hands the key to a new owner
        // without repeating the effect, sound or trigger.
        if (state == State.Collected) return;
        state = State.Collected;

        if (onCollectTrigger)
            onCollectTrigger.SendMessage("Trigger");
    }

    public void SetUsed()
    {
        state = State.Used;
    }

    #endregion
}
