/*
 * Recursive-descent parser that walks one string with a single forward-only cursor, pos, shared by
 * all instance methods. Each parse method records a start, builds a box with a null source, parses
 * its children, and only then sets the source to the span from that start to wherever pos ended. A
 * row loop calls ParseAtom for every token until it meets one of the stop tokens its caller passed
 * in; the caller, not ParseRow, consumes that stop token. The static helpers work on existing
 * spans without a parser instance, using TokenEnd so they split text exactly as the parser does.
 */
using System;
using System.Collections.Generic;
using MindMath.Core;

namespace MindMath.Boxes
{
    /// <summary>
    /// 把公式的LaTeX文本解析成带源码位置的盒子树（不排版，排版见BoxLayout）。
    /// 不合法的文本也能解析：缺少的参数是占位框，没有闭合的组、括号和环境到文本结尾为止，多余的结束符当作字符。
    /// </summary>
    public class LatexParser
    {
        /// <summary>
        /// Stop sets for ParseRow: the matching token ends the row but stays unconsumed, so each
        /// caller checks for it and skips it.
        /// </summary>
        private static readonly string[] LineStops = { "\\\\" };
        private static readonly string[] GroupStops = { "}" };
        private static readonly string[] IndexStops = { "]" };
        private static readonly string[] FenceStops = { "\\right" };
        /// <summary>
        /// A cell ends at the next cell, at the next matrix row, or at the end of the environment.
        /// </summary>
        private static readonly string[] CellStops = { "&", "\\\\", "\\end" };
        /// <summary>
        /// If the next token after an argument-taking command is one of these, the argument is
        /// missing and gets a placeholder; in \frac{a}} the second argument is empty.
        /// </summary>
        private static readonly string[] ArgEnds = { "}", "&", "\\\\", "\\right", "\\end" };

        /// <summary>
        /// 可以带上下限的大运算符
        /// </summary>
        internal static readonly string[] BigOperators = { "\\sum", "\\int", "\\prod" };

        /// <summary>
        /// Command tokens map to display text; any token not listed keeps its own text, so \foo is
        /// shown as \foo.
        /// </summary>
        private static readonly Dictionary<string, string> Symbols = new Dictionary<string, string>
        {
            { "\\alpha", "α" }, { "\\beta", "β" }, { "\\gamma", "γ" }, { "\\delta", "δ" }, { "\\epsilon", "ϵ" },
            { "\\varepsilon", "ε" }, { "\\zeta", "ζ" }, { "\\eta", "η" }, { "\\theta", "θ" }, { "\\iota", "ι" },
            { "\\kappa", "κ" }, { "\\lambda", "λ" }, { "\\mu", "μ" }, { "\\nu", "ν" }, { "\\xi", "ξ" },
            { "\\pi", "π" }, { "\\rho", "ρ" }, { "\\sigma", "σ" }, { "\\tau", "τ" }, { "\\upsilon", "υ" },
            { "\\phi", "ϕ" }, { "\\varphi", "φ" }, { "\\chi", "χ" }, { "\\psi", "ψ" }, { "\\omega", "ω" },
            { "\\Gamma", "Γ" }, { "\\Delta", "Δ" }, { "\\Theta", "Θ" }, { "\\Lambda", "Λ" }, { "\\Xi", "Ξ" },
            { "\\Pi", "Π" }, { "\\Sigma", "Σ" }, { "\\Phi", "Φ" }, { "\\Psi", "Ψ" }, { "\\Omega", "Ω" },
            { "\\pm", "±" }, { "\\mp", "∓" }, { "\\times", "×" }, { "\\div", "÷" }, { "\\cdot", "·" },
            { "\\le", "≤" }, { "\\leq", "≤" }, { "\\ge", "≥" }, { "\\geq", "≥" }, { "\\ne", "≠" }, { "\\neq", "≠" },
            { "\\approx", "≈" }, { "\\equiv", "≡" }, { "\\to", "→" }, { "\\rightarrow", "→" }, { "\\leftarrow", "←" },
            { "\\Rightarrow", "⇒" }, { "\\in", "∈" }, { "\\notin", "∉" }, { "\\subset", "⊂" }, { "\\cup", "∪" },
            { "\\cap", "∩" }, { "\\infty", "∞" }, { "\\partial", "∂" }, { "\\nabla", "∇" }, { "\\forall", "∀" },
            { "\\exists", "∃" }, { "\\cdots", "⋯" }, { "\\ldots", "…" }, { "\\angle", "∠" }, { "\\circ", "∘" },
            { "\\sum", "∑" }, { "\\int", "∫" }, { "\\prod", "∏" }, { "\\{", "{" }, { "\\}", "}" }, { "\\|", "‖" },
            { "\\langle", "⟨" }, { "\\rangle", "⟩" }, { "\\%", "%" }, { "\\sin", "sin" }, { "\\cos", "cos" },
            { "\\tan", "tan" }, { "\\log", "log" }, { "\\ln", "ln" }, { "\\lim", "lim" }, { "\\exp", "exp" },
            { "\\max", "max" }, { "\\min", "min" }
        };

        private readonly string text;
        /// <summary>
        /// Cursor into text; it only ever moves forward, and every span is measured from a recorded
        /// start to its current value.
        /// </summary>
        private int pos;

        /// <summary>
        /// Instances exist only inside Parse, one per call, because pos is per-parse state.
        /// </summary>
        private LatexParser(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// 解析整个公式。根是各行组成的Row（行之间用\\分开），空文本得到null。
        /// </summary>
        public static Box Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            LatexParser parser = new LatexParser(text);
            Box root = new Box(BoxType.Row, new SourceSpan(text, 0, text.Length));
            // Each pass parses one line; ParseRow stops here only at \\ or the end, so if text
            // remains the next two characters are that separator. a\\b gives rows a and b, and a
            // trailing \\ gives a last row holding only a placeholder.
            while (true)
            {
                root.Add(parser.ParseRow(parser.pos, LineStops));
                if (parser.pos >= text.Length)
                {
                    break;
                }
                parser.pos += 2;
            }
            return root;
        }

        /// <summary>
        /// 从i开始的记号的结尾：\加字母组成的命令、\加一个字符，或者一个字符。
        /// </summary>
        internal static int TokenEnd(string text, int i)
        {
            // Examples: \alpha+ at 0 ends at 6; \{ and \\ end after two characters because no
            // letter follows; a lone backslash at the very end is one character. Requires i inside
            // text.
            if (text[i] != '\\' || i + 1 >= text.Length)
            {
                return i + 1;
            }
            int end = i + 1;
            while (end < text.Length && IsLetter(text[end]))
            {
                end++;
            }
            return end == i + 1 ? i + 2 : end;
        }

        /// <summary>
        /// 把一段扩大到整个记号，例如不把\alpha或\{切开。
        /// </summary>
        public static SourceSpan WidenToTokens(SourceSpan span)
        {
            string text = span.Source;
            int start = span.Start;
            int end = span.End;
            // Tokens are scanned from the start of the whole text, not the span, so the boundaries
            // match the parser's own tokens.
            for (int i = 0; i < text.Length; i = TokenEnd(text, i))
            {
                int tokenEnd = TokenEnd(text, i);
                // A boundary strictly inside a token is pushed out to that token's edge: for lph
                // inside \alpha at 0, start 2 becomes 0 and end 5 becomes 6. Boundaries already
                // between tokens stay.
                if (i < start && start < tokenEnd)
                {
                    start = i;
                }
                if (i < end && end < tokenEnd)
                {
                    end = tokenEnd;
                }
            }
            return new SourceSpan(text, start, end - start);
        }

        /// <summary>
        /// 一段文本是否完整：花括号、\left和\right、\begin和\end都配对。
        /// </summary>
        public static bool IsComplete(SourceSpan span)
        {
            int braces = 0;
            int fences = 0;
            int environments = 0;
            for (int i = span.Start; i < span.End; i = TokenEnd(span.Source, i))
            {
                // Matching is per token, so \{ and \} are single tokens and never change the brace
                // count.
                switch (span.Source.Substring(i, TokenEnd(span.Source, i) - i))
                {
                    case "{":
                        braces++;
                        break;
                    case "}":
                        braces--;
                        break;
                    case "\\left":
                        fences++;
                        break;
                    case "\\right":
                        fences--;
                        break;
                    case "\\begin":
                        environments++;
                        break;
                    case "\\end":
                        environments--;
                        break;
                }
                // Returning as soon as a count drops below zero rejects closers that come before
                // openers: }{ balances to zero but is incomplete.
                if (braces < 0 || fences < 0 || environments < 0)
                {
                    return false;
                }
            }
            return braces == 0 && fences == 0 && environments == 0;
        }

        /// <summary>
        /// 上标或下标参数row前面的^或_的位置
        /// </summary>
        internal static int ScriptOperatorIndex(Box row)
        {
            // Steps back over whitespace from just before the argument, whose span starts at its
            // first non-space character; for x^ {2} this walks from the space to the ^. Relies on
            // a ^ or _ preceding the row.
            int i = row.Source.Start - 1;
            while (char.IsWhiteSpace(row.Source.Source[i]))
            {
                i--;
            }
            return i;
        }

        /// <summary>
        /// 上下标结构的底数，没有底数（例如行首的^2）时为null
        /// </summary>
        internal static Box Nucleus(Box scripts)
        {
            Box first = scripts.Children[0];
            // AddScript starts a structure at its nucleus, so the first child shares the
            // structure's start; without a nucleus the first child is the argument, which starts
            // after the ^ or _.
            return first.Source.Start == scripts.Source.Start ? first : null;
        }

        private static bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private SourceSpan Span(int start)
        {
            return new SourceSpan(text, start, pos - start);
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        private string PeekToken()
        {
            // Returns the empty string at the end, which matches no stop token, so callers also
            // test pos against the length.
            return pos < text.Length ? text.Substring(pos, TokenEnd(text, pos) - pos) : "";
        }

        private string ReadToken()
        {
            string token = PeekToken();
            // At the end nothing is consumed and the empty string is returned.
            pos += token.Length;
            return token;
        }

        /// <summary>
        /// 解析一行，停在stops中的记号或文本结尾。没有内容的行放一个占位框。
        /// </summary>
        private Box ParseRow(int start, string[] stops)
        {
            // Source stays null until the children are parsed, since the span ends where the
            // cursor stops.
            Box row = new Box(BoxType.Row, null);
            while (true)
            {
                SkipSpaces();
                // The stop token is left in place, so the span set below excludes it.
                if (pos >= text.Length || Array.IndexOf(stops, PeekToken()) >= 0)
                {
                    break;
                }
                ParseAtom(row);
            }
            row.Source = Span(start);
            if (row.Children.Count == 0)
            {
                // A zero-length placeholder at the row's start means {} or a missing argument
                // still produces one child.
                row.Add(new PlaceHolderBox(new SourceSpan(text, start, 0)));
            }
            return row;
        }

        /// <summary>
        /// 结构的一个参数：花括号组、一个记号，缺少时是放着占位框的空Row。
        /// </summary>
        private Box ParseArgument()
        {
            SkipSpaces();
            int start = pos;
            // Missing argument: ParseRow stops at once, producing an empty row with a placeholder
            // at start.
            if (pos >= text.Length || Array.IndexOf(ArgEnds, PeekToken()) >= 0)
            {
                return ParseRow(start, ArgEnds);
            }
            // A brace group's span includes both braces.
            if (text[pos] == '{')
            {
                pos++;
                return ParseGroup(start);
            }
            // Otherwise a single token is the argument, so \frac12 has numerator 1 and denominator
            // 2, while \alpha counts as one token.
            Box row = new Box(BoxType.Row, null);
            ParseAtom(row);
            row.Source = Span(start);
            return row;
        }

        /// <summary>
        /// Called with the opening brace already consumed; the closing brace is consumed if
        /// present, and an unclosed group runs to the end of text. The span is reset to start at
        /// the opening brace.
        /// </summary>
        private Box ParseGroup(int braceStart)
        {
            Box row = ParseRow(pos, GroupStops);
            if (pos < text.Length)
            {
                pos++;
            }
            row.Source = Span(braceStart);
            return row;
        }

        private void ParseAtom(Box row)
        {
            int start = pos;
            // start is taken after the row loop skipped spaces, so each atom's span begins at its
            // token.
            string token = ReadToken();
            Box box;
            switch (token)
            {
                case "^":
                case "_":
                    // AddScript sets its own spans and may replace the previous box in the row, so
                    // it returns early.
                    AddScript(row, start, token[0]);
                    return;
                case "{":
                    // A nested group becomes a Row child of this row.
                    row.Add(ParseGroup(start));
                    return;
                case "\\frac":
                    box = new Box(BoxType.Fraction, null);
                    box.Add(ParseArgument());
                    box.Add(ParseArgument());
                    break;
                case "\\sqrt":
                    box = new Box(BoxType.Radical, null);
                    SkipSpaces();
                    // The optional index is parsed first, so a Radical has children index and
                    // radicand, or only the radicand; the index span includes the brackets.
                    if (pos < text.Length && text[pos] == '[')
                    {
                        int indexStart = pos++;
                        Box index = ParseRow(pos, IndexStops);
                        if (pos < text.Length)
                        {
                            pos++;
                        }
                        index.Source = Span(indexStart);
                        box.Add(index);
                    }
                    box.Add(ParseArgument());
                    break;
                case "\\vec":
                case "\\hat":
                case "\\overline":
                case "\\underline":
                    box = new Box(token == "\\vec" ? BoxType.Vector : token == "\\hat" ? BoxType.Accent : token == "\\overline" ? BoxType.OverBar : BoxType.UnderLine, null);
                    box.Add(ParseArgument());
                    break;
                case "\\left":
                    box = new FencedBox(null);
                    box.Add(ParseDelimiter(start));
                    box.Add(ParseRow(pos, FenceStops));
                    // If \right was missing, ReadToken consumes nothing and the right delimiter
                    // below becomes an empty, zero-length box at the end of text.
                    int rightStart = pos;
                    ReadToken();
                    box.Add(ParseDelimiter(rightStart));
                    break;
                case "\\begin":
                    // ParseMatrix continues right after \begin; the matrix span is set below from
                    // the \begin position.
                    box = ParseMatrix();
                    break;
                case "\\,":
                case "\\:":
                case "\\;":
                case "\\ ":
                case "~":
                case "\\quad":
                case "\\qquad":
                    // Space boxes carry no text; which space was written is visible only through
                    // the source span.
                    box = new Box(BoxType.Space, null);
                    break;
                default:
                    string symbol;
                    // Any other command is a Symbol and any single character a Char; closers such
                    // as }, &, \right or \end land here when they are not a stop of the current
                    // row, and a lone trailing backslash becomes a one-character Char.
                    box = new Box(token[0] == '\\' && token.Length > 1 ? BoxType.Symbol : BoxType.Char, null);
                    box.Text = Symbols.TryGetValue(token, out symbol) ? symbol : token;
                    break;
            }
            box.Source = Span(start);
            row.Add(box);
        }

        /// <summary>
        /// \left或\right后面的括号，源码从\left或\right开始。\left.没有括号。
        /// </summary>
        private Box ParseDelimiter(int start)
        {
            SkipSpaces();
            // Spaces are skipped, so \left ( works; the delimiter is the next token.
            string token = ReadToken();
            // Commands such as \{ or \langle become Symbols with their mapped text, single
            // characters such as ( become Chars, and . gives empty text.
            Box delimiter = new Box(token.Length > 1 ? BoxType.Symbol : BoxType.Char, null);
            string symbol;
            delimiter.Text = token == "." ? "" : Symbols.TryGetValue(token, out symbol) ? symbol : token;
            delimiter.Source = Span(start);
            return delimiter;
        }

        /// <summary>
        /// \begin{环境}之后：行用\\分开，单元格用&amp;分开，到\end{环境}为止。
        /// </summary>
        private Box ParseMatrix()
        {
            // Children are matrix rows, each a Row whose children are cell Rows:
            // \begin{matrix}a&b\\c\end{matrix} gives rows holding cells a, b and c.
            MatrixBox matrix = new MatrixBox(null, ReadEnvironmentName());
            while (true)
            {
                Box matrixRow = new Box(BoxType.Row, null);
                int rowStart = pos;
                while (true)
                {
                    matrixRow.Add(ParseRow(pos, CellStops));
                    // Each cell stops at &, \\, \end or the end; only & continues the row, and it
                    // is skipped as one character.
                    if (PeekToken() != "&")
                    {
                        break;
                    }
                    pos++;
                }
                matrixRow.Source = Span(rowStart);
                matrix.Add(matrixRow);
                // \\ starts another row; otherwise the cursor is at \end or at the end of text.
                if (PeekToken() != "\\\\")
                {
                    break;
                }
                pos += 2;
            }
            // At the end of text ReadToken returns the empty string, so an unclosed environment
            // reads no name.
            if (ReadToken() == "\\end")
            {
                ReadEnvironmentName();
            }
            return matrix;
        }

        private string ReadEnvironmentName()
        {
            SkipSpaces();
            // Without a brace nothing is consumed and the name is empty.
            if (PeekToken() != "{")
            {
                return "";
            }
            int start = ++pos;
            // The name is the raw text up to }, running to the end if } never comes.
            while (pos < text.Length && text[pos] != '}')
            {
                pos++;
            }
            string name = text.Substring(start, pos - start);
            if (pos < text.Length)
            {
                pos++;
            }
            return name;
        }

        /// <summary>
        /// ^或_：把行里前一个盒子作为底数，做成上下标结构；底数是\sum、\int时做成带上下限的大运算符。
        /// 前一个结构还没有这种角标时加到它上面，例如x_i^2。
        /// </summary>
        private void AddScript(Box row, int start, char op)
        {
            // The nucleus candidate is whatever box of any kind precedes the ^ or _ in this row;
            // at row start there is none.
            Box last = row.Children.Count > 0 ? row.Children[row.Children.Count - 1] : null;
            // The argument is parsed before the target is chosen, so pos already lies past it when
            // spans are extended below.
            Box argument = ParseArgument();
            Box target = null;
            if (last != null && (last.BoxType == BoxType.Scripts || last.BoxType == BoxType.BigOperator))
            {
                // For a BigOperator the scripts live in its StackBox child.
                target = last.BoxType == BoxType.Scripts ? last : last.Children[0];
                foreach (Box child in target.Children)
                {
                    // Script arguments are Rows starting after the structure's start; the nucleus
                    // starts at it and is skipped even when it is a Row. If this kind of script is
                    // already there, a new structure is nested instead: x^2^3 makes x^2 the
                    // nucleus of ^3, while x_i^2 adds 2 to the existing box.
                    if (child.BoxType == BoxType.Row && child.Source.Start > last.Source.Start && text[ScriptOperatorIndex(child)] == op)
                    {
                        target = null;
                        break;
                    }
                }
            }
            if (target != null)
            {
                target.Add(argument);
                // The structure grows to cover the new argument, and the StackBox keeps the same
                // span as its BigOperator.
                last.Source = new SourceSpan(text, last.Source.Start, pos - last.Source.Start);
                if (target != last)
                {
                    target.Source = last.Source;
                }
                return;
            }
            Box structure;
            if (last != null)
            {
                // The previous box is taken out of the row to become the nucleus, and the span
                // moves back to its start.
                row.Children.RemoveAt(row.Children.Count - 1);
                start = last.Source.Start;
            }
            // Only a nucleus whose source matches an entry of BigOperators, such as \sum, becomes
            // a BigOperator wrapping a StackBox; any other box gives Scripts.
            if (last != null && Array.IndexOf(BigOperators, last.Source.ToString()) >= 0)
            {
                structure = new Box(BoxType.BigOperator, null);
                target = new StackBox(null);
                structure.Add(target);
            }
            else
            {
                structure = target = new Box(BoxType.Scripts, null);
            }
            // With no nucleus, the first child is the argument and the span starts at the ^ or _,
            // which Nucleus relies on.
            if (last != null)
            {
                target.Add(last);
            }
            target.Add(argument);
            structure.Source = Span(start);
            target.Source = structure.Source;
            row.Add(structure);
        }
    }
}
