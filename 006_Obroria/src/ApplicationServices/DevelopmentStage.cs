namespace Obroria.ApplicationServices
{
    /// <summary>
    /// Indicates a product's stage of development.
    /// </summary>
    public enum DevelopmentStage
    {
        /// <summary>
        /// Ultimately-realized future development work lies beyond the Technical Preview phase
        /// </summary>
        Development = 0,

        /// <summary>
        /// Ultimately-realized future development work lies beyond the Beta phase
        /// </summary>
        TechnicalPreview = 2,

        /// <summary>
        /// Ultimately-realized future development work lies beyond the Release Candidate phase
        /// </summary>
        Beta = 4,

        /// <summary>
        /// Ultimately-realized future development work lies beyond the Release phase
        /// </summary>
        ReleaseCandidate = 6,

        /// <summary>
        /// No constraints upon future development work.
        /// </summary>
        Release = 8,
    }
}
