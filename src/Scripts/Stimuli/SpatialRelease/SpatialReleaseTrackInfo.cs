/*
 * Holds one track's trial choices as a value type, so assigning or returning it copies the whole
 * record. GetLogString joins language code, talker, callsign, color and number with no separator,
 * and Serialize writes the same fields to a JSON object.
 */
using LightJson;

namespace Stimuli.SpatialRelease
{
    public struct SpatialReleaseTrackInfo
    {        
        public Callsign callsign;
        public SelectionNumber number;
        public SelectionColor color;
        public Talker talker;
        public TalkerLanguage language;
        public bool enabled;
        
        public string GetLogString()
        {
            return language.ToLanguageCode() + talker.ToLogName() + callsign.ToFilename() + color.ToFilename() + number.ToFilename();
        }

        public JsonObject Serialize()
        {
            // Color is written by its enum name, while the callsign uses the language-specific
            // clean string and number and talker use their int forms.
            return new JsonObject
            {
                ["callsign"] = callsign.ToCleanString(language),
                ["number"] = number.ToInt(),
                ["color"] = color.ToString(),
                ["talker"] = talker.ToInt(),
                ["language"] = language.ToDisplayName()
            };
        }
    }
}
