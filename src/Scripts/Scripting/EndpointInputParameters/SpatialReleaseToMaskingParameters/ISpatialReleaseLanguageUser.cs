namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Task PropertyGroups implementing this interface support localization. Currently, PropertyGroups directly implementing this interface
    /// list their support explicitly, but it could be calculated from the tracks used within each task as an alternative implementation.
    /// </summary>
    internal interface ISpatialReleaseLanguageUser
    {
        /// <summary>
        /// Declared internal, so only property groups in this assembly can declare language support
        /// through it.
        /// </summary>
        bool GetUsesLanguage(TalkerLanguage language);
    }
}
