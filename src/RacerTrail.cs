/*
 * Manages one trail renderer through the Init, Trailing, Shed and Finished states. Assigning state
 * runs ConfigureState. SetRacerThruster links the trail to its thruster and enters Trailing, where
 * colours and thrust are copied each frame and the trail widens and lengthens with thrust.
 * ShedTrail unlinks the thruster, fixes the colours to the engine colour and lets the trail fade
 * until its time has passed, then destroys the object.
 */
using UnityEngine;

public class RacerTrail : MonoBehaviour {

    float startTime;
    const float minLifeTime = 0.5f; // trails won't shed if they aren't this old
    float shedTime;
    float thrust;

    RacerThruster thruster;
    TrailRenderer tr;
    Material mat;
    Color originalColour, accentColour, FXColour;
    public float colourMultiplier = 1f;

    float originalWidth, originalTime;
    public float accentLerp;
    public float accentWidthBoost;
    public float accentTimeModifier;

    bool fastFadeOnDeath;
    /// <summary>
    /// Each frame of a fast fade multiplies tr.time by this factor. For example, 1 s becomes about
    /// 0.82 s after 10 frames.
    /// </summary>
    const float fastFadeFactor = 0.98f;

    const string colName = "_TintColor";

    State _state;
    /// <summary>
    /// Every assignment reconfigures the renderer, even if the value is unchanged.
    /// </summary>
    State state {
        get { return _state; }
        set {
            _state = value;
            ConfigureState();
        }
    }

    void ConfigureState() {
        switch(state) {
            case State.Init:
                tr.enabled = false;
                break;
            case State.Trailing:
                tr.enabled = true;
                break;
            case State.Shed:
                thruster = null;
                tr.enabled = true;
                tr.autodestruct = true;
                // Once shed, the trail stops following thrust and draws plain engine colour times
                // colourMultiplier.
                FXColour = accentColour = originalColour;
                thrust = 0f;
                break;
            case State.Finished:
                Destroy(gameObject);
                break;
        }
    }

    enum State {
        Init,
        Trailing,
        Shed,
        Finished
    }

    void Awake() {
        startTime = Time.time;
        tr = GetComponent<TrailRenderer>();
        mat = GetComponent<Renderer>().material;
        originalTime = tr.time;
        originalWidth = tr.startWidth;
    }

    void Update() {
        switch(state) {
            case State.Trailing:
                UpdateColors();
                break;
            case State.Shed:
                if(fastFadeOnDeath) {
                    tr.time *= fastFadeFactor;
                    Color c = GetMatCol();
                    SetMatCol(c.OverrideAlpha(fastFadeFactor));
                }
                // Ends once the current trail time has passed since shedding, so a fast fade,
                // which shrinks tr.time, finishes sooner.
                if(Time.time > shedTime + tr.time)
                    state = State.Finished;
                break;
            // Init and Finished skip the visual updates.
            default:
                return;
        }
        UpdateVisuals();
        Flicker();
    }

    void UpdateColors() {
        originalColour = thruster.engineCol;
        accentColour = thruster.accentCol;
        FXColour = thruster.FXColor;
        thrust = thruster.thrust;
    }

    void UpdateVisuals() {
        SetMatCol(Color.Lerp(FXColour, accentColour, thrust * accentLerp) * colourMultiplier);

        if(state == State.Trailing) {
            // The start width grows up to 2.5× when thrust × accentWidthBoost reaches 1.
            float width = Mathf.Lerp(originalWidth, originalWidth * 2.5f, thrust * accentWidthBoost);
            // Example: originalTime 1, thrust 0.5 and modifier 1 give 2 s. The trail time then
            // eases 1% per frame toward it.
            float targetTime = originalTime + originalTime * 2f * (thrust * accentTimeModifier);

            tr.startWidth = width;
            tr.time = Mathf.Lerp(tr.time, targetTime, 0.01f);
        }
    }

    void Flicker() {
        // Every fourth frame the alpha is scaled by a random 0.5 to 0.95. The next UpdateVisuals
        // resets the colour, so the dip lasts one frame.
        if(Time.frameCount % 4 == 0) {
            Color c = GetMatCol();
            SetMatCol(c.OverrideAlpha(c.a * Random.Range(0.5f, 0.95f)));
        }
    }

    public void SetRacerThruster(RacerThruster r) {
        thruster = r;
        UpdateColors();
        state = State.Trailing;

    }

    public void ShedTrail(bool fastFade = false) {
        // An inactive trail is destroyed right away.
        if(!gameObject.activeInHierarchy) {
            Destroy(gameObject);
            return;
        }
        if(Time.time < startTime + minLifeTime) {  // if this trail is super fresh, destroy it
            state = State.Finished;
        }

        fastFadeOnDeath = fastFade;
        // Start of the fade window that Update measures against tr.time.
        shedTime = Time.time;
        state = State.Shed;
    }

    void SetMatCol(Color c) {
        mat.SetColor(colName, c);
    }

    Color GetMatCol() {
        return mat.GetColor(colName);
    }
}
