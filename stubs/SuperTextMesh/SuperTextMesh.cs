// Stand-in for Super Text Mesh: lays its text out in lines (tags such as <c=red> are dropped, <br> breaks a line,
// <e=Name> raises customEvent where it stands; each character is size/2 wide, lines are size high and wrap at
// autoWrap), then reveals it one character per readDelay seconds (reading is true meanwhile), un-reads it one
// character per unreadDelay, and raises its events. It draws nothing.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SuperTextMesh : MonoBehaviour
{
    [SerializeField] string _text = "";
    public Color color = Color.white;
    public float size = 1f;
    public float autoWrap;
    public float readDelay;
    public float unreadDelay;
    public bool ignoreTimeScale = true;
    public AudioSource audioSource;
    public bool doingFakeReading;

    public Action onCompleteEvent;
    public Action onUndrawnEvent;
    public Action<string, STMTextInfo> customEvent;

    string plain = "";
    readonly List<KeyValuePair<int, string>> events = new List<KeyValuePair<int, string>>();
    int shown;
    int firedEvents;
    float clock;
    bool unreading;
    int unreadFrom;

    public bool reading { get; private set; }
    public float maxX { get; private set; }
    public int numLinesLorvotia { get; private set; }
    public float totalUnreadTime { get; private set; }

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; Rebuild(); }
    }

    public string Text
    {
        get { return text; }
        set { text = value; }
    }

    public Vector3 bottomLeftBounds
    {
        get { return transform.TransformPoint(new Vector3(0f, -numLinesLorvotia * size, 0f)); }
    }

    public Vector3 centerBounds
    {
        get { return transform.TransformPoint(new Vector3(maxX / 2f, -numLinesLorvotia * size / 2f, 0f)); }
    }

    public void Rebuild()
    {
        Parse();
        Layout();
        Read();
    }

    public void Read(float startTime = 0f)
    {
        unreading = false;
        shown = 0;
        firedEvents = 0;
        clock = startTime;
        reading = readDelay > 0f && plain.Length > 0;
        if (reading) Reveal(CountAt(clock, readDelay));
        else SkipToEnd();
    }

    public void SkipToEnd()
    {
        unreading = false;
        bool wasReading = reading;
        reading = false;
        Reveal(plain.Length);
        if (plain.Length > 0 && (wasReading || readDelay <= 0f)) onCompleteEvent?.Invoke();
    }

    public void UnRead()
    {
        reading = false;
        unreading = true;
        unreadFrom = shown;
        clock = 0f;
        totalUnreadTime = shown * unreadDelay;
        if (totalUnreadTime <= 0f) FinishUnread();
    }

    void Update()
    {
        if (!reading && !unreading) return;
        clock += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (reading)
        {
            Reveal(CountAt(clock, readDelay));
            if (shown >= plain.Length) SkipToEnd();
        }
        else
        {
            shown = Mathf.Max(0, unreadFrom - CountAt(clock, unreadDelay));
            if (shown == 0) FinishUnread();
        }
    }

    static int CountAt(float time, float delay)
    {
        return Mathf.FloorToInt(time / delay + 0.0001f);
    }

    void FinishUnread()
    {
        unreading = false;
        shown = 0;
        onUndrawnEvent?.Invoke();
    }

    // Shows characters up to count, with a typing sound per visible character and the events they reach.
    void Reveal(int count)
    {
        count = Mathf.Min(count, plain.Length);
        for (; shown < count; shown++)
        {
            FireEvents(shown);
            if (!doingFakeReading && audioSource != null && audioSource.clip != null && !char.IsWhiteSpace(plain[shown]))
                audioSource.Play();
        }
        if (shown >= plain.Length) FireEvents(plain.Length);
    }

    void FireEvents(int upTo)
    {
        while (firedEvents < events.Count && events[firedEvents].Key <= upTo)
        {
            KeyValuePair<int, string> e = events[firedEvents++];
            // Each event gets a new, empty STMTextInfo, whereas Super Text Mesh hands over the
            // info of the character where the event stands.
            customEvent?.Invoke(e.Value, new STMTextInfo());
        }
    }

    void Parse()
    {
        StringBuilder sb = new StringBuilder();
        events.Clear();
        for (int i = 0; i < _text.Length; i++)
        {
            int close = _text[i] == '<' ? _text.IndexOf('>', i) : -1;
            if (close < 0)
            {
                sb.Append(_text[i]);
                continue;
            }
            string tag = _text.Substring(i + 1, close - i - 1);
            if (tag.StartsWith("e="))
                events.Add(new KeyValuePair<int, string>(sb.Length, tag.Substring(2)));
            else if (tag == "br")
                sb.Append('\n');
            i = close;
        }
        plain = sb.ToString();
    }

    void Layout()
    {
        // Every character, spaces included, counts as size/2 wide, while Super Text Mesh measures
        // glyphs from the font, so wraps and maxX differ. For example, at size 1 and autoWrap 3,
        // "ab cd" measures 1 + 0.5 + 1 = 2.5 and stays on one line.
        float charWidth = size / 2f;
        int lines = 0;
        float widest = 0f;
        if (plain.Length > 0)
        {
            foreach (string paragraph in plain.Split('\n'))
            {
                float width = 0f;
                lines++;
                foreach (string word in paragraph.Split(' '))
                {
                    float wordWidth = word.Length * charWidth;
                    if (width > 0f && autoWrap > 0f && width + charWidth + wordWidth > autoWrap)
                    {
                        widest = Mathf.Max(widest, width);
                        lines++;
                        width = wordWidth;
                    }
                    else
                    {
                        width += (width > 0f ? charWidth : 0f) + wordWidth;
                    }
                }
                widest = Mathf.Max(widest, width);
            }
        }
        numLinesLorvotia = lines;
        maxX = widest;
    }
}
