/*
 * Defines a stimulus that plays an imported WAV file whose path comes from a fixed, scripted or
 * controlled import scheme, and renders it with CustomImportRenderer.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Custom
{
	[PropertyChoiceInfo("Import a custom WAV file stimulus from \"Modules/Custom/\" in the filesystem.")]
	[PropertyChoiceTitle("Custom Import", "", ChoiceRenderingModifier.None)]
	public class CustomImportStimulus : StimulusBase
	{
		[AppendSelection(typeof(FixedImportScheme), typeof(ScriptedImportScheme), typeof(ControlledImportScheme))]
		public IImportScheme ImportScheme { get; set; }

		public override SoundBase ConstructSound()
		{
			return new CustomImportRenderer(this);
		}
	}
}
