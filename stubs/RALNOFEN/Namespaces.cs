// Working replacement of the RALNOFEN tools library: namespaces that src/ names in a using directive but takes nothing from.
namespace RALNOFEN.Audio.Pitch { internal class ZzAnchorAudioPitch { } }
namespace RALNOFEN.Audio.Perception { internal class ZzAnchorAudioPerception { } }
namespace RALNOFEN.Audio.Panning { internal class ZzAnchorAudioPanning { } }
namespace RALNOFEN.Audio.Utility { internal class ZzAnchorAudioUtility { } }
namespace RALNOFEN.Audio.Extensions { internal class ZzAnchorAudioExtensions { } }
namespace RALNOFEN.Audio.Averaging { internal class ZzAnchorAudioAveraging { } }
namespace RALNOFEN.Audio.Search { internal class ZzAnchorAudioSearch { } }
namespace RALNOFEN.Media.Audio { internal class ZzAnchorMediaAudio { } }
namespace RALNOFEN.Media.Visual { internal class ZzAnchorMediaVisual { } }
namespace RALNOFEN.Mathematics.Staircases { internal class ZzAnchorMathematicsStaircases { } }
namespace RALNOFEN.MathExt { internal class ZzAnchorMathExt { } }
namespace RALNOFEN.MathExtensions { internal class ZzAnchorMathExtensions { } }
namespace RALNOFEN.Psychophysics.Filters { internal class ZzAnchorPsychophysicsFilters { } }
