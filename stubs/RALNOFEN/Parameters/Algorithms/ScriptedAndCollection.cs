// Working replacement of the RALNOFEN tools library: scripted algorithms and response-collection algorithms.
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters.Algorithms
{
    public abstract class ResponseCollectionAlgorithm : AlgorithmBase, IResponseCollectionAlgorithm
    {
        protected readonly List<double> responses = new List<double>();

        public void Initialize()
        {
            Reset(0.0);
            responses.Clear();
        }

        public void SubmitTrialResult(double response)
        {
            RecordOutcome(true);
            responses.Add(response);
        }

        protected override double ComputeThreshold()
        {
            return responses.Count > 0 ? responses.Average() : 0.0;
        }

        public override JsonObject GetTrialMetaData()
        {
            JsonObject data = base.GetTrialMetaData();
            data.Add("Responses", new JsonArray(responses.Select(x => (JsonValue)x).ToArray()));
            return data;
        }
    }

    [PropertyChoiceTitle("Expanding Collection", "ExpandingCollection")]
    [PropertyChoiceInfo("Collects responses until their standard deviation is within the tolerance, between the minimum and maximum trial counts.")]
    [IntFieldDisplay("MinimumTrials", "Minimum Trials", 3, 1, 10000, "trials")]
    [IntFieldDisplay("MaximumTrials", "Maximum Trials", 10, 1, 10000, "trials")]
    [DoubleFieldDisplay("Tolerance", "Standard Deviation Tolerance", 1.0, 0.0, 100000.0, "steps")]
    public class ExpandingCollectionAlgorithm : ResponseCollectionAlgorithm
    {
        [DisplayInputField("MinimumTrials")]
        public int MinimumTrials { get; set; } = 3;

        [DisplayInputField("MaximumTrials")]
        public int MaximumTrials { get; set; } = 10;

        [DisplayInputField("Tolerance")]
        public double Tolerance { get; set; } = 1.0;

        public override bool IsDone()
        {
            if (responses.Count >= MaximumTrials)
            {
                return true;
            }
            if (responses.Count < Math.Max(2, MinimumTrials))
            {
                return false;
            }
            double mean = responses.Average();
            double deviation = Math.Sqrt(responses.Sum(x => (x - mean) * (x - mean)) / (responses.Count - 1));
            return deviation <= Tolerance;
        }
    }

    [PropertyChoiceTitle("Scripted Collection", "ScriptedCollection")]
    [PropertyChoiceInfo("A script decides when enough responses are collected.\n" +
        "IsDone is called with the trial count and the last response.")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptedCollectionAlgorithm : ResponseCollectionAlgorithm, IBescriptedPropertyGroup
    {
        private const string DEFAULT_SCRIPT =
@"//Decide whether enough responses were collected
bool IsDone(int trialCount, double lastResponse)
{
    return trialCount >= 5;
}";

        private ScriptedFunctions script;

        [DisplayInputField("Script")]
        public string Script { get; set; }

        private static readonly FunctionSignature[] signatures =
        {
            new FunctionSignature("IsDone", typeof(bool), new VariableData("trialCount", typeof(int)), new VariableData("lastResponse", typeof(double)))
        };

        public override bool IsDone()
        {
            if (script == null)
            {
                ((IBescriptedPropertyGroup)this).Initialize(new GlobalRuntimeContext());
            }
            return script.Call<bool>("IsDone", responses.Count, responses.Count > 0 ? responses.Last() : 0.0);
        }

        int IBescriptedPropertyGroup.InitPriority => 1;

        void IBescriptedPropertyGroup.Initialize(GlobalRuntimeContext globalContext)
        {
            script = new ScriptedFunctions(Script, signatures, globalContext, this);
        }

        void IBescriptedPropertyGroup.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            ScriptedFunctions.UpdateRectifier(Script, signatures, rectifier);
        }
    }

    //A parsed script with its run-time context
    public class ScriptedFunctions
    {
        private readonly Script script;
        private readonly ScriptRuntimeContext context;

        public ScriptedFunctions(string text, FunctionSignature[] signatures, GlobalRuntimeContext globalContext, IPropertyGroup owner)
        {
            try
            {
                script = ScriptParser.LexAndParseScript(text ?? "", signatures);
            }
            catch (ScriptParsingException e)
            {
                throw new ParameterizedCompositionException("Script error: " + e.Message, owner.GetGroupPath());
            }
            context = script.PrepareScript(globalContext ?? new GlobalRuntimeContext());
        }

        public bool HasFunction(string name)
        {
            return script.functions.ContainsKey(name);
        }

        public T Call<T>(string name, params object[] args)
        {
            return script.ExecuteFunction<T>(name, context, args);
        }

        //The battery variables the script declares are provided; those it names as extern are needed
        public static void UpdateRectifier(string text, FunctionSignature[] signatures, InputRectificationContainer rectifier)
        {
            Script script = ScriptParser.LexAndParseScript(text ?? "", signatures);
            foreach (KeyInfo keyInfo in script.GetDeclarations())
            {
                rectifier.unsatisfiedVariables.Remove(keyInfo.key);
                if (rectifier.typeMapping.TryGetValue(keyInfo.key, out KeyInfo existing))
                {
                    if (existing.valueType != keyInfo.valueType)
                    {
                        throw new KeyMismatchException(keyInfo.key, "Script", keyInfo.valueType, existing.valueType,
                            $"Variable {keyInfo.key} of type {keyInfo.valueType.Name} mismatched existing variable of type {existing.valueType.Name}");
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(keyInfo.key, keyInfo);
                }
            }
            foreach (KeyInfo keyInfo in script.GetDependencies())
            {
                if (!rectifier.unsatisfiedVariables.Contains(keyInfo.key))
                {
                    rectifier.unsatisfiedVariables.Add(keyInfo.key);
                }
                if (!rectifier.typeMapping.ContainsKey(keyInfo.key))
                {
                    rectifier.typeMapping.Add(keyInfo.key, keyInfo);
                }
            }
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.FixedCollection
{
    [PropertyChoiceTitle("Fixed Collection", "FixedCollection")]
    [PropertyChoiceInfo("Collects a fixed number of responses.")]
    [IntFieldDisplay("Trials", "Trial Count", 5, 1, 10000, "trials")]
    public class FixedCollectionAlgorithm : ResponseCollectionAlgorithm
    {
        [DisplayInputField("Trials")]
        public int Trials { get; set; } = 5;

        public override bool IsDone()
        {
            return responses.Count >= Trials;
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.Scripted
{
    [PropertyChoiceTitle("Scripted", "Scripted")]
    [PropertyChoiceInfo("A script steps the controlled values.\n" +
        "InitialStep gives the first step; NextStep is called with the current step and each outcome and returns the next step; " +
        "IsDone is called with the trial count and the current step.")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptedAlgorithm : BinaryOutcomeAlgorithm, IBescriptedPropertyGroup
    {
        private const string DEFAULT_SCRIPT =
@"//The first step of the controlled values
int InitialStep()
{
    return 0;
}

//The next step after an outcome: harder after a correct response, easier after an error
int NextStep(int step, bool correct)
{
    if (correct)
    {
        return step + 1;
    }
    return step - 1;
}

//Whether the run is over
bool IsDone(int trialCount, int step)
{
    return trialCount >= 20;
}";

        private ScriptedFunctions script;
        private int lastReturnedStep;

        [DisplayInputField("Script")]
        public string Script { get; set; }

        private static readonly FunctionSignature[] signatures =
        {
            new FunctionSignature("InitialStep", typeof(int)),
            new FunctionSignature("NextStep", typeof(int), new VariableData("step", typeof(int)), new VariableData("correct", typeof(bool))),
            new FunctionSignature("IsDone", typeof(bool), new VariableData("trialCount", typeof(int)), new VariableData("step", typeof(int)))
        };

        private ScriptedFunctions Functions
        {
            get
            {
                if (script == null)
                {
                    script = new ScriptedFunctions(Script, signatures, new GlobalRuntimeContext(), this);
                }
                return script;
            }
        }

        protected override int InitialStepValue => Functions.Call<int>("InitialStep");

        protected override void OnResult(bool correct)
        {
            lastReturnedStep = Functions.Call<int>("NextStep", CurrentStep, correct);
            SetStep(lastReturnedStep);
        }

        public override bool IsDone()
        {
            return Functions.Call<bool>("IsDone", TrialCount, CurrentStep);
        }

        protected override double ComputeThreshold()
        {
            return CurrentStep;
        }

        int IBescriptedPropertyGroup.InitPriority => 1;

        void IBescriptedPropertyGroup.Initialize(GlobalRuntimeContext globalContext)
        {
            script = new ScriptedFunctions(Script, signatures, globalContext, this);
        }

        void IBescriptedPropertyGroup.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            ScriptedFunctions.UpdateRectifier(Script, signatures, rectifier);
        }
    }
}
