/*
 * Returns the entered file path for target trials and, for standard trials, the path that the
 * standard behavior derives from that same value.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Custom
{
	[StringFieldDisplay("Value", "Filepath", "test.wav")]
	[StringFieldDisplay("StandardValue", "Filepath", "standard.wav")]
	public class FixedImportScheme : SimpleValueStore<string>, IImportScheme
	{
		[AppendSelection(typeof(MirroredStandardBehavior<string>),typeof(SplitStandardBehavior<string>))]
		public IStandardBehavior<string> StandardBehavior { get; set; }

		string IImportScheme.GetFilepath(bool target)
		{
			return target ? Value : StandardBehavior.GetStandard(Value);
		}
	}
}
