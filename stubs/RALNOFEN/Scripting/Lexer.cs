// Working replacement of the RALNOFEN tools library: the script language's tokens and lexer.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RALNOFEN.Scripting.Parsing
{
    public enum TokenKind
    {
        Identifier,
        Int,
        Double,
        String,
        Symbol,
        End
    }

    public class Token
    {
        public TokenKind kind;
        public string text;
        public object value;
        public int line;
        public int column;

        public override string ToString()
        {
            return kind == TokenKind.End ? "end of script" : "'" + text + "'";
        }
    }

    public static class Lexer
    {
        private static readonly string[] symbols =
        {
            "&&", "||", "==", "!=", "<=", ">=", "++", "--", "+=", "-=", "*=", "/=", "%=",
            "+", "-", "*", "/", "%", "=", "<", ">", "!", "(", ")", "{", "}", "[", "]", ",", ";", "?", ":"
        };

        public static List<Token> Lex(string text)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            int line = 1;
            int lineStart = 0;
            text = text ?? "";

            while (true)
            {
                //Skip white space and comments
                while (i < text.Length)
                {
                    char c = text[i];
                    if (c == '\n')
                    {
                        i++;
                        line++;
                        lineStart = i;
                    }
                    else if (char.IsWhiteSpace(c))
                    {
                        i++;
                    }
                    else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                    {
                        while (i < text.Length && text[i] != '\n')
                        {
                            i++;
                        }
                    }
                    else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                    {
                        int startLine = line;
                        int startColumn = i - lineStart + 1;
                        i += 2;
                        while (i < text.Length && !(text[i] == '*' && i + 1 < text.Length && text[i + 1] == '/'))
                        {
                            if (text[i] == '\n')
                            {
                                line++;
                                lineStart = i + 1;
                            }
                            i++;
                        }
                        if (i >= text.Length)
                        {
                            throw new ScriptParsingException(startLine, startColumn, "Unterminated comment");
                        }
                        i += 2;
                    }
                    else
                    {
                        break;
                    }
                }

                Token token = new Token { line = line, column = i - lineStart + 1 };
                if (i >= text.Length)
                {
                    token.kind = TokenKind.End;
                    token.text = "";
                    tokens.Add(token);
                    return tokens;
                }

                char ch = text[i];
                int start = i;
                if (char.IsLetter(ch) || ch == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                    token.kind = TokenKind.Identifier;
                    token.text = text.Substring(start, i - start);
                }
                else if (char.IsDigit(ch) || (ch == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    bool isDouble = false;
                    while (i < text.Length && char.IsDigit(text[i]))
                    {
                        i++;
                    }
                    if (i < text.Length && text[i] == '.')
                    {
                        isDouble = true;
                        i++;
                        while (i < text.Length && char.IsDigit(text[i]))
                        {
                            i++;
                        }
                    }
                    if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                    {
                        int e = i + 1;
                        if (e < text.Length && (text[e] == '+' || text[e] == '-'))
                        {
                            e++;
                        }
                        if (e < text.Length && char.IsDigit(text[e]))
                        {
                            isDouble = true;
                            i = e;
                            while (i < text.Length && char.IsDigit(text[i]))
                            {
                                i++;
                            }
                        }
                    }
                    token.text = text.Substring(start, i - start);
                    if (i < text.Length && (char.IsLetter(text[i]) || text[i] == '_'))
                    {
                        throw new ScriptParsingException(line, i - lineStart + 1, "Invalid number '" + token.text + text[i] + "'");
                    }
                    if (isDouble)
                    {
                        token.kind = TokenKind.Double;
                        token.value = double.Parse(token.text, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        token.kind = TokenKind.Int;
                        if (!int.TryParse(token.text, NumberStyles.None, CultureInfo.InvariantCulture, out int intValue))
                        {
                            throw new ScriptParsingException(token.line, token.column, "Integer constant too large: " + token.text);
                        }
                        token.value = intValue;
                    }
                }
                else if (ch == '"')
                {
                    StringBuilder builder = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length || text[i] == '\n')
                        {
                            throw new ScriptParsingException(token.line, token.column, "Unterminated string literal");
                        }
                        char c = text[i++];
                        if (c == '"')
                        {
                            break;
                        }
                        if (c == '\\')
                        {
                            if (i >= text.Length)
                            {
                                throw new ScriptParsingException(token.line, token.column, "Unterminated string literal");
                            }
                            char escape = text[i++];
                            switch (escape)
                            {
                                case 'n': builder.Append('\n'); break;
                                case 't': builder.Append('\t'); break;
                                case 'r': builder.Append('\r'); break;
                                case '"': builder.Append('"'); break;
                                case '\\': builder.Append('\\'); break;
                                default:
                                    throw new ScriptParsingException(line, i - lineStart, "Unknown escape sequence '\\" + escape + "'");
                            }
                        }
                        else
                        {
                            builder.Append(c);
                        }
                    }
                    token.kind = TokenKind.String;
                    token.text = text.Substring(start, i - start);
                    token.value = builder.ToString();
                }
                else
                {
                    string symbol = null;
                    foreach (string s in symbols)
                    {
                        if (string.CompareOrdinal(text, i, s, 0, s.Length) == 0)
                        {
                            symbol = s;
                            break;
                        }
                    }
                    if (symbol == null)
                    {
                        throw new ScriptParsingException(token.line, token.column, "Unexpected character '" + ch + "'");
                    }
                    i += symbol.Length;
                    token.kind = TokenKind.Symbol;
                    token.text = symbol;
                }
                tokens.Add(token);
            }
        }
    }
}
