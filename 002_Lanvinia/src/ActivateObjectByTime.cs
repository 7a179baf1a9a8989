using UnityEngine;
using Extensions;
using PRIVIVAN;

public class ActivateObjectByTime : MonoBehaviour 
{
	public GameObject obj;
     
    /// <summary>
    /// Fractions of a day (0 to 1) in which obj is active; the default covers night on both sides
    /// of midnight.
    /// </summary>
    public Vector2[] onFromTo= new Vector2[]{new Vector2(0f, 0.25f), new Vector2(0.75f, 1f)};
    public bool objOn = true;
    Range<float>[] FromTo;
    /// <summary>
    /// Checks happen at random gaps of 3 to 6 seconds of real time, so many instances don't all
    /// switch in the same frame.
    /// </summary>
    Vector2 checkInterval = new Vector2(3f, 6f);
    float nextcheck;
 
    public class Range<T> where T : System.IComparable<T>
    {
        public Range(T min, T max) { Minimum = min; Maximum = max; }
        public T Minimum { get; set; }
        public T Maximum { get; set; }
        public override string ToString() { return string.Format("[{0} - {1}]", this.Minimum, this.Maximum); }
        public bool IsValid() { return this.Minimum.CompareTo(this.Maximum) <= 0; }
        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        public bool ContainsValue(T value) { return (this.Minimum.CompareTo(value) <= 0) && (value.CompareTo(this.Maximum) <= 0); }
        public bool IsInsideRange(Range<T> Range) { return this.IsValid() && Range.IsValid() && Range.ContainsValue(this.Minimum) && Range.ContainsValue(this.Maximum); }
        public bool ContainsRange(Range<T> Range) { return this.IsValid() && Range.IsValid() && this.ContainsValue(Range.Minimum) && this.ContainsValue(Range.Maximum); }
    }
 
    /// <summary>
    /// Editor hook: with no obj assigned it looks for a child called "lights" and takes its current
    /// state.
    /// </summary>
    void OnValidate()
    {
        if (obj == null)
        {
            obj = MCP.findInChildren(gameObject, "lights", true);
            if (obj != null) objOn = obj.activeSelf;
        }
        if (obj != null && objOn != obj.activeSelf)
            setObjOn(objOn);        
    }

    void setObjOn(bool newval)
    {
        objOn = newval;
        if(obj!= null) obj.SetActive(objOn);
    }

    void Start()
    {
        // Ranges are built once in Start, so changes to onFromTo at runtime have no effect.
        FromTo= new Range<float>[onFromTo.Length];
        for (int i = 0; i < onFromTo.Length; i++)
            FromTo[i] = new Range<float>(onFromTo[i].x , onFromTo[i].y );
        nextcheck = Time.realtimeSinceStartup;
    }

    void CheckObjOn()
    {
        // Keeps only the fractional part of currentTime, the time of day; 3.8 gives 0.8.
        float time = MCP.cp.currentTime - Mathf.Floor(MCP.cp.currentTime);
        foreach (Range<float> range in FromTo)
        {
            if (range.ContainsValue(time)) { setObjOn(true); return; }
        }
        setObjOn(false);
    }

    void Update()
    {
        if(obj == null || MCP.cp==null) return;
        // realtimeSinceStartup ignores Time.timeScale, so the check rate stays the same when the
        // game is sped up.
        if (nextcheck > Time.realtimeSinceStartup) return;
        nextcheck = Time.realtimeSinceStartup + Random.Range(checkInterval.x, checkInterval.y);
        CheckObjOn();
    }
}
