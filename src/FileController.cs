/*
 * Shows one file panel. Init stores the file id and the caller, looks up which content to show and
 * loads its header and body strings. TransitionIn scales the panel up from zero. When that tween
 * ends, Begin marks the file as used and starts the typed, garbled text, and after that input is
 * turned on. TransitionOut turns input off and either shrinks the panel before destroying it or
 * destroys it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class FileController : MonoBehaviour
{
    [Header("Header")]
    public TextMeshProUGUI headerText;
    public TextMeshProUGUI fileText;
    public Scrollbar scrollbar;
    public ScrollRect scrollRect;

    [Header("Sounds")]
    [SoundGroup]
    public string upSound;
    [SoundGroup]
    public string downSound;

    private GalaxyUIController controller;

    // file data
    private string fulltext;
    /// <summary>
    /// Both stay -1 until Init sets them; contentID can differ from id because it is fetched from
    /// PlayerData per file.
    /// </summary>
    private int id = -1, contentID = -1;

    // init stuff
    public void Init(int id, GalaxyUIController c)
	{
        this.id = id;
        this.controller = c;

        // which step are we on?
        contentID = PlayerData.instance.GetFileContentID(id);
		if (contentID == -1)
		{
            Debug.Log("file remap data is invalid??? Showing file 0.");
            contentID = 0;
		}

        // get text
        Refresh();
	}

    private bool _interactable = true;
    bool interactable {
        get
        {
            return _interactable;
        }
        set
        {
            _interactable = value;
            // Both flags change together, so an inactive panel neither takes clicks nor blocks
            // raycasts to what lies behind it.
            GetComponent<CanvasGroup>().interactable = _interactable;
            GetComponent<CanvasGroup>().blocksRaycasts = _interactable;
        }
    }

	private void Start()
	{
        // Input stays off until AnimateIn finishes the unfurl.
        interactable = false;
	}

	void Refresh()
	{
        // The text area is hidden until ShowText turns it back on, so nothing shows before typing
        // starts.
        scrollRect.gameObject.SetActive(false);

        // The two-digit format pads the key, so contentID 7 looks up FileHeader07 and FileText07.
        headerText.text = GameManager.GetString(string.Format("FileHeader{0:00}", contentID), false);
        fulltext = GameManager.GetString(string.Format("FileText{0:00}", contentID), false);

    }

	private void Begin()
	{
        PlayerData.instance.SetFileUsed(id);

        ShowText();
    }

    IEnumerator DisplayCutscene()
	{
        yield return new WaitForSeconds(0.75f);
        yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(string.Format("File_{0:00}", contentID)));
	}

    void ShowText()
    {
        // hack in the typer
        scrollRect.gameObject.SetActive(true);

        // start scrolled to bottom of the window
        ResetScrollStuff();

        // start the writer
        string text = fileText.GetComponent<Garbler>().PrepString(fulltext);
        // The Typer gets the string after the Garbler has prepared it, not the raw fulltext; the
        // header uses the text Refresh already put in headerText.
        fileText.GetComponent<Typer>().StartTyper(text, Cutscene.DialogueDeliverySpeed.Normal, null);
        fileText.GetComponent<Garbler>().Begin();
        text = headerText.GetComponent<Garbler>().PrepString(headerText.text);
        headerText.GetComponent<Typer>().StartTyper(text, Cutscene.DialogueDeliverySpeed.Normal, null);
        headerText.GetComponent<Garbler>().Begin();
    }

    // actual file scrolling
    void ResetScrollStuff()
	{
        scrollbar.value = 1;
        // StopMovement clears any leftover scroll momentum so the reset position holds.
        scrollRect.StopMovement();
	}
    
    // callback for the quit button
    public void QuitButtonCallback()
	{
        // A quit press is ignored when there is no controller or it is not active.
        if (controller && controller.IsActive)
        {
            controller.FileQuitButtonCallback();
        }
    }

    // transitions
    public void TransitionIn()
	{
        StartCoroutine(AnimateIn());
	}
    IEnumerator AnimateIn()
	{
        // save for later
        Vector3 fullScale = transform.localScale;

        // shrink to matchstick thingo
        transform.localScale = Vector2.zero;

        // audio
        MasterAudio.PlaySound3DAtTransformAndForget(upSound, transform);

        yield return new WaitForSeconds(0.15f);

        // unfurl
        var tweenId = LeanTween.scale(GetComponent<RectTransform>(), fullScale, 0.25f).setEase(LeanTweenType.easeOutQuint).setOnComplete(() => { Begin(); }).id;
        // By the time this wait ends, the tween's completion callback has already run Begin.
        yield return StartCoroutine(tweenId.WaitForLeanTween());

        // allow file reading
        interactable = true;
    }
    public void TransitionOut(bool immediate=false)
	{
        // Stopping coroutines here keeps an unfinished AnimateIn from turning input back on after
        // the close starts.
        StopAllCoroutines();
        interactable = false;

        if (!immediate)
        {
            StartCoroutine(AnimateOut());
        }
		else
		{
            // An immediate close skips the sound and the shrink tween.
            DestroyThis();
		}
    }
    IEnumerator AnimateOut()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(downSound, transform);

        // Any running unfurl tween is cancelled first so it does not fight the shrink.
        LeanTween.cancel(gameObject);
        var tweenId = LeanTween.scale(GetComponent<RectTransform>(), Vector2.zero, 0.15f).setEase(LeanTweenType.easeOutCubic).id;
        yield return StartCoroutine(tweenId.WaitForLeanTween());

        DestroyThis();
    }
    private void DestroyThis()
	{
        // kill
        Destroy(gameObject);
    }
}
