/*
 * Declares the abstract base for every stage a battery holds. It covers display texts, the test
 * and visualize flags, whether the standard editor is used, the modules a stage needs,
 * registration of script variables, a runtime run check and validation of current values.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using Serialization;

namespace Stimuli
{
    [PropertyGroupTitle ("Battery Stage")]
    abstract public class BatteryStageInfo : CommonPropertyGroup
    {
        public abstract string DisplayStageTypeText { get; }
        public abstract string DisplayText { get; }
        public abstract string DisplayName { get; }
        public abstract bool IsTestable { get; }
        public abstract bool IsVisualizable { get; }
        public abstract bool UsesStandardEditor { get; }
        /// <summary>
        /// By default nothing is added: no module types and an empty URL list.
        /// </summary>
        public virtual void PopulateModuleTypes (ICollection<ModuleType> moduleTypes) { }
        public abstract void UpdateStateVarRectifier (InputRectificationContainer rectifier);
        public virtual IEnumerable<string> DirectDownloadURLs () { return new string[] { }; }
        public abstract bool GetShouldRun (GlobalRuntimeContext globalContext);
        public abstract bool CurrentValuesValid ();
    }
}
