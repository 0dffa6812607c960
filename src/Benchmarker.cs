/*
 * Times named code sections in debug builds and shows the results as an on-screen table. Callers
 * bracket work with the static Begin and End, which add elapsed milliseconds to static
 * dictionaries keyed by mark name and shared by every instance. The component counts Update and
 * FixedUpdate calls, and every half second Compute turns the sums for that window into
 * percentages, averages and frame rates, then resets them. OnGUI draws the sorted marks twice, a
 * black shadow and then a coloured copy, and lets the user pick the sort column. Every entry point
 * returns at once outside debug builds.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class Benchmarker : MonoBehaviour
{
    public GUISkin mySkin;

    /// <summary>
    /// Caps how many mark rows each OnGUI pass draws; the frame rate line and headings are drawn
    /// regardless.
    /// </summary>
    public int showMaxItems = 8;

    /// <summary>
    /// Set by clicking a column heading in OnGUI, and drawn there as the highlighted column; being
    /// static, it is shared by all instances.
    /// </summary>
    [NonSerialized]
    public static Benchmark sortBy = Benchmark.Percent;

    /// <summary>
    /// Lifetime milliseconds per mark, only ever added to in End; its keys decide which marks
    /// Compute lists.
    /// </summary>
    [NonSerialized]
    public static Dictionary<string, double> totals = new Dictionary<string, double>();

    /// <summary>
    /// Milliseconds per mark since the last Compute, which clears it along with currentCounts.
    /// </summary>
    [NonSerialized]
    public static Dictionary<string, double> currentTotals = new Dictionary<string, double>();

    /// <summary>
    /// Finished calls per mark in the current window, paired with currentTotals.
    /// </summary>
    [NonSerialized]
    public static Dictionary<string, double> currentCounts = new Dictionary<string, double>();

    /// <summary>
    /// Incremented in Begin, so it counts started runs, including one still in progress.
    /// </summary>
    [NonSerialized]
    public static Dictionary<string, int> counts = new Dictionary<string, int>();

    [NonSerialized]
    public static Dictionary<string, double> avgs = new Dictionary<string, double>();

    [NonSerialized]
    public static Dictionary<string, double> pcts = new Dictionary<string, double>();

    /// <summary>
    /// A mark is present only between its Begin and End, which is how a second Begin on the same
    /// name is detected.
    /// </summary>
    [NonSerialized]
    private static Dictionary<string, double> startTimes = new Dictionary<string, double>();

    /// <summary>
    /// Null until the first Compute, so OnGUI draws nothing before any figures exist.
    /// </summary>
    [NonSerialized]
    private static string[] marks;

    /// <summary>
    /// Scales milliseconds to seconds and counts to thousands.
    /// </summary>
    [NonSerialized]
    private static double multi = 0.001f;

    [NonSerialized]
    private static Color highlightColor = Color.yellow;

    [NonSerialized]
    private static Color dimColor = Color.white * 0.9f;

    private double awakeTime;
    private double lastSlowUpdate;
    private double updates;
    private double updateRate;
    private double updateTime;
    private double fixedUpdates;
    private double fixedUpdateRate;
    private double fixedUpdateTime;

    public virtual void Awake()
    {
        if (!Debug.isDebugBuild)
            return;
        // Compute leaves percentages at zero while this is unset.
        awakeTime = Now();
    }

    public static void Begin(string mark)
    {
        if (!Debug.isDebugBuild)
            return;
        if (startTimes.ContainsKey(mark))
            Debug.LogWarning("Already recording benchmark '" + mark + "', ignoring Begin()");
        else
        {
            // Counted before timing starts, so this bookkeeping is not included in the measured
            // time.
            if (counts.ContainsKey(mark))
                counts[mark] = counts[mark] + 1;
            else
                counts[mark] = 1;
            startTimes[mark] = Now();
        }
    }

    public static void End(string mark)
    {
        if (!Debug.isDebugBuild)
            return;
        if (!startTimes.ContainsKey(mark))
            Debug.LogError("Benchmark '" + mark + "' called End() without Begin()");
        else
        {
            // Elapsed milliseconds for this run, since Now returns milliseconds.
            var num = startTimes[mark];
            var num2 = Now() - num;
            // Removing the start time allows the same mark to Begin again.
            startTimes.Remove(mark);
            if (totals.ContainsKey(mark))
                totals[mark] = totals[mark] + num2;
            else
                totals[mark] = num2;
            // The per-window sums feed Compute's percent and average for this half second only.
            if (currentTotals.ContainsKey(mark))
            {
                currentTotals[mark] = currentTotals[mark] + num2;
                currentCounts[mark] = currentCounts[mark] + 1f;
            }
            else
            {
                currentTotals[mark] = num2;
                currentCounts[mark] = 1f;
            }
        }
    }

    public virtual void OnEnable()
    {
        if (!Debug.isDebugBuild)
            return;
        // Starts the loop that runs Compute every half second.
        StartCoroutine(SlowUpdate());
    }

    private System.Collections.IEnumerator SlowUpdate()
    {
        if (!Debug.isDebugBuild)
            yield break;
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            Compute();
        }
    }

    private void Compute()
    {
        if (!Debug.isDebugBuild)
            return;
        // Length in milliseconds of the window since the previous Compute.
        var time = Now() - lastSlowUpdate;
        List<string> list = new List<string>();
        foreach (string mark in totals.Keys)
        {
            list.Add(mark);
            double num3 = 0f;
            double num4 = 0f;
            // A mark with no finished call in this window reads as zero time and zero calls, so it
            // shows 0% and a zero average.
            if (currentTotals.ContainsKey(mark))
            {
                num3 = currentTotals[mark];
                num4 = currentCounts[mark];
            }
            else
            {
                currentTotals[mark] = num3;
                currentCounts[mark] = num4;
            }
            double num5 = 0f;
            if (!(awakeTime <= 0.0))
                num5 = num3 / time;
            pcts[mark] = num5 * 100.0;
            double num6 = 0f;
            // Guards the divide: 25 ms over 5 calls gives a 5 ms average, and no calls gives 0.
            if (!(num4 <= 0.0))
                num6 = num3 / num4;
            avgs[mark] = num6;
        }
        marks = list.ToArray();
        // Row order is whatever CompareBenchmarks decides.
        Array.Sort(marks, new CompareBenchmarks());
        // time * multi is the window in seconds: 30 updates in 500 ms give 60 per second, and
        // updateTime 1000 / 60 is about 16.67 ms per frame.
        updateRate = updates / (time * multi);
        updateTime = 1000.0 / updateRate;
        fixedUpdateRate = fixedUpdates / (time * multi);
        fixedUpdateTime = 1000.0 / fixedUpdateRate;
        // Counters and window sums are cleared before lastSlowUpdate moves, so the next window
        // starts empty from this moment.
        updates = 0f;
        fixedUpdates = 0f;
        currentTotals.Clear();
        currentCounts.Clear();
        lastSlowUpdate = Now();
    }

    public virtual void Update()
    {
        if (!Debug.isDebugBuild)
            return;
        updates += 1f;
    }

    public virtual void FixedUpdate()
    {
        if (!Debug.isDebugBuild)
            return;
        fixedUpdates += 1f;
    }

    public static double Now()
    {
        // Wall-clock milliseconds since the Unix epoch, taken from the UTC clock.
        return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
    }

    public virtual void OnGUI()
    {
        if (!Debug.isDebugBuild || marks == null)
            return;
        var num = 0;
        Zigfrak.UpdateGUIMatrix();
        // The first pass sits one unit right of and one unit lower than the second (−299, 6
        // against −300, 5) and is drawn in black, forming a shadow under the coloured pass.
        var num2 = Zigfrak.guiWidth * 0.5f - 299f;
        if (mySkin)
            GUI.skin = mySkin;
        GUI.color = Color.black;
        GUILayout.BeginArea(new Rect(num2, 6f, 600f, Zigfrak.guiHeight));
        GUILayout.BeginHorizontal();
        GUILayout.Label("Runtime: " + TimeLabel(Time.realtimeSinceStartup * 1000f), GUILayout.Width(300f));
        GUILayout.Label("FPS: " + Mathf.Floor((float)updateRate) + " (" + TimeLabel(updateTime) + ")", GUILayout.Width(150f));
        GUILayout.Label("Physics FPS: " + Mathf.Floor((float)fixedUpdateRate) + " (" + TimeLabel(fixedUpdateTime) + ")", GUILayout.Width(150f));
        GUILayout.EndHorizontal();
        GUILayout.Space(10f);
        int num4;
        if (marks.Length > 0)
        {
            GUILayout.BeginHorizontal();
            // One heading per Benchmark value in enum order; Name is 300 wide and the rest 75, the
            // same widths the rows use.
            var enumerator = Enum.GetValues(typeof(Benchmark)).GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = (Benchmark)enumerator.Current;
                var num5 = current == Benchmark.Name ? 300 : 75;
                GUILayout.Label(current + string.Empty, GUILayout.Width(num5));
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.Space(4f);
        var array = marks;
        foreach (var text in array)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(text, GUILayout.Width(300f));
            // Every key in marks came from totals, and counts, pcts and avgs all hold that key
            // too, so these lookups find an entry.
            GUILayout.Label(string.Format("{0:0.00}%", pcts[text]), GUILayout.Width(75f));
            GUILayout.Label(TimeLabel(avgs[text]), GUILayout.Width(75f));
            GUILayout.Label(CountLabel(counts[text]), GUILayout.Width(75f));
            GUILayout.Label(TimeLabel(totals[text]), GUILayout.Width(75f));
            GUILayout.EndHorizontal();
            num++;
            // Stops after showMaxItems rows of the sorted list.
            if (num >= showMaxItems)
                break;
        }
        GUILayout.EndArea();
        // Row counter reset so the second pass applies the same cap.
        num = 0;
        GUI.color = Color.cyan;
        GUILayout.BeginArea(new Rect(Zigfrak.guiWidth * 0.5f - 300f, 5f, 600f, Zigfrak.guiHeight));
        GUILayout.BeginHorizontal();
        GUILayout.Label("Runtime: " + TimeLabel(Time.realtimeSinceStartup * 1000f), GUILayout.Width(300f));
        GUILayout.Label("FPS: " + Mathf.Floor((float)updateRate) + " (" + TimeLabel(updateTime) + ")", GUILayout.Width(150f));
        GUILayout.Label("Physics FPS: " + Mathf.Floor((float)fixedUpdateRate) + " (" + TimeLabel(fixedUpdateTime) + ")", GUILayout.Width(150f));
        GUILayout.EndHorizontal();
        GUILayout.Space(10f);
        GUI.color = Color.white;
        if (marks.Length > 0)
        {
            GUILayout.BeginHorizontal();
            var enumerator = Enum.GetValues(typeof(Benchmark)).GetEnumerator();
            while (enumerator.MoveNext())
            {
                var benchmark = (Benchmark)enumerator.Current;
                num4 = benchmark == Benchmark.Name ? 300 : 75;
                // The active column is shown as a green label; the others are Label-styled buttons
                // that set sortBy when clicked.
                if (sortBy == benchmark)
                {
                    GUI.color = Color.green;
                    GUILayout.Label(benchmark + string.Empty, GUILayout.Width(num4));
                    GUI.color = Color.white;
                }
                else if (GUILayout.Button(benchmark + string.Empty, "Label", GUILayout.Width(num4)))
                    sortBy = benchmark;
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.Space(4f);
        GUI.color = dimColor;
        array = marks;
        foreach (var text2 in array)
        {
            GUILayout.BeginHorizontal();
            // Each cell switches to the highlight colour before drawing and back to dimColor
            // after, but only for the sortBy column, so just that column stands out.
            if (sortBy == Benchmark.Name)
                GUI.color = highlightColor;
            GUILayout.Label(text2, GUILayout.Width(300f));
            if (sortBy == Benchmark.Name)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Percent)
                GUI.color = highlightColor;
            GUILayout.Label(string.Format("{0:0.00}%", pcts[text2]), GUILayout.Width(75f));
            if (sortBy == Benchmark.Percent)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Average)
                GUI.color = highlightColor;
            GUILayout.Label(TimeLabel(avgs[text2]), GUILayout.Width(75f));
            if (sortBy == Benchmark.Average)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Count)
                GUI.color = highlightColor;
            GUILayout.Label(CountLabel(counts[text2]), GUILayout.Width(75f));
            if (sortBy == Benchmark.Count)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Total)
                GUI.color = highlightColor;
            GUILayout.Label(TimeLabel(totals[text2]), GUILayout.Width(75f));
            if (sortBy == Benchmark.Total)
                GUI.color = dimColor;
            GUILayout.EndHorizontal();
            num++;
            if (num >= showMaxItems)
                break;
        }
        GUILayout.EndArea();
        // Restores the colour so later GUI drawing is not tinted.
        GUI.color = Color.white;
    }

    public static string CountLabel(int count)
    {
        // Whole millions, rounded down: 2,500,000 shows as 2M and 1,500 as 1K; 1,000 or less
        // prints as is.
        if (count > 1000000)
            return Mathf.Floor((float)(count * multi * multi)) + "M";
        return count > 1000 ? Mathf.Floor((float)(count * multi)) + "K" : count + string.Empty;
    }

    public static string TimeLabel(double amount)
    {
        string result;
        // Input is milliseconds: 12.3456 gives 12.35ms, 1500 gives 1.500s, 125000 gives 2m 5s, and
        // an hour or more gives whole hours.
        if (!(amount >= 1000.0))
            result = string.Format("{0:0.00}ms", amount);
        else
        {
            amount *= multi;
            if (!(amount >= 60.0))
                result = string.Format("{0:0.000}s", amount);
            else
            {
                // A TimeSpan tick is 100 ns, so seconds times 10,000,000 gives ticks.
                var timeSpan = new TimeSpan((long)(amount * 10000000L));
                result = timeSpan.TotalHours < 1.0 ? string.Format("{0:0}m {1:0}s", timeSpan.Minutes, timeSpan.Seconds) : string.Format("{0:N0}h", timeSpan.TotalHours);
            }
        }
        return result;
    }
}
