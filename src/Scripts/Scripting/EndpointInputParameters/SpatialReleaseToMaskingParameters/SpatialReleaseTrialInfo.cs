namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// This is a convenience structure for the access of SpatialReleaseTrackInfo.  This access may also be gained through
    /// PropertyGroups themselves, but as the repetition of generating trial information can have
    /// various utility, having this structure present makes it more efficient.
    /// </summary>
    public struct SpatialReleaseTrialInfo
    {
        /// <summary>
        /// Because this is a struct, assignment copies all three fields, and changing a copy leaves
        /// the source's fields untouched.
        /// </summary>
        public SpatialReleaseTrackInfo target;
        public SpatialReleaseTrackInfo masker1;
        public SpatialReleaseTrackInfo masker2;
    }
}
