// Working replacement of the RALNOFEN tools library: the script language's parser and type checker.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Scripting.Info;
using RALNOFEN.Scripting.Information;
using RALNOFEN.Scripting.Types;

namespace RALNOFEN.Scripting.Parsing
{
    public class Parser
    {
        private static readonly HashSet<string> reserved = new HashSet<string>
        {
            "if", "else", "while", "for", "return", "break", "continue", "true", "false",
            "global", "extern", "List", "void", "bool", "int", "double", "string"
        };

        private static readonly string[] assignOperators = { "=", "+=", "-=", "*=", "/=", "%=" };

        private readonly List<Token> tokens;
        private int pos;
        private readonly Script script = new Script();
        private readonly List<Dictionary<string, Type>> locals = new List<Dictionary<string, Type>>();
        private ScriptFunction currentFunction;
        private int loopDepth;

        public Parser(List<Token> tokens)
        {
            this.tokens = tokens;
        }

        public Script ParseScript()
        {
            //First pass: the script's variables and function headers, so that any function can call any other
            List<KeyValuePair<ScriptVariable, int>> initializers = new List<KeyValuePair<ScriptVariable, int>>();
            List<KeyValuePair<ScriptFunction, int>> bodies = new List<KeyValuePair<ScriptFunction, int>>();
            while (Peek.kind != TokenKind.End)
            {
                Token start = Peek;
                bool isExtern = Peek.text == "extern";
                VariableKind kind = Accept("global") || Accept("extern") ? VariableKind.Global : VariableKind.Script;
                if (!IsTypeStart(Peek) && Peek.text != "void")
                {
                    throw Error(Peek, "Expected a type at the start of a declaration, found " + Peek);
                }
                Type type = ParseType(true);
                Token nameToken = ExpectName();
                if (Peek.text == "(")
                {
                    if (kind == VariableKind.Global)
                    {
                        throw Error(start, "'" + start.text + "' cannot be applied to a function");
                    }
                    ScriptFunction function = ParseFunctionHeader(type, nameToken);
                    bodies.Add(new KeyValuePair<ScriptFunction, int>(function, pos));
                    SkipBlock();
                    continue;
                }
                if (type == typeof(void))
                {
                    throw Error(nameToken, "Variable '" + nameToken.text + "' cannot be of type void");
                }
                while (true)
                {
                    if (script.variables.Any(v => v.name == nameToken.text))
                    {
                        throw Error(nameToken, "Variable '" + nameToken.text + "' is already declared");
                    }
                    ScriptVariable variable = new ScriptVariable
                    {
                        name = nameToken.text, type = type, kind = kind, isExtern = isExtern,
                        line = nameToken.line, column = nameToken.column
                    };
                    script.variables.Add(variable);
                    if (Accept("="))
                    {
                        if (isExtern)
                        {
                            throw Error(Previous, "An extern variable cannot have an initializer");
                        }
                        initializers.Add(new KeyValuePair<ScriptVariable, int>(variable, pos));
                        SkipExpression();
                    }
                    if (!Accept(","))
                    {
                        break;
                    }
                    nameToken = ExpectName();
                }
                Expect(";");
            }

            //Second pass: initializers and bodies, type checked
            foreach (KeyValuePair<ScriptVariable, int> pair in initializers)
            {
                pos = pair.Value;
                currentFunction = null;
                pair.Key.initializer = Coerce(ParseExpression(), pair.Key.type, tokens[pair.Value]);
                if (Peek.text != ";" && Peek.text != ",")
                {
                    throw Error(Peek, "Expected ';' but found " + Peek);
                }
            }
            foreach (KeyValuePair<ScriptFunction, int> pair in bodies)
            {
                pos = pair.Value;
                currentFunction = pair.Key;
                locals.Clear();
                locals.Add(pair.Key.parameters.ToDictionary(p => p.name, p => p.type));
                pair.Key.body = ParseBlock();
                if (pair.Key.returnType != typeof(void) && !AlwaysReturns(pair.Key.body))
                {
                    throw new ScriptParsingException(pair.Key.line, pair.Key.column, "Not all code paths of function '" + pair.Key.name + "' return a value");
                }
            }
            return script;
        }

        #region Tokens

        private Token Peek => tokens[pos];

        private Token Previous => tokens[pos - 1];

        private Token Next()
        {
            Token token = tokens[pos];
            if (token.kind != TokenKind.End)
            {
                pos++;
            }
            return token;
        }

        private bool Accept(string text)
        {
            if (Peek.kind != TokenKind.String && Peek.text == text)
            {
                pos++;
                return true;
            }
            return false;
        }

        private Token Expect(string text)
        {
            if (!Accept(text))
            {
                //A missing ';' or ')' at the end of a line is reported right after the last token of that line
                if (pos > 0 && Peek.line > Previous.line)
                {
                    throw new ScriptParsingException(Previous.line, Previous.column + Previous.text.Length, "Expected '" + text + "' but found " + Peek);
                }
                throw Error(Peek, "Expected '" + text + "' but found " + Peek);
            }
            return Previous;
        }

        private Token ExpectName()
        {
            Token token = Next();
            if (token.kind != TokenKind.Identifier || reserved.Contains(token.text))
            {
                throw Error(token, "Expected a name but found " + token);
            }
            return token;
        }

        private static ScriptParsingException Error(Token token, string message)
        {
            return new ScriptParsingException(token.line, token.column, message);
        }

        private void SkipBlock()
        {
            Token open = Expect("{");
            int depth = 1;
            while (depth > 0)
            {
                Token token = Next();
                if (token.kind == TokenKind.End)
                {
                    throw Error(open, "Missing '}' to close this block");
                }
                if (token.kind == TokenKind.Symbol)
                {
                    depth += token.text == "{" ? 1 : token.text == "}" ? -1 : 0;
                }
            }
        }

        private void SkipExpression()
        {
            while (Peek.kind != TokenKind.End && !(Peek.kind == TokenKind.Symbol && (Peek.text == ";" || Peek.text == "," || Peek.text == "{" || Peek.text == "}")))
            {
                if (Peek.text == "(" || Peek.text == "[")
                {
                    string close = Peek.text == "(" ? ")" : "]";
                    Token open = Next();
                    int depth = 1;
                    while (depth > 0)
                    {
                        Token token = Next();
                        if (token.kind == TokenKind.End || token.text == ";")
                        {
                            throw Error(open, "Missing '" + close + "'");
                        }
                        if (token.kind == TokenKind.Symbol && (token.text == "(" || token.text == "["))
                        {
                            depth++;
                        }
                        else if (token.kind == TokenKind.Symbol && (token.text == ")" || token.text == "]"))
                        {
                            depth--;
                        }
                    }
                }
                else
                {
                    Next();
                }
            }
        }

        #endregion

        #region Declarations

        private static bool IsTypeStart(Token token)
        {
            return token.kind == TokenKind.Identifier && token.text != "void" && (ScriptTypes.Primitives.ContainsKey(token.text) || token.text == "List");
        }

        private Type ParseType(bool allowVoid)
        {
            Token token = Next();
            if (token.text == "List" && token.kind == TokenKind.Identifier)
            {
                Expect("<");
                Token element = Next();
                if (element.kind != TokenKind.Identifier || !ScriptTypes.Primitives.ContainsKey(element.text) || element.text == "void")
                {
                    throw Error(element, "Expected a list element type but found " + element);
                }
                Expect(">");
                return typeof(List<>).MakeGenericType(ScriptTypes.Primitives[element.text]);
            }
            if (token.kind != TokenKind.Identifier || !ScriptTypes.Primitives.TryGetValue(token.text, out Type type) || (type == typeof(void) && !allowVoid))
            {
                throw Error(token, "Expected a type but found " + token);
            }
            return type;
        }

        private ScriptFunction ParseFunctionHeader(Type returnType, Token nameToken)
        {
            if (script.functions.ContainsKey(nameToken.text))
            {
                throw Error(nameToken, "Function '" + nameToken.text + "' is already defined");
            }
            ScriptFunction function = new ScriptFunction
            {
                name = nameToken.text, returnType = returnType, line = nameToken.line, column = nameToken.column
            };
            Expect("(");
            if (!Accept(")"))
            {
                do
                {
                    Type type = ParseType(false);
                    Token parameter = ExpectName();
                    if (function.parameters.Any(p => p.name == parameter.text))
                    {
                        throw Error(parameter, "Parameter '" + parameter.text + "' is already declared");
                    }
                    function.parameters.Add(new VariableData(parameter.text, type));
                }
                while (Accept(","));
                Expect(")");
            }
            script.functions.Add(function.name, function);
            return function;
        }

        #endregion

        #region Statements

        private BlockStmt ParseBlock()
        {
            Token open = Expect("{");
            BlockStmt block = new BlockStmt { line = open.line, column = open.column };
            locals.Add(new Dictionary<string, Type>());
            while (!Accept("}"))
            {
                if (Peek.kind == TokenKind.End)
                {
                    throw Error(Peek, "Missing '}' to close the block on line " + open.line);
                }
                block.statements.Add(ParseStatement());
            }
            locals.RemoveAt(locals.Count - 1);
            return block;
        }

        private Stmt ParseStatement()
        {
            Token start = Peek;
            if (start.kind == TokenKind.Symbol && start.text == "{")
            {
                return ParseBlock();
            }
            if (start.kind == TokenKind.Identifier)
            {
                switch (start.text)
                {
                    case "if":
                    {
                        Next();
                        IfStmt statement = new IfStmt { line = start.line, column = start.column };
                        statement.condition = ParseCondition();
                        statement.then = ParseScopedStatement();
                        if (Accept("else"))
                        {
                            statement.otherwise = ParseScopedStatement();
                        }
                        return statement;
                    }
                    case "while":
                    {
                        Next();
                        LoopStmt loop = new LoopStmt { line = start.line, column = start.column };
                        loop.condition = ParseCondition();
                        loop.body = ParseLoopBody();
                        return loop;
                    }
                    case "for":
                        return ParseFor();
                    case "return":
                    {
                        Next();
                        JumpStmt statement = new JumpStmt { flow = Flow.Return, line = start.line, column = start.column };
                        if (currentFunction.returnType == typeof(void))
                        {
                            if (!Accept(";"))
                            {
                                throw Error(Peek, "Function '" + currentFunction.name + "' is void and cannot return a value");
                            }
                            return statement;
                        }
                        if (Peek.text == ";")
                        {
                            throw Error(Peek, "Function '" + currentFunction.name + "' must return a value of type " + ScriptTypes.Name(currentFunction.returnType));
                        }
                        Token valueStart = Peek;
                        statement.value = Coerce(ParseExpression(), currentFunction.returnType, valueStart);
                        Expect(";");
                        return statement;
                    }
                    case "break":
                    case "continue":
                        Next();
                        if (loopDepth == 0)
                        {
                            throw Error(start, "'" + start.text + "' outside of a loop");
                        }
                        Expect(";");
                        return new JumpStmt { flow = start.text == "break" ? Flow.Break : Flow.Continue, line = start.line, column = start.column };
                    case "else":
                        throw Error(start, "'else' without a matching 'if'");
                }
                if (IsTypeStart(start))
                {
                    Stmt declaration = ParseDeclaration();
                    Expect(";");
                    return declaration;
                }
            }
            if (Accept(";"))
            {
                return new BlockStmt { line = start.line, column = start.column };
            }
            Stmt expressionStatement = ParseExpressionStatement();
            Expect(";");
            return expressionStatement;
        }

        //A lone declaration as the body of an if or loop still gets its own scope
        private Stmt ParseScopedStatement()
        {
            locals.Add(new Dictionary<string, Type>());
            Stmt statement = ParseStatement();
            locals.RemoveAt(locals.Count - 1);
            return statement;
        }

        private Stmt ParseLoopBody()
        {
            loopDepth++;
            Stmt body = ParseScopedStatement();
            loopDepth--;
            return body;
        }

        private Stmt ParseFor()
        {
            Token start = Next();
            LoopStmt loop = new LoopStmt { line = start.line, column = start.column };
            Expect("(");
            locals.Add(new Dictionary<string, Type>());
            if (!Accept(";"))
            {
                loop.initializer = IsTypeStart(Peek) ? ParseDeclaration() : ParseExpressionStatement();
                Expect(";");
            }
            if (!Accept(";"))
            {
                Token conditionStart = Peek;
                loop.condition = Coerce(ParseExpression(), typeof(bool), conditionStart);
                Expect(";");
            }
            if (!Accept(")"))
            {
                loop.update = ((ExprStmt)ParseExpressionStatement()).expr;
                Expect(")");
            }
            loop.body = ParseLoopBody();
            locals.RemoveAt(locals.Count - 1);
            return loop;
        }

        private Expr ParseCondition()
        {
            Expect("(");
            Token start = Peek;
            Expr condition = Coerce(ParseExpression(), typeof(bool), start);
            Expect(")");
            return condition;
        }

        private Stmt ParseDeclaration()
        {
            Token start = Peek;
            Type type = ParseType(false);
            BlockStmt group = new BlockStmt { line = start.line, column = start.column };
            do
            {
                Token name = ExpectName();
                if (locals.Any(scope => scope.ContainsKey(name.text)))
                {
                    throw Error(name, "Variable '" + name.text + "' is already declared");
                }
                DeclareStmt declaration = new DeclareStmt { name = name.text, type = type, line = name.line, column = name.column };
                if (Accept("="))
                {
                    Token valueStart = Peek;
                    declaration.initializer = Coerce(ParseExpression(), type, valueStart);
                }
                locals[locals.Count - 1].Add(name.text, type);
                group.statements.Add(declaration);
            }
            while (Accept(","));
            return group.statements.Count == 1 ? group.statements[0] : new DeclarationList(group.statements);
        }

        private Stmt ParseExpressionStatement()
        {
            Token start = Peek;
            Expr expr = ParseExpression();
            if (!(expr is AssignExpr || expr is CallExpr))
            {
                throw Error(start, "Only assignments, calls, increments and decrements can be used as a statement");
            }
            return new ExprStmt { expr = expr, line = start.line, column = start.column };
        }

        private static bool AlwaysReturns(Stmt statement)
        {
            switch (statement)
            {
                case JumpStmt jump:
                    return jump.flow == Flow.Return;
                case BlockStmt block:
                    return block.statements.Any(AlwaysReturns);
                case IfStmt ifStatement:
                    return ifStatement.otherwise != null && AlwaysReturns(ifStatement.then) && AlwaysReturns(ifStatement.otherwise);
                case LoopStmt loop:
                    return loop.condition == null || (loop.condition is LiteralExpr literal && Equals(literal.value, true));
                default:
                    return false;
            }
        }

        #endregion

        #region Expressions

        private Expr ParseExpression()
        {
            Token start = Peek;
            Expr target = ParseConditional();
            string op = assignOperators.FirstOrDefault(o => Peek.kind == TokenKind.Symbol && Peek.text == o);
            if (op == null)
            {
                return target;
            }
            Token opToken = Next();
            CheckAssignable(target, start);
            Token valueStart = Peek;
            Expr value = ParseExpression();
            AssignExpr assign = new AssignExpr { target = target, type = target.type, line = opToken.line, column = opToken.column };
            if (op == "=")
            {
                assign.value = Coerce(value, target.type, valueStart);
                return assign;
            }
            BinaryExpr compound = MakeBinary(op.Substring(0, 1), target, value, opToken);
            Coerce(compound, target.type, opToken);
            assign.compound = compound;
            assign.value = value;
            return assign;
        }

        private void CheckAssignable(Expr target, Token where)
        {
            if (!(target is VariableExpr || target is IndexExpr))
            {
                throw Error(where, "The left-hand side of an assignment must be a variable");
            }
        }

        private Expr ParseConditional()
        {
            Expr condition = ParseBinary(0);
            if (Peek.kind != TokenKind.Symbol || Peek.text != "?")
            {
                return condition;
            }
            Token question = Next();
            condition = Coerce(condition, typeof(bool), question);
            Token firstStart = Peek;
            Expr whenTrue = ParseExpression();
            Token colon = Expect(":");
            Expr whenFalse = ParseConditional();
            Type type = CommonType(whenTrue.type, whenFalse.type);
            if (type == null)
            {
                throw Error(colon, "Conditional branches have different types " + ScriptTypes.Name(whenTrue.type) + " and " + ScriptTypes.Name(whenFalse.type));
            }
            return new ConditionalExpr
            {
                condition = condition, whenTrue = Coerce(whenTrue, type, firstStart), whenFalse = Coerce(whenFalse, type, colon),
                type = type, line = question.line, column = question.column
            };
        }

        private static readonly string[][] precedence =
        {
            new[] { "||" },
            new[] { "&&" },
            new[] { "==", "!=" },
            new[] { "<", "<=", ">", ">=" },
            new[] { "+", "-" },
            new[] { "*", "/", "%" }
        };

        private Expr ParseBinary(int level)
        {
            if (level == precedence.Length)
            {
                return ParseUnary();
            }
            Expr left = ParseBinary(level + 1);
            while (Peek.kind == TokenKind.Symbol && precedence[level].Contains(Peek.text))
            {
                Token opToken = Next();
                Expr right = ParseBinary(level + 1);
                left = MakeBinary(opToken.text, left, right, opToken);
            }
            return left;
        }

        private BinaryExpr MakeBinary(string op, Expr left, Expr right, Token where)
        {
            Type a = left.type;
            Type b = right.type;
            Type result = null;
            switch (op)
            {
                case "&&":
                case "||":
                    if (a == typeof(bool) && b == typeof(bool))
                    {
                        result = typeof(bool);
                    }
                    break;
                case "==":
                case "!=":
                    if (CommonType(a, b) != null && a != typeof(void))
                    {
                        result = typeof(bool);
                    }
                    break;
                case "<":
                case "<=":
                case ">":
                case ">=":
                    if ((ScriptTypes.IsNumeric(a) && ScriptTypes.IsNumeric(b)) || (a == typeof(string) && b == typeof(string)))
                    {
                        result = typeof(bool);
                    }
                    break;
                default:
                    if (op == "+" && (a == typeof(string) || b == typeof(string)) && a != typeof(void) && b != typeof(void))
                    {
                        result = typeof(string);
                    }
                    else if (ScriptTypes.IsNumeric(a) && ScriptTypes.IsNumeric(b))
                    {
                        result = a == typeof(int) && b == typeof(int) ? typeof(int) : typeof(double);
                    }
                    break;
            }
            if (result == null)
            {
                throw Error(where, "Operator '" + op + "' cannot be applied to " + ScriptTypes.Name(a) + " and " + ScriptTypes.Name(b));
            }
            return new BinaryExpr { op = op, left = left, right = right, type = result, line = where.line, column = where.column };
        }

        private Expr ParseUnary()
        {
            Token start = Peek;
            if (start.kind == TokenKind.Symbol)
            {
                switch (start.text)
                {
                    case "-":
                    case "+":
                    {
                        Next();
                        Expr operand = ParseUnary();
                        if (!ScriptTypes.IsNumeric(operand.type))
                        {
                            throw Error(start, "Operator '" + start.text + "' cannot be applied to " + ScriptTypes.Name(operand.type));
                        }
                        return start.text == "+" ? operand : new UnaryExpr { op = "-", operand = operand, type = operand.type, line = start.line, column = start.column };
                    }
                    case "!":
                    {
                        Next();
                        Expr operand = Coerce(ParseUnary(), typeof(bool), start);
                        return new UnaryExpr { op = "!", operand = operand, type = typeof(bool), line = start.line, column = start.column };
                    }
                    case "++":
                    case "--":
                    {
                        Next();
                        Token targetStart = Peek;
                        Expr target = ParseUnary();
                        return MakeIncrement(target, start, targetStart, false);
                    }
                    case "(":
                        if (IsTypeStart(tokens[pos + 1]) && tokens[pos + 2].text == ")")
                        {
                            Next();
                            Type type = ParseType(false);
                            Expect(")");
                            Expr operand = ParseUnary();
                            if (!CanCast(operand.type, type))
                            {
                                throw Error(start, "Cannot convert " + ScriptTypes.Name(operand.type) + " to " + ScriptTypes.Name(type));
                            }
                            return operand.type == type ? operand : new ConvertExpr { operand = operand, type = type, line = start.line, column = start.column };
                        }
                        break;
                }
            }
            return ParsePostfix();
        }

        private Expr MakeIncrement(Expr target, Token opToken, Token targetStart, bool postfix)
        {
            CheckAssignable(target, targetStart);
            if (!ScriptTypes.IsNumeric(target.type))
            {
                throw Error(opToken, "Operator '" + opToken.text + "' cannot be applied to " + ScriptTypes.Name(target.type));
            }
            Expr one = new LiteralExpr { value = 1, type = typeof(int), line = opToken.line, column = opToken.column };
            return new AssignExpr
            {
                target = target, value = one, type = target.type, postfix = postfix,
                compound = MakeBinary(opToken.text == "++" ? "+" : "-", target, one, opToken),
                line = opToken.line, column = opToken.column
            };
        }

        private static bool CanCast(Type from, Type to)
        {
            if (from == to || to == typeof(string))
            {
                return from != typeof(void);
            }
            if (to == typeof(int))
            {
                return from == typeof(double) || from == typeof(bool);
            }
            return to == typeof(double) && from == typeof(int);
        }

        private Expr ParsePostfix()
        {
            Token start = Peek;
            Expr expr = ParsePrimary();
            while (Peek.kind == TokenKind.Symbol && Peek.text == "[")
            {
                Token open = Next();
                if (!ScriptTypes.IsList(expr.type))
                {
                    throw Error(open, "Cannot index a value of type " + ScriptTypes.Name(expr.type));
                }
                Token indexStart = Peek;
                Expr index = Coerce(ParseExpression(), typeof(int), indexStart);
                Expect("]");
                expr = new IndexExpr { list = expr, index = index, type = ScriptTypes.ElementType(expr.type), line = open.line, column = open.column };
            }
            if (Peek.kind == TokenKind.Symbol && (Peek.text == "++" || Peek.text == "--"))
            {
                return MakeIncrement(expr, Next(), start, true);
            }
            return expr;
        }

        private Expr ParsePrimary()
        {
            Token token = Next();
            switch (token.kind)
            {
                case TokenKind.Int:
                    return new LiteralExpr { value = token.value, type = typeof(int), line = token.line, column = token.column };
                case TokenKind.Double:
                    return new LiteralExpr { value = token.value, type = typeof(double), line = token.line, column = token.column };
                case TokenKind.String:
                    return new LiteralExpr { value = token.value, type = typeof(string), line = token.line, column = token.column };
                case TokenKind.Symbol:
                    if (token.text == "(")
                    {
                        Expr inner = ParseExpression();
                        Expect(")");
                        return inner;
                    }
                    break;
                case TokenKind.Identifier:
                    if (token.text == "true" || token.text == "false")
                    {
                        return new LiteralExpr { value = token.text == "true", type = typeof(bool), line = token.line, column = token.column };
                    }
                    if (reserved.Contains(token.text))
                    {
                        break;
                    }
                    if (Peek.kind == TokenKind.Symbol && Peek.text == "(")
                    {
                        return ParseCall(token);
                    }
                    return ResolveVariable(token);
            }
            throw Error(token, "Unexpected " + token);
        }

        private Expr ResolveVariable(Token token)
        {
            VariableExpr variable = new VariableExpr { name = token.text, line = token.line, column = token.column };
            for (int i = locals.Count - 1; i >= 0; i--)
            {
                if (locals[i].TryGetValue(token.text, out Type localType))
                {
                    variable.kind = VariableKind.Local;
                    variable.type = localType;
                    return variable;
                }
            }
            ScriptVariable scriptVariable = script.variables.FirstOrDefault(v => v.name == token.text);
            if (scriptVariable == null)
            {
                throw Error(token, "Unknown variable '" + token.text + "' (declare it, or declare a battery variable with 'global' or 'extern')");
            }
            variable.kind = scriptVariable.kind;
            variable.type = scriptVariable.type;
            return variable;
        }

        private Expr ParseCall(Token name)
        {
            CallExpr call = new CallExpr { line = name.line, column = name.column };
            List<Token> argumentStarts = new List<Token>();
            Expect("(");
            if (!Accept(")"))
            {
                do
                {
                    argumentStarts.Add(Peek);
                    call.arguments.Add(ParseExpression());
                }
                while (Accept(","));
                Expect(")");
            }
            if (script.functions.TryGetValue(name.text, out ScriptFunction function))
            {
                if (function.parameters.Count != call.arguments.Count)
                {
                    throw Error(name, "Function '" + name.text + "' takes " + function.parameters.Count + " argument(s), not " + call.arguments.Count);
                }
                for (int i = 0; i < call.arguments.Count; i++)
                {
                    call.arguments[i] = Coerce(call.arguments[i], function.parameters[i].type, argumentStarts[i]);
                }
                call.function = function;
                call.type = function.returnType;
                return call;
            }
            BuiltIn builtIn = BuiltIns.Find(name.text, call.arguments.Select(a => a.type).ToList());
            if (builtIn == null)
            {
                throw Error(name, BuiltIns.Exists(name.text)
                    ? "No overload of '" + name.text + "' takes (" + string.Join(", ", call.arguments.Select(a => ScriptTypes.Name(a.type))) + ")"
                    : "Unknown function '" + name.text + "'");
            }
            for (int i = 0; i < call.arguments.Count; i++)
            {
                Type wanted = builtIn.parameters[i];
                if (wanted == typeof(object) && i > 0 && builtIn.parameters[0] == typeof(System.Collections.IList))
                {
                    wanted = ScriptTypes.ElementType(call.arguments[0].type);
                }
                if (wanted != typeof(object) && wanted != typeof(System.Collections.IList))
                {
                    call.arguments[i] = Coerce(call.arguments[i], wanted, argumentStarts[i]);
                }
            }
            call.builtIn = builtIn;
            call.type = builtIn.returnType;
            return call;
        }

        private static Type CommonType(Type a, Type b)
        {
            if (a == b)
            {
                return a;
            }
            return ScriptTypes.IsNumeric(a) && ScriptTypes.IsNumeric(b) ? typeof(double) : null;
        }

        private static Expr Coerce(Expr expr, Type type, Token where)
        {
            if (expr.type == type)
            {
                return expr;
            }
            if (type == typeof(double) && expr.type == typeof(int))
            {
                return new ConvertExpr { operand = expr, type = type, line = expr.line, column = expr.column };
            }
            throw Error(where, "Cannot convert " + ScriptTypes.Name(expr.type) + " to " + ScriptTypes.Name(type));
        }

        #endregion
    }

    public class DeclarationList : Stmt
    {
        private readonly List<Stmt> declarations;

        public DeclarationList(List<Stmt> declarations)
        {
            this.declarations = declarations;
            line = declarations[0].line;
            column = declarations[0].column;
        }

        public override Flow Exec(Frame frame)
        {
            foreach (Stmt declaration in declarations)
            {
                declaration.Exec(frame);
            }
            return Flow.Normal;
        }
    }
}
