/*
 * Loads, for each buffer, the WAV file named by the stimulus's import scheme from the Custom
 * modules folder, and scales it to a fixed RMS.
 */
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Parameters;
using System.IO;

namespace Stimuli.Custom
{
	public class CustomImportRenderer : SoundBase
	{
		private CustomImportStimulus Stimulus => stimBase as CustomImportStimulus;

		public CustomImportRenderer(CustomImportStimulus stimulus) : base(stimulus) { }

		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			var filepath = Path.Combine(DataManagement.PathForDataSubDirectory("Modules","Custom"), Stimulus.ImportScheme.GetFilepath(target));
			// A failed load throws with the stimulus's group path, so the error can be traced back
			// to its settings.
			if (!WaveEncoding.LoadRALNOFENStream(filepath, out var outStream))
			{
				throw new ParameterizedCompositionException("Unable to load WAV file: " + filepath, Stimulus.GetGroupPath());
			}
			return outStream.StandardizeRMS(0.0078125);
		}
	}
}
