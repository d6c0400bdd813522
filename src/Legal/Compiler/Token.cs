/*
 * Represents one lexical token in a doubly linked list joined through Last and Next, tagged with
 * its type, text, position and the Block it belongs to. The navigation properties walk that list
 * to find the nearest meaningful neighbour, the end of a statement, the start or end of a source
 * line, or the close of an interpolated string. Most of them skip tokens that are UNUSED or for
 * which IsSpace holds. ToHtml and ToHtmlTitle render a token as a table row, and ToBlockHtml
 * renders it as coloured inline HTML for Block.ToHtml(tokens). Every walk follows whatever links
 * have been assigned to these settable properties.
 */
using System;
using System.Drawing;
using System.Text;

namespace Legal.Compiler
{
    public class Token
    {
        public Token? Brother { get; set; }

        public int Id { get; set; } = -1;
        public TokenType Type { get; set; }
        public string Buffer { get; set; } = "";
        public int Level { get; set; } = 32767;
        public int Line { get; set; }
        public int Position { get; set; }
        public Token? Last { get; set; }
        public Token? Next { get; set; }
        public Block? Root { get; set; }

        /// <summary>
        /// Location and Size are public fields, not properties, so their members can be changed in
        /// place without copying the struct.
        /// </summary>
        public PointF Location = new PointF(0, 0);
        public SizeF Size = new SizeF(0, 0);

        public string VarMethod { get; set; } = string.Empty;
        public string DataName { get; set; } = string.Empty;
        public string Alias { get; set; } = string.Empty;

        public Token() { }

        public Token(TokenType t, string buffer)
        {
            Type = t;
            Buffer = buffer;
        }

        public Token(int position, string buffer)
        {
            Position = position;
            Buffer = buffer;
        }

        /// <summary>
        /// Clear keeps Id, Line, Position and the links. It only turns the token into an empty
        /// SPACE, so list walks treat it as whitespace from then on.
        /// </summary>
        public void Clear()
        {
            Type = TokenType.SPACE;
            Buffer = "";
        }

        /// <summary>
        /// Counts Root and its ancestors, skipping BRACKETS blocks. A token with no Root has depth
        /// 0. Unlike Block.Level, the starting block is included in the count.
        /// </summary>
        public int Depth
        {
            get
            {
                int count = 0;
                for (Block? block = Root; block != null; block = block.Parent)
                {
                    if (block.Type != BlockType.BRACKETS)
                        count++;
                }
                return count;
            }
        }

        public bool IsSpace()
        {
            return Buffer.Trim().Length == 0 || Type == TokenType.UNUSED || Type == TokenType.SPACE || Type == TokenType.LINE || Type == TokenType.COMMENT || Type == TokenType.PRAGMA || Type == TokenType.STRING_INSERT_BEGIN || Type == TokenType.STRING_INSERT_END;
        }

        /// <summary>
        /// Angle brackets count only when typed SYMBOL, so a '&lt;' of any other type is not
        /// treated as an opening bracket.
        /// </summary>
        public bool IsLeftBracket()
        {
            return Buffer == "{" || Buffer == "(" || Buffer == "[" || (Buffer == "<" && Type == TokenType.SYMBOL);
        }

        public bool IsRightBracket()
        {
            return Buffer == "}" || Buffer == ")" || Buffer == "]" || (Buffer == ">" && Type == TokenType.SYMBOL);
        }

        /// <summary>
        /// The header cells come in the same order as the cells written by ToHtml.
        /// </summary>
        public static string ToHtmlTitle()
        {
            var html = new StringBuilder();
            html.Append("<tr>");
            html.Append("<td>Id</td>");
            html.Append("<td>Brother</td>");
            html.Append("<td>Line</td>");
            html.Append("<td>Position</td>");
            html.Append("<td>Type</td>");
            html.Append("<td>Level</td>");
            html.Append("<td>Buffer</td>");
            html.Append("<td>Root Block</td>");
            return html.ToString();
        }

        /// <summary>
        /// Brother is shown by its Id and Root by its Name, or as "-" and an empty cell when unset.
        /// A line break shows as ↩, and string, char and comment text is coloured.
        /// </summary>
        public string ToHtml()
        {
            StringBuilder html = new();

            html.Append("<tr>");
            html.Append("<td>" + Id.ToString() + "</td>");
            if (Brother != null)
                html.Append("<td>" + Brother.Id.ToString() + "</td>");
            else
                html.Append("<td>-</td>");
            html.Append("<td>" + Line.ToString() + "</td>");
            html.Append("<td>" + Position.ToString() + "</td>");
            html.Append("<td>" + Type.ToString() + "</td>");
            html.Append("<td>" + Level.ToString() + "</td>");
            if (Type == TokenType.LINE)
                html.Append("<td>↩</td>");
            else if (Type == TokenType.STRING || Type == TokenType.CHAR || Type == TokenType.LITERAL_STRING || Type == TokenType.ORIGINAL_STRING)
                html.Append("<td style='color:#A31515;'>" + UnHtml(Buffer) + "</td>");
            else if (Type == TokenType.COMMENT)
                html.Append("<td style='color:#008000;'>" + UnHtml(Buffer) + "</td>");
            else html.Append("<td>" + UnHtml(Buffer) + "</td>");
            if (Root != null) html.Append("<td>" + Root.Name + "</td>");
            else html.Append("<td></td>");
            html.AppendLine("</tr>");
            return html.ToString();
        }

        /// <summary>
        /// The colour is chosen by Type. Name and member tokens also get a superscript with the
        /// type name, and line and space tokens become a break and a non-breaking space.
        /// </summary>
        public string ToBlockHtml()
        {
            StringBuilder html = new();

            switch (Type)
            {
                case TokenType.LINE:
                    html.Append("<br>");
                    break;
                case TokenType.SPACE:
                    html.Append("&nbsp;");
                    break;
                case TokenType.PRAGMA:
                    html.Append("<font style='color:#AAEEAA;'>" + UnHtml(Buffer) + "</font>");
                    break;
                case TokenType.UNUSED:
                    {
                        html.Append("<font style='color:#AAAAAA;'>" + UnHtml(Buffer) + "</font>");
                        break;
                    }
                case TokenType.KEYWORD:
                case TokenType.DATATYPE:
                    html.Append("<font style='color:#0000FF;'>" + UnHtml(Buffer) + "</font>");
                    break;
                case TokenType.OPERATOR:
                    html.Append("<font style='color:#FF0000;'>" + UnHtml(Buffer) + "</font>");
                    break;
                case TokenType.CHAR:
                case TokenType.STRING:
                case TokenType.LITERAL_STRING:
                case TokenType.ORIGINAL_STRING:
                    html.Append("<font style='color:#A31515;'>" + UnHtml(Buffer) + "</font>");
                    break;
                case TokenType.COMPLEX_DATA:
                    html.Append("<font style='color:#FF00FF;'>" + UnHtml(Buffer) + "</font>");
                    break;
                case TokenType.COMMENT:
                    html.Append("<font style='color:#008000;'>" + UnHtml(Buffer) + "</font>");
                    break;
                case TokenType.NAMESPACE_NAME:
                case TokenType.ENUM_NAME:
                case TokenType.CLASS_NAME:
                case TokenType.STRUCT_NAME:
                case TokenType.INTERFACE_NAME:
                    html.Append("<font style='color:#00AAAA;'>" + UnHtml(Buffer) + "</font><sup>" + Type.ToString() + "</sup>");
                    break;
                case TokenType.VAR:
                case TokenType.PARAMETER:
                case TokenType.ENUM_VALUE:
                case TokenType.CLASS_PROPERTY:

                    html.Append("<font style='color:#000099;text-decoration:underline;'>" + UnHtml(Buffer) + "</font><sup>" + Type.ToString() + "</sup>");
                    break;
                case TokenType.CLASS_FUNCTION:
                case TokenType.STRUCT_FUNCTION:
                case TokenType.INTERFACE_FUNCTION:
                    html.Append("<font style='color:#FF00FF;text-decoration:underline;'>" + UnHtml(Buffer) + "</font><sup>" + Type.ToString() + "</sup>");
                    break;
                default:
                    html.Append(UnHtml(Buffer) ?? "");
                    break;
            }
            return html.ToString();
        }

        /// <summary>
        /// Escapes angle brackets so token text is shown rather than read as markup. It also turns
        /// each newline into a backslash followed by n, so multi-line text stays on one row.
        /// </summary>
        private string UnHtml(string buf)
        {
            return buf.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\n", "\\n");
        }

        //上一个非空白、非UNUSED、非换行的避免Token
        public Token Left
        {
            get
            {
                // The walk stops at the list's first token even when that token is whitespace, so
                // the result can be a space token. With no previous token at all, a new empty
                // Token with Id -1 is returned.
                for (Token? t = Last; t != null; t = t.Last)
                {
                    if (t.Type != TokenType.UNUSED && !t.IsSpace()) return t;
                    if (t.Last == null) return t;
                }
                return new Token();
            }
        }

        //下一个非空白、非UNUSED、非换行的避免Token
        public Token Right
        {
            get
            {
                // The walk stops at the list's last token even when that token is whitespace. With
                // no following token at all, a new empty Token with Id -1 is returned.
                for (Token? t = Next; t != null; t = t.Next)
                {
                    if (t.Type != TokenType.UNUSED && !t.IsSpace()) return t;
                    if (t.Next == null) return t;
                }
                return new Token();
            }
        }

        //当前Block或语句的结尾
        public Token End
        {
            get
            {
                // bi holds separate depth counters for braces, parentheses, square brackets and
                // SYMBOL-typed angle brackets. They count from this token onward, with UNUSED
                // tokens skipped.
                var bi = new int[4];
                Token? t = this;
                while (t != null)
                {
                    if (t.Type == TokenType.UNUSED)
                    {
                        if (t.Next == null) return t;
                        t = t.Next;
                        continue;
                    }
                    if (t.Buffer == "{") bi[0]++;
                    else if (t.Buffer == "}") bi[0]--;
                    else if (t.Buffer == "(") bi[1]++;
                    else if (t.Buffer == ")") bi[1]--;
                    else if (t.Buffer == "[") bi[2]++;
                    else if (t.Buffer == "]") bi[2]--;
                    else if (t.Buffer == "<" && t.Type == TokenType.SYMBOL) bi[3]++;
                    else if (t.Buffer == ">" && t.Type == TokenType.SYMBOL) bi[3]--;
                    else if (t.Buffer == ";")
                    {
                        // A ';' ends the statement only when the four counters sum to zero. From
                        // "f(a);" the '(' and ')' cancel and that ';' is returned. Starting at "{
                        // x; }", the inner ';' sees a sum of 1 and is passed over.
                        if (bi[0] + bi[1] + bi[2] + bi[3] == 0) return t;
                        // Reached only when the sum is not zero. A negative counter means the walk
                        // has left the bracket it began in, and the Id of that ';' is reported.
                        if (bi[0] < 0 || bi[1] < 0 || bi[2] < 0 || bi[3] < 0)
                            throw new Exception($"error End ad {t.Id}");
                    }
                    // If no qualifying ';' is found, the last token of the list is returned.
                    if (t.Next == null) return t;
                    t = t.Next;
                }
                return new Token();
            }
        }

        /// <summary>
        /// Walks back over ALPHA, SPACE and LINE tokens and any text X.IsAlphaSeperator accepts. It
        /// returns the token that stopped the walk, not the one after it. A stopping COMMENT is
        /// replaced by its Right neighbour. If the walk runs off the start of the list, this token
        /// is returned.
        /// </summary>
        public Token BlockBegin
        {
            get
            {
                Token? t = Last;
                while (t != null)
                {
                    if (t.Type != TokenType.ALPHA && t.Type != TokenType.SPACE && t.Type != TokenType.LINE && !X.IsAlphaSeperator(t.Buffer))
                        break;
                    t = t.Last;
                }
                if (t != null && t.Type == TokenType.COMMENT)
                {
                    t = t.Right;
                }
                if (t == null) return this;
                return t;
            }
        }

        //获取一行的开始对象，Left对象不是行
        public Token LineBegin
        {
            get
            {
                // Walks back until the previous token is a line break. If the token reached is
                // whitespace, Right moves on to the first meaningful token, which may lie on a
                // later line when this line holds nothing else. With no line break before it, the
                // first token of the list is returned.
                Token t = this;
                while (t.Last != null)
                {
                    if (t.Last.Type == TokenType.LINE)
                    {
                        if (t.IsSpace()) t = t.Right;
                        return t;
                    }
                    t = t.Last;
                }
                return t;
            }
        }

        //获取一行的结束对象，如果后面是换行符
        public Token LineEnd
        {
            get
            {
                // Walks forward until the next token is a line break. If the token reached is
                // whitespace, Left moves back to the nearest meaningful token, possibly on an
                // earlier line. With no line break after it, the last token of the list is
                // returned.
                Token t = this;
                while (t.Next != null)
                {
                    if (t.Next.Type == TokenType.LINE)
                    {
                        if (t.IsSpace()) t = t.Left;
                        return t;
                    }
                    t = t.Next;
                }
                return t;
            }
        }

        /// <summary>
        /// Starts with this token itself and skips UNUSED, SPACE and COMMENT tokens forward,
        /// returning true at the first LINE token. Any other token gives false. Reaching the list's
        /// last token also gives false, because the loop condition never examines it.
        /// </summary>
        public bool IsLineEnd
        {
            get
            {
                Token? t = this;
                while (t.Next != null)
                {
                    if (t.Type == TokenType.LINE) return true;
                    if (t.Type == TokenType.UNUSED || t.Type == TokenType.SPACE || t.Type == TokenType.COMMENT)
                        t = t.Next;
                    else return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts with this token itself and skips UNUSED, SPACE and COMMENT tokens backward,
        /// returning true at the first LINE token. Any other token gives false. Reaching the list's
        /// first token also gives false, because the loop condition never examines it.
        /// </summary>
        public bool IsLineBegin
        {
            get
            {
                Token? t = this;
                while (t.Last != null)
                {
                    if (t.Type == TokenType.LINE) return true;
                    if (t.Type == TokenType.UNUSED || t.Type == TokenType.SPACE || t.Type == TokenType.COMMENT)
                        t = t.Last;
                    else return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns this token if it is STRING_INSERT_END, otherwise the next such token along Next.
        /// If none follows, the walk ends at null and null is returned.
        /// </summary>
        public Token SkipToInsertStringEnd
        {
            get
            {
                Token t = this;
                while (t != null && t.Type != TokenType.STRING_INSERT_END)
                    t = t.Next;
                return t;
            }
        }
    }
}
