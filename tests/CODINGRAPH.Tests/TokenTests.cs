/*
 * The scanner's token classes and links, and the HTML rows a token renders as.
 */
using Legal.Compiler;

namespace CODINGRAPH.Tests
{
    public class TokenTests
    {
        [Fact]
        public void Scan_classifies_directives_strings_comments_and_numbers()
        {
            // One source mixes a directive, an interpolated string, both comment styles, a hex
            // literal, a suffixed float and a char literal.
            List<Token> tokens = new TokenParser().Scan("#if DEBUG\nvar s = $\"n={n}\"; // note\n/* block */ x = 0x1F + 3.5f - 'c';\n");
            // SPACE tokens are dropped and CRLF stripped, so line-break tokens print as a bare
            // "LINE:".
            string seen = string.Join(" ", tokens.Where(t => t.Type != TokenType.SPACE).Select(t => t.Type + ":" + t.Buffer.Replace("\r\n", "")));

            // The interpolated string is split into begin and end markers, literal pieces, and
            // brace symbols around the inserted name.
            Assert.Equal("PRAGMA:#if DEBUG LINE: DATATYPE:var ALPHA:s OPERATOR:= STRING_INSERT_BEGIN:$@\" STRING:$\"n= SYMBOL:{ ALPHA:n SYMBOL:} STRING:\" STRING_INSERT_END:\"; SYMBOL:; "
                + "COMMENT:// note LINE: COMMENT:/* block */ ALPHA:x OPERATOR:= DIGITAL:0x1F OPERATOR:+ DIGITAL:3.5f OPERATOR:- CHAR:'c' SYMBOL:; LINE:", seen);
            // Ids run from 0 in scan order, SPACE tokens included.
            Assert.Equal(Enumerable.Range(0, tokens.Count), tokens.Select(t => t.Id));
            Assert.Same(tokens[1], tokens[0].Next);
            Assert.Same(tokens[0], tokens[1].Last);
            Token begin = tokens.First(t => t.Type == TokenType.STRING_INSERT_BEGIN);
            // Brother pairs the insert-begin marker with its end marker.
            Assert.Same(tokens.First(t => t.Type == TokenType.STRING_INSERT_END), begin.Brother);
            // A single slash between operands is division, not a comment start, and "i-1" splits
            // into three tokens.
            Assert.Equal("x,=,a,/,b,/,c,-,v,[,i,-,1,],;", string.Join(",", new TokenParser().Scan("x = a / b / c - v[i-1];").Where(t => t.Type != TokenType.SPACE).Select(t => t.Buffer)));
            // In PYTHON mode "//" is two separate "/" tokens, not a comment.
            Assert.Equal("x,=,a,/,/,2", string.Join(",", new TokenParser().Scan("x = a // 2", LANGUAGE_NAME.PYTHON).Where(t => t.Type != TokenType.SPACE).Select(t => t.Buffer)));
        }

        [Fact]
        public void Unfinished_code_is_refused_with_one_message()
        {
            // A doubled quote inside an interpolated string is rejected, and any exception type is
            // accepted as long as its message matches.
            Exception e = Assert.ThrowsAny<Exception>(() => new TokenParser().Scan("s = $\"a\"\"b\";"));
            Assert.Contains("代码不完整", e.Message);
        }

        [Fact]
        public void Tokens_render_as_html_rows()
        {
            Token s = new Token(TokenType.STRING, "\"a<b\"") { Id = 4, Line = 2 };
            // The Brother column renders only the brother's Id, so that is all this token needs.
            s.Brother = new Token { Id = 9 };

            Assert.Equal("<tr><td>Id</td><td>Brother</td><td>Line</td><td>Position</td><td>Type</td><td>Level</td><td>Buffer</td><td>Root Block</td>", Token.ToHtmlTitle());
            // Unset Position renders as 0, "<" in the buffer is HTML-escaped, and the Root Block
            // cell stays empty.
            Assert.Equal("<tr><td>4</td><td>9</td><td>2</td><td>0</td><td>STRING</td><td>32767</td><td style='color:#A31515;'>\"a&lt;b\"</td><td></td></tr>" + Environment.NewLine, s.ToHtml());
            Assert.Contains("<td>↩</td>", new Token(TokenType.LINE, "\r\n").ToHtml());
            Assert.Equal("<font style='color:#0000FF;'>if</font>", new Token(TokenType.KEYWORD, "if").ToBlockHtml());
            Assert.Equal("<font style='color:#000099;text-decoration:underline;'>n</font><sup>VAR</sup>", new Token(TokenType.VAR, "n").ToBlockHtml());
            // In block rendering a line break becomes a "<br>" tag rather than the "↩" cell used
            // by ToHtml.
            Assert.Equal("<br>", new Token(TokenType.LINE, "\r\n").ToBlockHtml());
        }
    }
}
