// Working replacement of the RALNOFEN tools library: scripts, their parser entry point, signatures and exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Scripting.Information;
using RALNOFEN.Scripting.Parsing;
using RALNOFEN.Scripting.Types;
using RALNOFEN.Scripting.Values;

namespace RALNOFEN.Scripting
{
    public class ScriptParsingException : Exception
    {
        public readonly int line;
        public readonly int column;

        public ScriptParsingException(int line, int column, string message) : base(message)
        {
            this.line = line;
            this.column = column;
        }
    }

    public class ScriptRuntimeException : Exception
    {
        public readonly int line;
        public readonly int column;

        public ScriptRuntimeException(string message) : base(message)
        {
        }

        public ScriptRuntimeException(string message, int line, int column)
            : base(message + " (line " + line + ", column " + column + ")")
        {
            this.line = line;
            this.column = column;
        }
    }

    public class VariableData
    {
        public readonly string name;
        public readonly Type type;

        public VariableData(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }
    }

    public class FunctionSignature
    {
        public readonly string name;
        public readonly Type returnType;
        public readonly VariableData[] arguments;

        public FunctionSignature(string name, Type returnType, params VariableData[] arguments)
        {
            this.name = name;
            this.returnType = returnType;
            this.arguments = arguments ?? new VariableData[0];
        }

        public override string ToString()
        {
            return ScriptTypes.Name(returnType) + " " + name + "(" +
                string.Join(", ", arguments.Select(a => ScriptTypes.Name(a.type) + " " + a.name)) + ")";
        }
    }

    public class KeyInfo
    {
        public string key;
        public Type valueType;

        public KeyInfo(string key, Type valueType)
        {
            this.key = key;
            this.valueType = valueType;
        }
    }

    //The language: C-like typed functions (void, bool, int, double, string, List<T>) with locals, if/else, while, for,
    //break, continue, return, = += -= *= /= %= ++ --, arithmetic, comparison, && || !, ?:, casts, string literals,
    //comments and calls of the script's own and built-in functions. At the top of a script,
    //"int n = 0;" is the script's own variable (kept by its ScriptRuntimeContext between calls),
    //"global int n = 0;" declares a battery variable (created in the GlobalRuntimeContext if absent) and
    //"extern double x;" names a battery variable that another stage or the user provides.
    public static class ScriptParser
    {
        public static Script LexAndParseScript(string text, params FunctionSignature[] requiredFunctions)
        {
            Script script = new Parser(Lexer.Lex(text)).ParseScript();
            foreach (FunctionSignature signature in requiredFunctions)
            {
                if (!script.functions.TryGetValue(signature.name, out ScriptFunction function))
                {
                    throw new ScriptParsingException(1, 1, "The script must define the function " + signature);
                }
                bool matches = function.returnType == signature.returnType &&
                    function.parameters.Count == signature.arguments.Length &&
                    function.parameters.Select(p => p.type).SequenceEqual(signature.arguments.Select(a => a.type));
                if (!matches)
                {
                    throw new ScriptParsingException(function.line, function.column, "Function '" + function.name + "' must have the signature " + signature);
                }
            }
            return script;
        }
    }

    public class Script
    {
        public readonly Dictionary<string, ScriptFunction> functions = new Dictionary<string, ScriptFunction>();
        public readonly List<ScriptVariable> variables = new List<ScriptVariable>();

        //Battery variables this script creates
        public List<KeyInfo> GetDeclarations()
        {
            return variables.Where(v => v.kind == VariableKind.Global && !v.isExtern).Select(v => new KeyInfo(v.name, v.type)).ToList();
        }

        //Battery variables this script needs from elsewhere
        public List<KeyInfo> GetDependencies()
        {
            return variables.Where(v => v.isExtern).Select(v => new KeyInfo(v.name, v.type)).ToList();
        }

        public ScriptRuntimeContext PrepareScript(GlobalRuntimeContext context)
        {
            return new ScriptRuntimeContext(context, this);
        }

        public void Initialize(ScriptRuntimeContext context)
        {
            foreach (ScriptVariable variable in variables.Where(v => v.kind == VariableKind.Script))
            {
                context.scriptVariables.Set(variable.name, variable.type, ScriptTypes.DefaultValue(variable.type));
            }
            Frame frame = new Frame(context, 0);
            foreach (ScriptVariable variable in variables.Where(v => !v.isExtern))
            {
                if (variable.kind == VariableKind.Global)
                {
                    //A battery variable keeps its value when another script (or a rerun) declares it again
                    if (!context.Global.VariableExists(variable.name))
                    {
                        context.Global.AddOrSetValue(variable.name, variable.type,
                            variable.initializer != null ? variable.initializer.Eval(frame) : ScriptTypes.DefaultValue(variable.type));
                    }
                }
                else if (variable.initializer != null)
                {
                    context.scriptVariables.Set(variable.name, variable.type, variable.initializer.Eval(frame));
                }
            }
        }

        public object ExecuteFunction(string name, ScriptRuntimeContext context, params object[] args)
        {
            if (!functions.TryGetValue(name, out ScriptFunction function))
            {
                throw new ScriptRuntimeException("The script has no function '" + name + "'");
            }
            args = args ?? new object[0];
            if (args.Length != function.parameters.Count)
            {
                throw new ScriptRuntimeException("Function '" + name + "' takes " + function.parameters.Count + " argument(s), not " + args.Length);
            }
            object[] converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                converted[i] = ValueConversion.ConvertTo(args[i], function.parameters[i].type);
            }
            return function.Invoke(context ?? PrepareScript(new GlobalRuntimeContext()), converted, 0);
        }

        public T ExecuteFunction<T>(string name, ScriptRuntimeContext context, params object[] args)
        {
            object result = ExecuteFunction(name, context, args);
            return (T)ValueConversion.ConvertTo(result, typeof(T));
        }
    }
}

namespace RALNOFEN.Scripting.Information
{
    using RALNOFEN.Scripting.Execution;

    //A variable declared at the top of a script: private to the script (kept in its ScriptRuntimeContext),
    //"global" (declared by the script in the battery's GlobalRuntimeContext) or "extern" (a battery variable it needs)
    public class ScriptVariable
    {
        public string name;
        public Type type;
        public VariableKind kind;
        public bool isExtern;
        public Expr initializer;
        public int line;
        public int column;
    }
}
