/*
 * Reveals a line of TextMeshPro text one character at a time, fading each new character in. It
 * skips over rich-text tags so their markup is not faded, and lengthens pauses after line breaks
 * and sentence punctuation. StartTyper stores the line, applies a delivery speed and sets active.
 * From then on, Update adds each character whose time has come to a list of fade entries, raises
 * newCharEvent for it, and rebuilds the displayed string from that list every frame. Once every
 * character is shown and opaque the list empties, and the next Update calls StopTyper, which shows
 * the whole line, starts a blinking cursor and runs the finished callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

public class Typer : MonoBehaviour
{
    private bool _active;
    bool initCompleted = false;
    TextMeshProUGUI text;
    int currentOffset = 0;
    float nextCharTime = 0f;

    /// <summary>
    /// The invisible cursor is appended while typing so the glyph's space is already taken;
    /// BlinkCursor swaps between the two forms.
    /// </summary>
    const string cursorVisible = "▒";
    const string cursorInvisible = "<color=#00000000>▒</color>";

    Garbler garbler = null;

    public Action newCharEvent = null;
    public bool renderEntireString = false;
    public float fadeInTime = 0.1f;
    public float delayOnPeriod = 0.1f;
    public float delayOnNewLine = 0.1f;

    // Overrides based on delivery speed
    int charsPerSecondOrig = 0;
    float fadeInTimeOrig = 0.0f;
    float delayOnNewLineOrig = 0.0f;

    Action finishedCallback = null;

    List<FadeEntry> fades = new List<FadeEntry>();
    StringBuilder sb;
    string fullText = string.Empty;
    /// <summary>
    /// Holds the line without the appended cursor; BlinkCursor draws from it so the cursor is not
    /// doubled.
    /// </summary>
    string fullTextBackup = string.Empty;
    Color origCol = Color.white;
    /// <summary>
    /// Hex string of the text colour, reused for fading characters outside any colour tag.
    /// </summary>
    string originalColStr = string.Empty;

    public int charsPerSecond = 20;
    public bool insertCursor = true;

    public bool active
    {
        get { return _active; }
        private set
        {
            _active = value;
        }
    }

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
        fullText = text.text;
        text.enabled = false;
        origCol = text.color;
        originalColStr = NGUIText.EncodeColor24(origCol);

        // Make copies of overridable attributes
        charsPerSecondOrig = charsPerSecond;
        fadeInTimeOrig = fadeInTime;
        delayOnNewLineOrig = delayOnNewLine;

        text.enabled = this.active;
        garbler = GetComponent<Garbler>();

        initCompleted = true;
    }

    public void StartTyper(string line, Cutscene.DialogueDeliverySpeed speed, Action onFinished = null)
    {
        // Stops a BlinkCursor left running from the previous line, so it cannot overwrite the new
        // text.
        StopAllCoroutines();

        fullTextBackup = line;
        fullText = line;

        // No cursor is added when GameManager.isArabic is set, and StopTyper then skips blinking
        // too.
        if(insertCursor && !GameManager.isArabic)
        {
            fullText += cursorInvisible;
        }

        sb = new StringBuilder(fullText.Length);

        SetTyperSpeed(speed);

        finishedCallback = onFinished;
        StartTyper();
    }

    void SetTyperSpeed(Cutscene.DialogueDeliverySpeed speed)
    {
        // NoChange keeps whatever speed is set now.
        if(speed == Cutscene.DialogueDeliverySpeed.NoChange)
        {
            return;
        }

        // Multipliers apply to the values saved in Awake, not to the current ones, so speeds never
        // compound. Normal and any other unlisted value leave them at 1, which restores the
        // originals. With 20 chars per second and a 0.1 s fade, ReallySlow gives (int)(20 × 0.2) =
        // 4 chars per second and a 0.3 s fade.
        float charMultiplier = 1f;
        float appearMultiplier = 1f;
        float breakMultiplier = 1f;

        switch(speed)
        {
            case Cutscene.DialogueDeliverySpeed.Fast:
                charMultiplier = 1.5f;
                appearMultiplier = 0.75f;
                breakMultiplier = 0.75f;
                break;

            case Cutscene.DialogueDeliverySpeed.ReallyFast:
                charMultiplier = 2.0f;
                appearMultiplier = 0.50f;
                breakMultiplier = 0.50f;
                break;

            case Cutscene.DialogueDeliverySpeed.Slow:
                charMultiplier = 0.5f;
                appearMultiplier = 1.5f;
                breakMultiplier = 1.5f;
                break;

            case Cutscene.DialogueDeliverySpeed.ReallySlow:
                charMultiplier = 0.2f;
                appearMultiplier = 3f;
                breakMultiplier = 1.5f;
                break;
        }

        // The int cast truncates, so a small base can drop to 0: 3 × 0.2 = 0.6 becomes 0, and
        // Update lifts it back to 1.
        charsPerSecond = (int)(charsPerSecondOrig * charMultiplier);
        fadeInTime = fadeInTimeOrig * appearMultiplier;
        delayOnNewLine = delayOnNewLineOrig * breakMultiplier;
    }

    public void ForceUpdateText(string s)
    {
        fullText = s;
        // The cursor blink redraws from the backup, so it takes the new text too.
        fullTextBackup = s;

        // Redraws only when typing has ended and text is already on screen.
        if(!this.active && text.text != string.Empty && text.enabled)
        {
            SetText(fullText);
        }
    }

    public string GetText()
    {
        return fullText;
    }

    void StartTyper()
    {
        this.active = true;

        if(text)
        {
            text.enabled = true;
        }

        Reset();
        // Calling Update at once shows the first character in the same frame; if fullText is
        // empty, no fade is added and this call goes straight to StopTyper.
        Update();
    }

    public void StopTyper()
    {
        this.active = false;

        if(text)
        {
            text.enabled = true;
        }

        Reset();
        // fullText still ends with the transparent cursor when one was added, so the line width
        // matches the blinking version.
        SetText(fullText);

        if(insertCursor && !GameManager.isArabic)
        {
            StartCoroutine(BlinkCursor());
        }

        // Cleared before the call, so a callback that starts the next line keeps that line's own.
        Action callback = finishedCallback;
        finishedCallback = null;
        if(callback != null)
        {
            callback();
        }
    }

    IEnumerator BlinkCursor()
    {
        bool showCursor = true;

        while(true)
        {
            SetText(fullTextBackup + (showCursor ? cursorVisible : cursorInvisible));
            showCursor = !showCursor;
            yield return new WaitForSecondsRealtime(0.25f);
        }
    }

    /// <summary>
    /// With softReset the current speed stays; otherwise it returns to the values saved in Awake.
    /// Before Awake has run, only the flag, fades and callback are cleared.
    /// </summary>
    public void ResetTyper(bool softReset = false)
    {
        this.active = false;

        Reset();
        if(initCompleted)
        {
            text.enabled = this.active;
            SetText(string.Empty);

            if(!softReset)
            {
                SetTyperSpeed(Cutscene.DialogueDeliverySpeed.Normal);
            }
        }

        finishedCallback = null;
    }

    void Reset()
    {
        fades.Clear();
        currentOffset = 0;
        nextCharTime = 0f;
    }

    void Update()
    {
        if(!active)
        {
            return;
        }

        // Several characters can be added in one frame when the frame took longer than their
        // delays, because nextCharTime advances by each character's delay rather than from the
        // current time.
        while(currentOffset < fullText.Length && RealTime.time >= nextCharTime)
        {
            int charOffsetInFullText = currentOffset;

            // Check to see if we triggered on a rich text tag. We need to do some trickery in this case
            // to jump over the tag so the fader doesn't try and apply an alpha to it
            string openTag = string.Empty;
            string closeTag = string.Empty;

            // An opening tag counts only if it holds exactly one '<', one '>' and one '='. Its
            // length is skipped and the character after it is the one revealed, so for
            // '<color=#ff0000>a' at offset 0, currentOffset goes to 15 and then 16.
            if(currentOffset + 1 < fullText.Length && fullText[currentOffset] == '<' && fullText[currentOffset + 1] != '/')
            {
                int endOfTagIndex = fullText.IndexOf('>', currentOffset);

                if(endOfTagIndex != -1)
                {
                    string tag = fullText.Substring(currentOffset, (endOfTagIndex - currentOffset) + 1);

                    // Checking for < > and =  used to prevent false positives from just text usage
                    if(tag.Count(f => f == '<') == 1 &&
                       tag.Count(f => f == '>') == 1 &&
                       tag.Count(f => f == '=') == 1)
                    {
                        openTag = tag;
                        currentOffset += openTag.Length;
                    }
                }
            }

            // check for a close tag
            if(currentOffset + 2 < fullText.Length && fullText[currentOffset + 1] == '<' && fullText[currentOffset + 2] == '/')
            {
                // This closing tag follows the character being revealed, so it is recorded on that
                // character's entry and skipped; it must hold exactly one '<', one '>' and one
                // '/'.
                int endOfTagIndex = fullText.IndexOf('>', currentOffset + 2);

                if(endOfTagIndex != -1)
                {
                    string tag = fullText.Substring(currentOffset + 1, (endOfTagIndex - (currentOffset + 1)) + 1);

                    // Checking for < > and =  used to prevent false positives from  just text usage
                    if(tag.Count(f => f == '<') == 1 &&
                       tag.Count(f => f == '>') == 1 &&
                       tag.Count(f => f == '/') == 1)
                    {
                        closeTag = tag;
                        currentOffset += closeTag.Length;
                    }
                }
            }

            // Add a char to show
            currentOffset++;

            if(currentOffset > fullText.Length)
            {
                break;
            }

            // Always pop at least one character in typewriter mode
            charsPerSecond = Mathf.Max(1, charsPerSecond);
            // At 20 chars per second the base delay is 0.05 s. A word-ending '.', '!' or '?' adds
            // delayOnPeriod, giving 0.15 s with the defaults, and a newline adds delayOnNewLine.
            float delay = 1f / charsPerSecond;

            char lastChar = charOffsetInFullText >= fullText.Length ? '\n' : fullText[charOffsetInFullText];

            if(lastChar == '\n')
            {
                delay += delayOnNewLine;
            }
            else if(charOffsetInFullText + 1 == fullText.Length || fullText[charOffsetInFullText + 1] <= ' ')
            {
                // End of a word
                if(lastChar == '.')
                {
                    if(charOffsetInFullText + 2 < fullText.Length &&
                        fullText[charOffsetInFullText + 1] == '.' &&
                        fullText[charOffsetInFullText + 2] == '.')
                    {
                        delay += delayOnPeriod * 3f;
                        charOffsetInFullText += 2;
                    }
                    else
                    {
                        delay += delayOnPeriod;
                    }
                }
                else if(lastChar == '!' || lastChar == '?')
                {
                    delay += delayOnPeriod;
                }
            }

            // Zero marks the first character since Reset, so timing starts from now.
            if(nextCharTime == 0f) nextCharTime = RealTime.time;
            nextCharTime += delay;

            FadeEntry ent = new FadeEntry();
            // The slice covers any skipped tags plus the revealed character. Stripping the tags
            // leaves that character, and its position in the slice gives its index in fullText, 15
            // in the example above.
            string substr = fullText.Substring(charOffsetInFullText, currentOffset - charOffsetInFullText);
            ent.text = SanitiseRichText(substr);
            ent.index = charOffsetInFullText + substr.IndexOf(ent.text);
            ent.alpha = 0f;
            ent.openTag = openTag;
            ent.closeTag = closeTag;
            fades.Add(ent);

            if(newCharEvent != null) newCharEvent();
        }

        if(fades.Count != 0)
        {
            bool allFadedIn = true;

            for(int i = 0; i < fades.Count; ++i)
            {
                FadeEntry fe = fades[i];
                // Each entry gains deltaTime / fadeInTime per frame, clamped to 1; with a 0.1 s
                // fade at 60 frames per second that takes about six frames.
                fe.alpha = Mathf.Clamp01(fe.alpha + RealTime.deltaTime / fadeInTime);
                if(fe.alpha < 1f) allFadedIn = false;
                fades[i] = fe;
            }

            // The list is cleared only when the last character is out and every entry is opaque,
            // so the next Update reaches StopTyper.
            if(currentOffset == fullText.Length)
            {
                if(allFadedIn) { fades.Clear(); }
            }

            sb.Length = 0;

            if(fades.Count == 0)
            {
                //Nothing is fading, append the fullString
                sb.Append(fullText.Substring(0, currentOffset));
            }
            else
            {
                int openTagCount = 0;
                string lastOpenTagColStr = string.Empty;

                for(int i = 0; i < fades.Count; i++)
                {
                    FadeEntry fe = fades[i];
                    if(fe.openTag.Length > 0)
                    {
                        openTagCount++;
                        sb.Append(fe.openTag);
                        // For a tag written as <color=#RRGGBB>, the six characters after the first
                        // eight are the colour, which fading characters inside the tag reuse with
                        // their own alpha.
                        lastOpenTagColStr = fe.openTag.Substring(8, 6);
                    }

                    // A character still fading gets its own colour tag, whose alpha is the fade
                    // value times the text colour's alpha; opaque characters are written bare.
                    if(fe.alpha < 1f)
                    {
                        string colStr = openTagCount > 0 ? lastOpenTagColStr : originalColStr;
                        sb.Append("<color=");
                        sb.Append('#');
                        sb.Append(colStr);
                        sb.Append(NGUIText.EncodeAlpha(fe.alpha * origCol.a));
                        sb.Append('>');
                    }

                    sb.Append(fullText[fe.index]);

                    if(fe.alpha < 1f)
                    {
                        sb.Append("</color>");
                    }

                    if(fe.closeTag.Length > 0)
                    {
                        sb.Append(fe.closeTag);
                        openTagCount--;
                    }
                }

                // Closes open tags whose closing tag has not been revealed yet, so the markup
                // stays balanced.
                for(; openTagCount > 0; openTagCount--)
                {
                    sb.Append("</color>");
                }
            }

            // The rest of the line is drawn fully transparent with its tags removed, so revealed
            // characters already sit where they will end up.
            if(renderEntireString)
            {
                if(currentOffset < fullText.Length)
                {
                    sb.Append("<color=#00000000>");
                    sb.Append(SanitiseRichText(fullText.Substring(currentOffset, fullText.Length - currentOffset)));
                    sb.Append("</color>");
                }
            }

            SetText(sb.ToString());
        }
        else
        {
            StopTyper();
        }
    }

    /// <summary>
    /// Copies only the text outside &lt;...&gt; pairs, so 'a&lt;b=1&gt;c' becomes 'ac'. A '&lt;'
    /// with no later '&gt;' logs the string and drops everything from that '&lt;' on.
    /// </summary>
    string SanitiseRichText(string richText)
    {
        StringBuilder sb = new StringBuilder(richText.Length);
        int start = 0;
        int begin = 0;
        int end = 0;
        bool reachedEnd = false;
        while(true)
        {
            start = end;
            if((begin = richText.IndexOf('<', start)) == -1)
            {
                begin = richText.Length;
                reachedEnd = true;
            }
            sb.Append(richText.Substring(start, begin - start));
            if(reachedEnd) break;
            if((end = richText.IndexOf('>', begin + 1)) == -1)
            {
                Debug.Log("Misformed rich text in string: " + richText);
                break;
            }
            end++;
            // A '>' in the last position ends the copy, since nothing follows it.
            if(end >= richText.Length) break;
        }
        return sb.ToString();
    }

    void SetText(string s)
    {
        // When a Garbler sits on the same object, every string is passed through its
        // ReturnHazardousChars before display.
        if(garbler)
        {
            text.text = garbler.ReturnHazardousChars(s);
        }
        else
        {
            text.text = s;
        }
    }

    struct FadeEntry
    {
        /// <summary>
        /// Position in fullText of the visible character; its tags are stored separately and
        /// written around it.
        /// </summary>
        public int index;
        public string text;
        public float alpha;
        public string openTag;
        public string closeTag;
    }
}
