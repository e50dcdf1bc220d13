/*
 * Animates a two-layer background for a reset scene and later fades it to black, while the front
 * texture jitters during Update. The first Trigger runs Transition, which tints both layers along
 * their gradients while moving the object to depth 50, and ducks sound effects after a delay. Each
 * later Trigger fades the camera and both layers to black, stretches the racing UI fader, and
 * hooks a music fade to the challenge finishing. OnDisable undoes the fader change, unducks
 * effects and unhooks the music fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CUL.UI;
using DarkTonic.MasterAudio;

public class ResetBackground : MonoBehaviour
{
    public GameObject back;
    public GameObject front;

    [UnityEngine.Serialization.FormerlySerializedAs("transGradient")]
    public Gradient transGradientBack;
    public Gradient transGradientFront;

    public float transitionTime = 5f;

    public float fadeOutTime = 3f;

    public float sfxFadeDelay = 3f;

    public float sfxFadeDuration = 3f;

    /// <summary>
    /// sharedMaterial is used, so every renderer using these materials shows the tint and texture
    /// changes.
    /// </summary>
    Material matBack;
    Material matFront;

    Vector2 tiling;
    Vector3 origPos;

    const string colName = "_TintColor";
    const string texName = "_MainTex";

    /// <summary>
    /// While false, the next Trigger runs Transition. Transition sets it, so later Triggers fade to
    /// black.
    /// </summary>
    bool resetComplete;

    ScreenFadeUIView racingUIScreenFader;
    float delayAfterFadeOutBackup;
    const float fadeTime = 3f;
    const float delayTime = 3.5f; // make sure the fader doesn't fade out while the background is going to black

    void Start()
    {
        matBack = back.GetComponent<MeshRenderer>().sharedMaterial;
        matFront = front.GetComponent<MeshRenderer>().sharedMaterial;

        tiling = matFront.GetTextureScale(texName);

        origPos = transform.position;
    }
    private void OnDisable() 
    {
        UnhackScreenFader();
        AudioManager.instance.ForceUnDuckSfx(0f);
        if (ChallengeManager.instance) ChallengeManager.instance.Event_ChallengeManager_ChallengeFinished -= SlowFadeDownMusic;
    }

    void Update()
    {
        AnimateFrontMaterial();
    }

    void AnimateFrontMaterial()
    {
        // Skipping every fourth frame updates the texture on three frames out of four.
        if (Time.frameCount % 4 == 0) return;

        Vector2 offset = Vector2.zero;

        // The int overload excludes 31, so offsets run from 0 to 30/32 in steps of 1/32.
        offset.x = Random.Range(0, 31) / 32f;
        offset.y = Random.Range(0, 31) / 32f;


        // Each axis flips sign with a 25% chance per update, mirroring the texture. tiling starts
        // from the material's scale read in Start.
        if (Random.value > 0.75f) tiling.x *= -1;
        if (Random.value > 0.75f) tiling.y *= -1;

        matFront.SetTextureScale(texName, tiling);
        matFront.SetTextureOffset(texName, offset);
    }

    void Trigger()
    {
        if (!resetComplete)
        {
            Transition();

            StartCoroutine(FadeDownSFX());
        }
        else
        {
            SlowFadeBackgroundToBlack();
            HackScreenFader();
            // Subscribed once, however many later Triggers come.
            ChallengeManager.instance.Event_ChallengeManager_ChallengeFinished -= SlowFadeDownMusic;
            ChallengeManager.instance.Event_ChallengeManager_ChallengeFinished += SlowFadeDownMusic;
        }
    }

    IEnumerator FadeDownSFX()
    {
        yield return new WaitForSeconds(sfxFadeDelay);
        AudioManager.instance.ForceDuckSfx(sfxFadeDuration);
    }

    void Transition()
    {
        foreach (Transform t in transform.GetChildren())
            t.gameObject.SetActive(true);

        transform.position = origPos;

        // Starting at 0 shows the gradients' first colours before the tween advances them linearly
        // to 1 over transitionTime.
        GradientSet(0);

        LeanTween.value(gameObject, 0, 1, transitionTime).setOnUpdate((float v) =>
        {
            GradientSet(v);
        }).setEase(LeanTweenType.linear);

        LeanTween.move(gameObject, new Vector3(0,0,50), transitionTime).setEase(LeanTweenType.easeOutQuad);

        resetComplete = true;
    }

    void SlowFadeBackgroundToBlack()
    {
        RenderRigManager.instance.GetChaseCamera().SetTarget(gameObject, Quaternion.identity, true);

        ThemeManager.instance.LerpToTheme("storyMessageDark", 0, false);

        Camera.main.backgroundColor = Color.white;
        
        var bgManager = FindObjectOfType<BackgroundManager>();
        // The BackgroundManager, if still there, is removed so the camera background colour shows.
        if (bgManager) Destroy(bgManager.gameObject);

        LeanTween.value(gameObject, 0, 1, fadeOutTime).setOnUpdate((float v) =>
        {
            Camera.main.backgroundColor = Color.Lerp(Color.white, Color.black, v);
        }).setEase(LeanTweenType.linear);
      
        SetCol(matBack, Color.clear);
        SetCol(matFront, Color.clear);
    }

    void HackScreenFader()
    {
        racingUIScreenFader = UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<ScreenFadeUIView>();

        racingUIScreenFader.useCustomFadeTime = true;
        racingUIScreenFader.customFadeTime = fadeTime;

        // The old delay is kept so UnhackScreenFader can restore it.
        delayAfterFadeOutBackup = racingUIScreenFader.delayAfterFadeOut;
        racingUIScreenFader.delayAfterFadeOut = delayTime;
    }

    void UnhackScreenFader()
    {
        // racingUIScreenFader stays null until HackScreenFader runs, so disabling before a later
        // Trigger restores nothing.
        if (racingUIScreenFader != null)
        {
            racingUIScreenFader.useCustomFadeTime = false;
            racingUIScreenFader.delayAfterFadeOut = delayAfterFadeOutBackup;
        }

    }

    void SlowFadeDownMusic()
    {
        // fade down over most of the final fade, but stop before the end of the level to give the game time to stop the playlist
        MasterAudio.OnlyPlaylistController.FadeToVolume(0, 4.75f, () =>
        {
            DarkTonic.MasterAudio.MasterAudio.StopPlaylist();
        });
    }

    void GradientSet(float v)
    {
        // For example, v = 0.5 takes each gradient's midpoint colour, whose alpha SetCol then
        // halves.
        SetCol(matBack, transGradientBack.Evaluate(v));
        SetCol(matFront, transGradientFront.Evaluate(v));
    }

    void SetCol(Material mat, Color c)
    {
        c.a *= 0.5f; // enough to work with darks & drk lrs
        mat.SetColor(colName, c);
    }
}
