// Working replacement of the RALNOFEN tools library: the script language's checked syntax tree and its evaluation.
using System;
using System.Collections;
using System.Collections.Generic;
using RALNOFEN.Scripting.Types;
using RALNOFEN.Scripting.Values;

namespace RALNOFEN.Scripting.Execution
{
    public enum Flow
    {
        Normal,
        Break,
        Continue,
        Return
    }

    public enum VariableKind
    {
        Local,
        Script,
        Global
    }

    public class Frame
    {
        public const int MaxDepth = 256;

        public readonly ScriptRuntimeContext context;
        public readonly int depth;
        public object returnValue;
        private readonly List<Dictionary<string, object>> scopes = new List<Dictionary<string, object>>();

        public Frame(ScriptRuntimeContext context, int depth)
        {
            this.context = context;
            this.depth = depth;
            PushScope();
        }

        public void PushScope()
        {
            scopes.Add(new Dictionary<string, object>());
        }

        public void PopScope()
        {
            scopes.RemoveAt(scopes.Count - 1);
        }

        public void Declare(string name, object value)
        {
            scopes[scopes.Count - 1][name] = value;
        }

        public object Get(VariableKind kind, string name, Type type)
        {
            switch (kind)
            {
                case VariableKind.Local:
                    for (int i = scopes.Count - 1; i >= 0; i--)
                    {
                        if (scopes[i].TryGetValue(name, out object value))
                        {
                            return value;
                        }
                    }
                    throw new ScriptRuntimeException("Variable '" + name + "' is not declared");
                case VariableKind.Script:
                    return context.scriptVariables.Get(name);
                default:
                    if (!context.Global.VariableExists(name))
                    {
                        throw new ScriptRuntimeException("Global variable '" + name + "' does not exist");
                    }
                    return ValueConversion.ConvertTo(context.Global.GetRawValue(name), type);
            }
        }

        public void Set(VariableKind kind, string name, Type type, object value)
        {
            switch (kind)
            {
                case VariableKind.Local:
                    for (int i = scopes.Count - 1; i >= 0; i--)
                    {
                        if (scopes[i].ContainsKey(name))
                        {
                            scopes[i][name] = value;
                            return;
                        }
                    }
                    throw new ScriptRuntimeException("Variable '" + name + "' is not declared");
                case VariableKind.Script:
                    context.scriptVariables.Set(name, type, value);
                    return;
                default:
                    context.Global.AddOrSetValue(name, type, value);
                    return;
            }
        }
    }

    public abstract class Node
    {
        public int line;
        public int column;

        public ScriptRuntimeException Fault(string message)
        {
            return new ScriptRuntimeException(message, line, column);
        }
    }

    public abstract class Expr : Node
    {
        public Type type;

        public abstract object Eval(Frame frame);
    }

    public abstract class Stmt : Node
    {
        public abstract Flow Exec(Frame frame);
    }

    public class LiteralExpr : Expr
    {
        public object value;

        public override object Eval(Frame frame)
        {
            return value;
        }
    }

    public class VariableExpr : Expr
    {
        public string name;
        public VariableKind kind;

        public override object Eval(Frame frame)
        {
            if (kind == VariableKind.Global && !frame.context.Global.VariableExists(name))
            {
                throw Fault("Global variable '" + name + "' does not exist");
            }
            return frame.Get(kind, name, type);
        }
    }

    public class IndexExpr : Expr
    {
        public Expr list;
        public Expr index;

        public override object Eval(Frame frame)
        {
            IList items = (IList)list.Eval(frame);
            return items[CheckIndex(items, (int)index.Eval(frame))];
        }

        public int CheckIndex(IList items, int i)
        {
            if (items == null)
            {
                throw Fault("List is null");
            }
            if (i < 0 || i >= items.Count)
            {
                throw Fault("Index " + i + " is out of range (Count " + items.Count + ")");
            }
            return i;
        }
    }

    public class ConvertExpr : Expr
    {
        public Expr operand;

        public override object Eval(Frame frame)
        {
            object value = operand.Eval(frame);
            if (type == typeof(int) && value is double d)
            {
                if (double.IsNaN(d) || double.IsInfinity(d) || d > int.MaxValue || d < int.MinValue)
                {
                    throw Fault("Cannot convert " + ValueConversion.ToText(d) + " to int");
                }
                return (int)d;
            }
            if (type == typeof(int) && value is bool b)
            {
                return b ? 1 : 0;
            }
            try
            {
                return ValueConversion.ConvertTo(value, type);
            }
            catch (ScriptRuntimeException e)
            {
                throw Fault(e.Message);
            }
        }
    }

    public class UnaryExpr : Expr
    {
        public string op;
        public Expr operand;

        public override object Eval(Frame frame)
        {
            object value = operand.Eval(frame);
            if (op == "!")
            {
                return !(bool)value;
            }
            if (value is int i)
            {
                return -i;
            }
            return -(double)value;
        }
    }

    public class BinaryExpr : Expr
    {
        public string op;
        public Expr left;
        public Expr right;

        public override object Eval(Frame frame)
        {
            if (op == "&&")
            {
                return (bool)left.Eval(frame) && (bool)right.Eval(frame);
            }
            if (op == "||")
            {
                return (bool)left.Eval(frame) || (bool)right.Eval(frame);
            }
            return Apply(left.Eval(frame), right.Eval(frame));
        }

        public object Apply(object a, object b)
        {
            if (op == "+" && (a is string || b is string))
            {
                return ValueConversion.ToText(a) + ValueConversion.ToText(b);
            }
            if (op == "==" || op == "!=")
            {
                bool equal = (a is int || a is double) && (b is int || b is double)
                    ? System.Convert.ToDouble(a) == System.Convert.ToDouble(b)
                    : Equals(a, b);
                return op == "==" ? equal : !equal;
            }
            if (a is int x && b is int y)
            {
                switch (op)
                {
                    case "+": return unchecked(x + y);
                    case "-": return unchecked(x - y);
                    case "*": return unchecked(x * y);
                    case "/":
                    case "%":
                        if (y == 0)
                        {
                            throw Fault("Division by zero");
                        }
                        return op == "/" ? x / y : x % y;
                    case "<": return x < y;
                    case "<=": return x <= y;
                    case ">": return x > y;
                    case ">=": return x >= y;
                }
            }
            if (a is string s && b is string t)
            {
                int order = string.CompareOrdinal(s, t);
                switch (op)
                {
                    case "<": return order < 0;
                    case "<=": return order <= 0;
                    case ">": return order > 0;
                    case ">=": return order >= 0;
                }
            }
            double p = System.Convert.ToDouble(a);
            double q = System.Convert.ToDouble(b);
            switch (op)
            {
                case "+": return p + q;
                case "-": return p - q;
                case "*": return p * q;
                case "/": return p / q;
                case "%": return p % q;
                case "<": return p < q;
                case "<=": return p <= q;
                case ">": return p > q;
                case ">=": return p >= q;
            }
            throw Fault("Unsupported operator " + op);
        }
    }

    public class ConditionalExpr : Expr
    {
        public Expr condition;
        public Expr whenTrue;
        public Expr whenFalse;

        public override object Eval(Frame frame)
        {
            return (bool)condition.Eval(frame) ? whenTrue.Eval(frame) : whenFalse.Eval(frame);
        }
    }

    public class AssignExpr : Expr
    {
        public Expr target;
        public Expr value;
        public BinaryExpr compound;
        public bool postfix;

        public override object Eval(Frame frame)
        {
            if (target is IndexExpr indexTarget)
            {
                IList items = (IList)indexTarget.list.Eval(frame);
                int i = indexTarget.CheckIndex(items, (int)indexTarget.index.Eval(frame));
                object old = items[i];
                object result = Compute(old, frame);
                items[i] = result;
                return postfix ? old : result;
            }
            VariableExpr variable = (VariableExpr)target;
            object previous = compound != null ? variable.Eval(frame) : null;
            object assigned = Compute(previous, frame);
            frame.Set(variable.kind, variable.name, variable.type, assigned);
            return postfix ? previous : assigned;
        }

        private object Compute(object old, Frame frame)
        {
            object result = compound != null ? compound.Apply(old, value.Eval(frame)) : value.Eval(frame);
            if (target.type == typeof(int) && result is double d)
            {
                return (int)d;
            }
            if (target.type == typeof(double) && result is int n)
            {
                return (double)n;
            }
            return result;
        }
    }

    public class CallExpr : Expr
    {
        public ScriptFunction function;
        public BuiltIn builtIn;
        public List<Expr> arguments = new List<Expr>();

        public override object Eval(Frame frame)
        {
            object[] values = new object[arguments.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = arguments[i].Eval(frame);
            }
            if (builtIn != null)
            {
                try
                {
                    return builtIn.body(values);
                }
                catch (ScriptRuntimeException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw Fault(builtIn.name + " failed: " + e.Message);
                }
            }
            if (frame.depth >= Frame.MaxDepth)
            {
                throw Fault("Call depth exceeded calling " + function.name);
            }
            return function.Invoke(frame.context, values, frame.depth + 1);
        }
    }

    public class BuiltIn
    {
        public string name;
        public Type returnType;
        public Type[] parameters;
        public Func<object[], object> body;
    }

    public class ScriptFunction
    {
        public string name;
        public Type returnType;
        public List<VariableData> parameters = new List<VariableData>();
        public BlockStmt body;
        public int line;
        public int column;

        public object Invoke(ScriptRuntimeContext context, object[] arguments, int depth)
        {
            Frame frame = new Frame(context, depth);
            for (int i = 0; i < parameters.Count; i++)
            {
                frame.Declare(parameters[i].name, arguments[i]);
            }
            if (body.Exec(frame) != Flow.Return && returnType != typeof(void))
            {
                throw new ScriptRuntimeException("Function '" + name + "' ended without returning a value", line, column);
            }
            return frame.returnValue;
        }
    }

    public class ExprStmt : Stmt
    {
        public Expr expr;

        public override Flow Exec(Frame frame)
        {
            expr.Eval(frame);
            return Flow.Normal;
        }
    }

    public class DeclareStmt : Stmt
    {
        public string name;
        public Type type;
        public Expr initializer;

        public override Flow Exec(Frame frame)
        {
            frame.Declare(name, initializer != null ? initializer.Eval(frame) : ScriptTypes.DefaultValue(type));
            return Flow.Normal;
        }
    }

    public class BlockStmt : Stmt
    {
        public List<Stmt> statements = new List<Stmt>();

        public override Flow Exec(Frame frame)
        {
            frame.PushScope();
            try
            {
                foreach (Stmt statement in statements)
                {
                    Flow flow = statement.Exec(frame);
                    if (flow != Flow.Normal)
                    {
                        return flow;
                    }
                }
                return Flow.Normal;
            }
            finally
            {
                frame.PopScope();
            }
        }
    }

    public class IfStmt : Stmt
    {
        public Expr condition;
        public Stmt then;
        public Stmt otherwise;

        public override Flow Exec(Frame frame)
        {
            if ((bool)condition.Eval(frame))
            {
                return then.Exec(frame);
            }
            return otherwise != null ? otherwise.Exec(frame) : Flow.Normal;
        }
    }

    public class LoopStmt : Stmt
    {
        public Stmt initializer;
        public Expr condition;
        public Expr update;
        public Stmt body;

        public override Flow Exec(Frame frame)
        {
            frame.PushScope();
            try
            {
                initializer?.Exec(frame);
                while (condition == null || (bool)condition.Eval(frame))
                {
                    Flow flow = body.Exec(frame);
                    if (flow == Flow.Break)
                    {
                        break;
                    }
                    if (flow == Flow.Return)
                    {
                        return flow;
                    }
                    update?.Eval(frame);
                }
                return Flow.Normal;
            }
            finally
            {
                frame.PopScope();
            }
        }
    }

    public class JumpStmt : Stmt
    {
        public Flow flow;
        public Expr value;

        public override Flow Exec(Frame frame)
        {
            if (value != null)
            {
                frame.returnValue = value.Eval(frame);
            }
            return flow;
        }
    }
}
