namespace CommonHelper
{
    /// <summary>
    /// How a source case becomes a target. Each entry path (dialogue, drop, command line, pipe)
    /// has its own names, so names of one kind share one value and are treated alike.
    /// </summary>
    public enum ConversionType
    {
        /// <summary>
        /// A new case.
        /// </summary>
        EmbeddedNew = 0,
        File2File = EmbeddedNew,
        AspenHInHSC = EmbeddedNew,

        /// <summary>
        /// A case that replaces an existing target.
        /// </summary>
        EmbeddedOverride = 1,
        File2SRU = EmbeddedOverride,
        overwriteHYSYSHSC = EmbeddedOverride,

        /// <summary>
        /// An SRU template.
        /// </summary>
        SRUTempalte = 2,
        File2SRUTemplate = SRUTempalte
    }
}
