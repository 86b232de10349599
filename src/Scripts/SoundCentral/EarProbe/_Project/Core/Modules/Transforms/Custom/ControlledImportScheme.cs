/*
 * Returns the controlled string value as the import file path for target or standard
 * presentations.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Custom
{
	[StringFieldDisplay("StandardValue", "Filepath", "standard.wav")]
	public class ControlledImportScheme : ControlledStringProperty, IImportScheme
	{
		string IImportScheme.GetFilepath(bool target)
		{
			return GetValue(target);
		}
	}
}
