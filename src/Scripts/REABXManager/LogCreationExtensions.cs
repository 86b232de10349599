/*
 * Updates a shared InputRectificationContainer with the variables that one assessment needs and
 * provides. ExtractVariables first clears from the unsatisfied set any keys the assessment
 * outputs. It then lets each scripted property group update the container in descending
 * InitPriority order. Last, it adds the assessment's own input keys as unsatisfied while recording
 * each key's type. A key seen with two different value types throws, and so does an input whose
 * key is empty.
 */
using System.Collections.Generic;
using System.Linq;

using RALNOFEN.Parameters;

public static class ParameterExtensions {
    public static void ExtractVariables(this IPropertyGroup assessment, InputRectificationContainer rectifier) {
        // Outputs are removed before inputs are added, so within this call an assessment's own
        // outputs never satisfy its own inputs.
        RemoveSatisfiedOutputs(assessment, rectifier);
        List<IBescriptedPropertyGroup> groups = assessment.GetAll<IBescriptedPropertyGroup>()
            .OrderByDescending(x => x.InitPriority)
            .ToList();
        foreach (IBescriptedPropertyGroup group in groups) {
            group.UpdateStateVarRectifier(rectifier);
        }
        AddUnsatisfiedInputs(assessment, rectifier);
    }

    static void RemoveSatisfiedOutputs(IPropertyGroup propertyGroup, InputRectificationContainer rectifier) {
        List<RALNOFEN.Scripting.KeyInfo> outputs = propertyGroup.GetOutputKeyInfos();
        foreach (RALNOFEN.Scripting.KeyInfo info in outputs) {
            if (rectifier.unsatisfiedVariables.Contains(info.key)) {
                // A key that is absent from typeMapping is removed from the unsatisfied set
                // without a type check.
                if (rectifier.typeMapping.ContainsKey(info.key) && rectifier.typeMapping[info.key].valueType != info.valueType) {
                    throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(info.key, propertyGroup.GetGroupPath(), info.valueType, rectifier.typeMapping[info.key].valueType,
                        "Key " + info.key + " of type " + info.valueType.Name + " mismatched existing key of type " + rectifier.typeMapping[info.key].valueType.Name);
                }

                rectifier.unsatisfiedVariables.Remove(info.key);
            }
        }
    }

    static void AddUnsatisfiedInputs(IPropertyGroup propertyGroup, InputRectificationContainer rectifier) {
        List<RALNOFEN.Scripting.KeyInfo> inputs = propertyGroup.GetKeyInfos();
        foreach (RALNOFEN.Scripting.KeyInfo info in inputs) {
            if (info.key == "") {
                throw new RALNOFEN.Parameters.Exceptions.KeyEmptyException(propertyGroup.GetGroupPath(), "Key of type " + info.valueType.Name + " was left empty.");
            }

            // The Contains check keeps each key in the set only once when several groups ask for
            // it.
            if (!rectifier.unsatisfiedVariables.Contains(info.key)) {
                rectifier.unsatisfiedVariables.Add(info.key);
            }

            // The first declaration of a key fixes its type, so a key recorded as int and later
            // declared as double throws KeyMismatchException.
            if (rectifier.typeMapping.ContainsKey(info.key)) {
                if (info.valueType != rectifier.typeMapping[info.key].valueType) {
                    throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(info.key, propertyGroup.GetGroupPath(), info.valueType, rectifier.typeMapping[info.key].valueType,
                        "Key " + info.key + " of type " + info.valueType.Name + " mismatched existing key of type " + rectifier.typeMapping[info.key].valueType.Name);
                }
            } else {
                rectifier.typeMapping.Add(info.key, info);
            }
        }
    }
}
