namespace PRIVIVAN.Model
{
    /// <summary>
    /// mögliche Zustände für eine Chest oder Tür auf dem Venture-Screen.
    /// </summary>
    public enum LockableState {
        /// <summary>
        /// abgeschlossen - Aufbrechen mit Gewalt oder Dietrichen möglich
        /// </summary>
        locked,
        /// <summary>
        /// geschlossen - Aufbrechen ohne Gewalt durch Klick möglich
        /// </summary>
         closed,
        /// <summary>
        /// offen und nicht benutzt worden - noch nicht von Held/in geplündert
        /// </summary>
        open,
        /// <summary>
        /// aufgebrochen und nicht geplündert worden
        /// </summary>
        brokenopen,
        /// <summary>
        /// aufgebrochen und geplündert - trägt mit leerem Inventar keinerlei Beitrag zur Geschichte bei
        /// </summary>
         brokenclosed,
        Magic
    }
}
