/*
 * Controls a racer's thruster visuals, with the Racer taken from the parent transform. Each Update
 * copies the racer's FX colour and a smoothed thrust, tints the flame and cone materials and the
 * optional wide particles, and, when acceleration or boost changes, scales the flame, the cone or
 * this object with LeanTween. Theme changes replace the engine and accent colours. It also owns
 * the racer's two trail objects. It spawns them under the parent, and RefreshTrails moves the old
 * ones to the grandparent to fade out as shed trails.
 */
using UnityEngine;
using System.Collections;

public class RacerThruster : MonoBehaviour {

    public GameObject racerTrailPrefab;
    public GameObject racerTrailLongPrefab;

    Racer racer;
    GameObject trail;
    GameObject trailLong;
    ParticleSystem particlesWide;
    private bool ghost;
    private bool racerAcceleratingLastFrame;
    /// <summary>
    /// Narrower than the sound script's check: only the Active challenge state counts here.
    /// </summary>
    private bool racerAccelerating {
        get {
            if(ChallengeManager.instance && ChallengeManager.instance.challengeState == ChallengeManager.ChallengeState.Active && racer.isAccelerating) return true;
            return false;
        }
    }
    private bool racerBoostingLastFrame;

    /// <summary>
    /// Shader colour property, also used by RacerTrail.
    /// </summary>
    const string colName = "_TintColor";
    public Color engineCol;
    public Color accentCol;
    public Color FXColor;
    /// <summary>
    /// Smoothed thrust, public because RacerTrail copies it each frame.
    /// </summary>
    public float thrust;

    /// <summary>
    /// Tween ids, -1 until the first tween is started.
    /// </summary>
    int thrustFlameTween = -1, thrustConeTween = -1, boostTween = -1;
    public GameObject thrustFlame;
    public GameObject thrustFlameVisual;
    private Material thrustFlameMat;
    public GameObject thrustCone;
    public GameObject thrustConeVisual;
    private Material thrustConeMat;
    public AnimationCurve thrustStart;

    #region Init
    void OnEnable() {
        ThemeManager.Event_ThemeManager_ThemeChanged += OnThemeChange;
    }
    void Awake() {
        // Must run before reading the racer fields, because it assigns racer from the parent
        // Racer.
        UpdateReferences();
        engineCol = racer.engineColor;
        accentCol = racer.accentColor;
        FXColor = racer.FXColor;
        ghost = (racer && racer.GetComponent<Ghost>()) ? true : false;
    }
    void Start() {
        // The flame and cone start hidden at scale zero, so the first acceleration grows them from
        // nothing.
        thrustFlame.transform.localScale = Vector3.zero;
        thrustFlame.SetActive(false);
        thrustCone.transform.localScale = Vector3.zero;
        thrustCone.SetActive(false);

        // Renderer.material gives this renderer its own material instance, so these tints do not
        // touch other racers.
        thrustFlameMat = thrustFlameVisual.GetComponent<MeshRenderer>().material;
        thrustConeMat = thrustConeVisual.GetComponent<MeshRenderer>().material;
    }
    void OnDisable() {
        ThemeManager.Event_ThemeManager_ThemeChanged -= OnThemeChange;
    }
    private void OnThemeChange() {
        ThemeDefinition theme = ThemeManager.instance.GetCurrentTheme();
        engineCol = theme.racerEngineCol;
        accentCol = theme.racerAccentCol;
    }
    #endregion

    #region Colours
    void Update() {
        RefreshColours();
        ApplyColours();
        UpdateAnimations();
    }

    void RefreshColours() {
        FXColor = racer.FXColor;
        // Moves 20% of the way to thrustVisual each frame.
        thrust = Mathf.Lerp(thrust, racer.thrustVisual, 0.2f);
    }

    void ApplyColours() {
        // Thrust 0 gives the FX colour and thrust 1 gives the accent colour.
        Color fadedTrailColour = Color.Lerp(FXColor, accentCol, thrust);
        if(particlesWide) {
            particlesWide.startColor = fadedTrailColour;
            var emission = particlesWide.emission;
            // Wide particles are emitted only while accelerating.
            emission.enabled = racerAccelerating;
        }

        // thruster visuals
        thrustFlameMat.SetColor(colName, Color.Lerp(engineCol, accentCol, thrust * 0.3f + 0.5f));
        // The cone moves 0 to 0.5 of the way toward the accent colour as thrust rises. The flame
        // above moves 0.5 to 0.8 of the way.
        thrustConeMat.SetColor(colName, Color.Lerp(engineCol, accentCol, thrust * 0.5f));
    }
    #endregion

    #region Anim
    void UpdateAnimations() {

        // Animations run only when the state changes, and the last-frame flags are updated after
        // each change.
        var accelerating = racerAccelerating;

        // accel animations
        if(racerAcceleratingLastFrame != accelerating) {
            if(accelerating) AnimThrusterStart();
            else AnimThrusterStop();
            racerAcceleratingLastFrame = accelerating;
        }



        // boost animations
        var boosting = accelerating && racer.inBoostZone;
        // Boost needs acceleration as well, so releasing thrust inside a boost zone also shrinks
        // the object back.
        if(racerBoostingLastFrame != boosting) {
            if(boosting) AnimBoostStart();
            else AnimBoostStop();
            racerBoostingLastFrame = boosting;
        }
    }

    void AnimThrusterStart() {
        thrustFlame.SetActive(true);
        thrustCone.SetActive(true);
        LeanTween.cancel(thrustFlameTween);
        LeanTween.cancel(thrustConeTween);
        // The previous tweens are cancelled, so a start during a stop grows from the current scale
        // over 0.13 s, eased by the thrustStart curve.
        thrustFlameTween = LeanTween.scale(thrustFlame, Vector3.one, 0.13f).setEase(thrustStart).id;
        thrustConeTween = LeanTween.scale(thrustCone, Vector3.one, 0.13f).setEase(thrustStart).id;
    }

    void AnimThrusterStop() {
        LeanTween.cancel(thrustFlameTween);
        LeanTween.cancel(thrustConeTween);
        // The flame and cone are deactivated only when the shrink completes. AnimThrusterStart
        // activates them again.
        thrustFlameTween = LeanTween.scale(thrustFlame, Vector3.zero, 0.2f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnComplete(() => thrustFlame.SetActive(false))
            .id;
        thrustConeTween = LeanTween.scale(thrustCone, Vector3.zero, 0.2f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnComplete(() => thrustCone.SetActive(false))
            .id;
    }

    void AnimBoostStart() {
        LeanTween.cancel(boostTween);
        // Scales the whole thruster to 1.5× in 0.1 s, and AnimBoostStop brings it back to 1× over
        // 0.6 s.
        boostTween = LeanTween.scale(gameObject, Vector3.one * 1.5f, 0.1f).setEase(thrustStart).id;
    }

    void AnimBoostStop() {
        LeanTween.cancel(boostTween);
        boostTween = LeanTween.scale(gameObject, Vector3.one, 0.6f).setEase(LeanTweenType.easeOutCubic).id;
    }
    #endregion





    /// <summary>
    /// Sheds the current trails and then spawns new ones. The spawn waits one frame while active,
    /// and runs at once when inactive because an inactive object cannot start a coroutine.
    /// </summary>
    public void RefreshTrails(Vector3? pos=null) {
        ShedTrails(pos);
        if(gameObject.activeInHierarchy)
            StartCoroutine(SpawnTrailsDelayed());
        else
            SpawnTrails();
    }

    /// <summary>
    /// pos, if given, moves each trail before it is shed. Moving it to the grandparent detaches it
    /// from the racer. Clearing the field lets SpawnTrails make a new one.
    /// </summary>
    public void ShedTrails(Vector3? pos=null) {
        if(trail) {
            if(pos != null) {
                trail.transform.position = (Vector3)pos;
            }
            trail.GetComponent<RacerTrail>().ShedTrail(ghost);
            trail.transform.parent = transform.parent.parent;
            trail = null;
        }
        if(trailLong) {
            if(pos != null) {
                trailLong.transform.position = (Vector3)pos;
            }
            trailLong.GetComponent<RacerTrail>().ShedTrail(ghost);
            trailLong.transform.parent = transform.parent.parent;
            trailLong = null;
        }
    }

    IEnumerator SpawnTrailsDelayed() {
        yield return null;
        SpawnTrails();
    }

    void SpawnTrails() {
        Transform parent = transform.parent;
        // Creates a trail only if the field is empty and a prefab is set, placed at the parent's
        // pose and parented to it.
        if(trail == null && racerTrailPrefab) {
            trail = Instantiate(racerTrailPrefab, parent.position, parent.rotation);
            trail.transform.parent = parent;
            RacerTrail rt = trail.GetComponent<RacerTrail>();
            rt.SetRacerThruster(this);
            // Ghost racers' trails are drawn at half colour.
            if(ghost) rt.colourMultiplier = 0.5f;
        }
        if(trailLong == null && racerTrailLongPrefab) {
            trailLong = Instantiate(racerTrailLongPrefab, parent.position, parent.rotation);
            trailLong.transform.parent = parent;
            RacerTrail rt = trailLong.GetComponent<RacerTrail>();
            rt.SetRacerThruster(this);
            if(ghost) rt.colourMultiplier = 0.5f;
        }
    }

    public void UpdateReferences() {
        // Must run before anything reads racer. The ParticlesWide child is optional, and
        // particlesWide stays null without it.
        racer = transform.parent.GetComponent<Racer>();

        Transform particlesWideObj = transform.Find("ParticlesWide");
        if(particlesWideObj) particlesWide = particlesWideObj.GetComponent<ParticleSystem>();
    }
}
