namespace PRIVIVAN.Model
{
    /// <summary>
    /// Geschlecht eines Helden, eines NSCs oder eines Monsters, z.B. für Prophezeiungen
    /// </summary>
    public enum Gender {
        /// <summary>
        /// männlich
        /// </summary>
        m,
        /// <summary>
        /// weiblich
        /// </summary>
        w
    }
}
