/*
 * Walks the source text one character at a time, looking up to three characters ahead, and appends
 * classified tokens to one shared list. Scan picks a helper scanner from the current character,
 * and that helper consumes its whole construct by moving the shared position forward through a ref
 * index. Letters, digits and runs of spaces collect in a word buffer, and each branch flushes that
 * buffer as a token before it emits its own. Interpolated strings are split into literal pieces
 * and braces, and the expression text inside the braces is scanned again by a fresh parser. When
 * the loop ends, every token is numbered and linked to its neighbours, and any exception raised
 * while scanning is rethrown as one message about incomplete code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Legal.Compiler
{
	/// <summary>
	/// 词法分析器（源代码词法分析器）
	/// </summary>
	public class TokenParser
	{
		/// <summary>
		/// Holds the output of the current Scan call; every helper appends here, and Scan replaces
		/// the list at the start of each call, so tokens from an earlier call are never mixed in.
		/// </summary>
		private List<Token> Tokens { get; set; } = new List<Token>();
		private string Content { get; set; } = "";
		/// <summary>
		/// These character sets are tested with string.Contains on one-character strings. Numbers
		/// also holds "_", so an underscore that starts a word is offered to __scan_digital first.
		/// </summary>
		static private String Letters { get; } = "_abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		static private String Numbers { get; } = "_0123456789";
		/// <summary>
		/// Holds the characters that may continue a number once it has started: signs, the dot, hex
		/// digits, the x of a hex prefix and suffix letters such as u, l and m. For example,
		/// "0x1Fu" is collected in full.
		/// </summary>
		static private String DigitalAlphas { get; } = "_-+0123456789.abcdefABCDEFxXmMuUlL";
		/// <summary>
		/// Is passed to every X check; nested scans of interpolation holes use the default value.
		/// </summary>
		private LANGUAGE_NAME Language { get; set; } = LANGUAGE_NAME.CSHARP;

		private Token __last_token()
		{
			// When the list is empty, returns a new empty Token so that callers can read it
			// without checking the count first.
			if (this.Tokens.Count <= 0)
			{
				return new Token();
			}
			else
			{
				return this.Tokens[this.Tokens.Count - 1];
			}
		}

		public List<Token> Scan(string content, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP, bool arrange = false)
		{
			this.Tokens = new List<Token>();
			this.Content = content;
			this.Language = language;

			int position = 0;
			Int32 line = 0;
			Int32 col = 0;
			// Is the pending word buffer: either identifier or number characters, or a run of
			// whitespace that becomes one SPACE token when it is flushed.
			string alpha = "";

			while (position < this.Content.Length)
			{
				try
				{
					string s1 = this.Content.Substring(position, 1);
					// When fewer than two (for s2) or three (for s3) characters remain, the
					// look-ahead falls back to the shorter string, so tests such as s2 == "//"
					// just fail there instead of throwing.
					string s2 = position < this.Content.Length - 1 ? this.Content.Substring(position, 2) : s1;
					string s3 = position < this.Content.Length - 2 ? this.Content.Substring(position, 3) : s2;

					// 新节点：空白
					if (s1 == "\a" || s1 == "\b" || s1 == "\f" || s1 == "\v")
					{
						// These control characters are skipped with no token, and the word buffer
						// is not flushed. A tab is white space like a blank and is read below.
						position++;
						col++;
						continue;
					}

					// 新节点：换行
					if (s1 == "\r")
					{
						// A lone \r emits a LINE token. In a \r\n pair the \r is only skipped, and
						// the following \n emits the token, so each CRLF yields one LINE.
						if (s2 != "\r\n")
						{
							__scan_dump_buf(ref alpha);
							// The LINE token text is always "\r\n", whichever line ending the
							// source used.
							__scan_new_node("\r\n", TokenType.LINE);
							line++;
						}

						position++;
						col = 0;
						continue;
					}

					// 新节点：换行
					if (s1 == "\n")
					{
						__scan_dump_buf(ref alpha);
						__scan_new_node("\r\n", TokenType.LINE);
						position++;
						line++;
						col = 0;
						continue;
					}

					// 新节点：指令
					if (s1 == "#")
					{
						__scan_dump_buf(ref alpha);
						// The directive runs up to the line break and stops before it, so the
						// break still produces its own LINE token on the next pass.
						__scan_pragma(s1, ref position, ref alpha);
						col = 0;
						continue;
					}

					// 新节点：注释或者运算符
					if (s1 == "/")
					{
						__scan_dump_buf(ref alpha);
						// Python has no slash comments: there "//" divides.
						if ((s2 == "/*" || s2 == "//" || s3 == "///") && this.Language != LANGUAGE_NAME.PYTHON)
						{
							__scan_comment(s1, ref position, ref alpha);
						}
						else if (s2 == "/=")
						{
							// 这是运算符，不是正则表达式
							__scan_new_node(s2, TokenType.OPERATOR);
							position += 2;
							col += 2;
						}
						else
						{
							// A slash after a name, a number or a closing bracket divides. Any
							// other slash is tried first as a /.../ literal. __scan_regex restores
							// position and returns false when no second slash comes before a line
							// break or ";", and only then is the slash emitted as an operator; for
							// example, "a / b / c;" gives two operators.
							if (__scan_after_operand() || __scan_regex(s1, ref position, ref col) == false)
							{
								__scan_new_node(s1, TokenType.OPERATOR);
								position += 1;
								col += 1;
							}
						}
						continue;
					}

					// 新节点；字符串
					if (s1 == "\"" || s1 == "@" || s1 == "$")
					{
						__scan_dump_buf(ref alpha);
						// Three quotes open a raw string, whose delimiter __scan_original_string
						// extends to cover any further quotes.
						if (s2 == "\"\"" && s3 == "\"\"\"")
						{
							__scan_original_string(s3, ref position);
							line++;
							col = 0;
						}
						else if (s2 == "@\"")
						{
							__scan_literal_string(ref position);
							col += Tokens.Last().Buffer.Length;
						}
						else if (s2 == "$\"" || s3 == "@$\"" || s3 == "$@\"")
						{
							//$"abc" 字符串插值
							__scan_insert_string(ref position);
							col += Tokens.Last().Buffer.Length;
						}
						else if (s1 == "\"")
						{
							__scan_basic_string(ref position);
							col += Tokens.Last().Buffer.Length;
						}
						else
						{
							// A lone @ or $ that is not followed by a string joins the word
							// buffer, so "@class" stays one word.
							alpha += s1;
							position += 1;
							col += 1;
						}
						continue;
					}

					// 新节点；单引号
					if (s1 == "'")
					{
						// Three single quotes are treated like a raw string; anything else is a
						// character literal.
						if (s3 == "'''")
						{
							__scan_dump_buf(ref alpha);
							__scan_original_string(s3, ref position);
							line++;
							col = 0;
						}
						else
						{
							__scan_dump_buf(ref alpha);
							__scan_char(ref position);
							col += Tokens.Last().Buffer.Length;
						}
						continue;
					}

					// 新节点；反引号
					if (s1 == "`")
					{
						// A backtick string runs to the next backtick.
						__scan_dump_buf(ref alpha);
						__scan_original_string(s1, ref position);
						line++;
						col = 0;
						continue;
					}

					// alpha 装填
					if (s1.Trim().Length == 0)
					{

						// 单词界定：一旦遇到空格则将 alpha 创建新节点
						if (alpha.Trim().Length > 0)
						{
							__scan_dump_buf(ref alpha);
						}

						// 空格：起始符
						alpha += s1;

						// 空格：规整位置
						if (col > 0)
						{
							col += 1;
						}

						// 空格：源码指针移动
						position += 1;

						continue;
					}

					// 单词界定：遇到特殊字符则创建新节点
					if (Letters.Contains(s1) || Numbers.Contains(s1) || X.IsChinese(s1))
					{
						// 指令不独立成为单词
						if (alpha.Length > 0 && alpha.Trim().Length == 0)
						{
							__scan_dump_buf(ref alpha);
						}

						// 检查是否为数字起始，然后调用没个语言的词库检查数字
						if (Numbers.Contains(s1) && alpha.Length == 0 && __scan_digital(s1, ref position) == true)
						{
							continue;
						}

						alpha += s1;
						col++;
						position++;
						continue;
					}

					// 将当前Alpha缓冲清空，因为不是纯粹的单词缓冲
					__scan_dump_buf(ref alpha);

					// 新节点：数字
					// After a name, a number or a closing bracket a sign is a binary operator, so
					// "i-1" keeps its minus.
					if (!__scan_after_operand() && __scan_digital(s1, ref position))
					{
						col += Tokens.Last().Buffer.Length;
						continue;
					}

					// 新节点：运算符
					__scan_operator_symbol(s1, s2, s3, ref position);
					col += Tokens.Last().Buffer.Length;

				}
				catch (System.Exception)
				{
					// Any exception from a helper, for example Substring reading past the end of
					// an unterminated construct, is replaced by this one message, and the original
					// exception is not kept.
					throw new Exception("\n出错了，不是我的错哦。\n" + "因为代码不完整！夹生饭哪！\n请用顺利通过编译器的代码来生成流程图。");
				}

			}

			// 尾巴
			if (alpha.Length > 0)
			{
				__scan_dump_buf(ref alpha);
			}

			// 连接各结点
			__scan_build_tokens_link();

			return this.Tokens;
		}

		/// <summary>
		/// 新节点：兼容编译指令 #if #endif
		/// </summary>
		/// <param name="s"></param>
		/// <param name="i"></param>
		/// <param name="buf"></param>
		private void __scan_pragma(string s, ref int i, ref string buf)
		{
			buf = __scan_to_line_end(ref i);
			__scan_new_node(buf, TokenType.PRAGMA);
			buf = "";
		}

		/// <summary>
		/// 新节点：添加注释
		/// </summary>
		/// <param name="s"></param>
		/// <param name="i"></param>
		/// <param name="buf"></param>
		private void __scan_comment(string s, ref int i, ref string buf)
		{
			//
			//  单行注释：// 此处到末
			//
			if ((i < this.Content.Length - 1 && this.Content.Substring(i, 2) == "//") || (i < this.Content.Length - 3 && this.Content.Substring(i, 3) == "///"))
			{
				// A line comment includes its slashes and stops before the line break.
				buf = __scan_to_line_end(ref i);
				__scan_new_node(buf, TokenType.COMMENT);
				buf = "";
				return;
			}

			//
			//  块注释：/* 此处到尾 */
			//
			if (i < this.Content.Length - 2 && this.Content.Substring(i, 2) == "/*")
			{
				buf = "/*";
				i += 2;
				s = this.Content.Substring(i, 1);
				var count = 1;
				while (i < this.Content.Length - 1)
				{
					// 检查块注释内的块注释
					if (this.Content.Substring(i, 2) == "/*")
					{
						buf += "/*";
						i += 2;
						count++;
						s = i < this.Content.Length ? this.Content.Substring(i, 1) : "";
						continue;
					}

					// 块注释结尾
					if (this.Content.Substring(i, 2) == "*/")
					{
						count--;
						i += 2;
						buf += "*/";
						// The closing marker may be the last two characters of the file.
						s = i < this.Content.Length ? this.Content.Substring(i, 1) : "";

						// 不是结尾则继续
						if (count > 0)
						{
							continue;
						}

						// 是结尾则输出
						break;

					}

					// 偏移操作
					buf += s;
					i += 1;
					s = this.Content.Substring(i, 1);

				}
				__scan_new_node(buf, TokenType.COMMENT);
				buf = "";
				return;
			}

			//
			//  运算符：/=
			//
			if (i < this.Content.Length - 2 && this.Content.Substring(i, 2) == "/=")
			{
				__scan_new_node("/=", TokenType.OPERATOR);
				i += 2;
				return;
			}

			__scan_new_node(s, TokenType.OPERATOR);
			i += 1;
		}

		/// <summary>
		/// Collects text from the opening character through the first "]" into one ATTRIBUTE token;
		/// if no "]" follows, nothing is emitted and i ends at Content.Length.
		/// </summary>
		private void __scan_attribute(string s, ref int i, ref string buf)
		{
			i += 1;
			buf = s;
			while (i < this.Content.Length)
			{
				s = this.Content.Substring(i, 1);
				if (s == "]")
				{
					buf += s;
					__scan_new_node(buf, TokenType.ATTRIBUTE);
					i += 1;
					buf = "";
					break;
				}
				else
				{
					buf += s;
					i += 1;
				}
			}
		}

		/// <summary>
		///     新节点：数字（代替不同语音的数字正则表达式匹配）
		/// 		- 10
		/// 		- -10
		/// 		- +10
		/// 		- 1.2
		/// 		- 3.40
		/// </summary>
		/// <param name="s"></param>
		/// <param name="i"></param>
		/// <returns></returns>
		private bool __scan_digital(string s, ref int i)
		{
			// Example: at "3.40;" buf grows to "3.40" and stops at ";". If X.IsNumber accepts buf,
			// a DIGITAL token is emitted and i jumps to j; otherwise i is left unchanged and false
			// is returned.
			if (s == "-" || s == "+" || s == "." || Numbers.Contains(s))
			{
				var buf = s;
				var j = i + 1;
				for (; j < this.Content.Length; j += 1)
				{
					s = this.Content.Substring(j, 1);
					if (DigitalAlphas.Contains(s))
					{
						buf += s;
					}
					else
					{
						break;
					}
				}
				if (X.IsNumber(buf))
				{
					__scan_new_node(buf, TokenType.DIGITAL);
					i = j;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 新节点：尝试创建操作符合组合操作符
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <param name="s3"></param>
		/// <param name="i"></param>
		private void __scan_operator_symbol(string s1, string s2, string s3, ref int i)
		{
			// Tries the longest match first: three characters, then two, then one. The length
			// checks are needed because s2 and s3 may have fallen back to shorter strings near the
			// end.
			if (s3.Length == 3 && X.IsOperator(s3, this.Language))
			{
				__scan_new_node(s3, TokenType.OPERATOR);
				i += 3;
				return;
			}

			if (s2.Length == 2 && X.IsOperator(s2, this.Language))
			{
				// ">>" is emitted as two separate ">" tokens.
				if (s2 == ">>")
				{
					__scan_new_node(">", TokenType.OPERATOR);
					i += 1;
					__scan_new_node(">", TokenType.OPERATOR);
					i += 1;
					return;
				}
				// Any other two-character operator that starts with ">", such as ">=", emits only
				// ">"; the rest is scanned on the next pass.
				if (s1 == ">")
				{
					__scan_new_node(s1, TokenType.OPERATOR);
					i += 1;
					return;
				}
				__scan_new_node(s2, TokenType.OPERATOR);
				i += 2;
				return;
			}

			if (X.IsOperator(s1, this.Language))
			{
				var type = TokenType.OPERATOR;
				if (s1 == ">")
				{
					__scan_new_node(s1, TokenType.OPERATOR);
					i += 1;
					return;
				}

				if (s1 == "<")
				{
					__scan_new_node(s1, TokenType.OPERATOR);
					i += 1;
					return;
				}

				__scan_new_node(s1, type);
				i += 1;
				return;
			}
			else
			{
				// A character that X.IsOperator rejects becomes a one-character SYMBOL.
				var type = TokenType.SYMBOL;
				__scan_new_node(s1, type);
				i += 1;
				return;
			}
		}

		/// <summary>
		/// True when the last token that is not a blank is a name, a number or a closing bracket,
		/// so that a slash or a sign after it is a binary operator.
		/// </summary>
		private bool __scan_after_operand()
		{
			for (int j = this.Tokens.Count - 1; j >= 0; j--)
			{
				Token t = this.Tokens[j];
				if (t.Type != TokenType.SPACE)
				{
					return t.Type == TokenType.ALPHA || t.Type == TokenType.DIGITAL || t.Buffer == ")" || t.Buffer == "]";
				}
			}
			return false;
		}

		/// <summary>
		/// Sets Id to the list index and links each token both ways; the first token's Last and the
		/// final token's Next are null.
		/// </summary>
		private void __scan_build_tokens_link()
		{
			int index = 0;
			foreach (var t in this.Tokens)
			{
				t.Id = index;
				t.Last = (index == 0) ? null : this.Tokens[index - 1];
				t.Next = (index == this.Tokens.Count - 1) ? null : this.Tokens[index + 1];
				index += 1;
			}
		}

		/// <summary>
		/// Walks back from the newest token. It returns null at the first parenthesis, brace, ";"
		/// or "=", and turns the first operator "&lt;" it meets into a SYMBOL and returns that
		/// token.
		/// </summary>
		private Token __scan_find_left_bracket(string buf = ">")
		{
			// 往回查找
			for (int j = this.Tokens.Count - 1; j >= 0; j -= 1)
			{
				var last = this.Tokens[j];

				// 中断条件：
				if (last.Buffer == "(" || last.Buffer == ")")
				{
					return null;
				}
				if (last.Buffer == "{" || last.Buffer == "}")
				{
					return null;
				}
				if (last.Buffer == ";")
				{
					return null;
				}
				if (last.Buffer == "=")
				{
					return null;
				}

				// 改造节点
				if (buf == ">" && last.Buffer == "<" && last.Type == TokenType.OPERATOR)
				{
					last.Type = TokenType.SYMBOL;
					return last;
				}
			}
			return null;
		}

		/// <summary>
		/// Stops before \r, \n or \r\n, leaving the break for Scan; i ends at the break or at
		/// Content.Length.
		/// </summary>
		private string __scan_to_line_end(ref int i)
		{
			var buf = "";
			while (i < this.Content.Length)
			{
				var s = this.Content.Substring(i, 1);
				var s2 = i < this.Content.Length - 1 ? this.Content.Substring(i, 2) : s;
				if (s2 == "\r\n")
				{
					break;
				}
				if (s == "\r" || s == "\n")
				{
					break;
				}
				buf += s;
				i += 1;
			}
			return buf;
		}

		private void __scan_dump_buf(ref string alpha)
		{
			if (alpha.Length > 0)
			{
				// Later tests override earlier ones, so a word that X.IsDatatype accepts ends as
				// DATATYPE even when X.IsKeyword also accepts it.
				TokenType type = alpha.StartsWith("\"") ? TokenType.STRING : TokenType.ALPHA;	// 字符串：可能是未闭合字符串
				if (alpha[0] >= '0' && alpha[0] <= '9')
				{
					type = TokenType.DIGITAL;                                           //  数字单词
				}
				if (alpha.Trim().Length == 0)
				{
					type = TokenType.SPACE;
				}
				if (X.IsKeyword(alpha, this.Language))
				{
					type = TokenType.KEYWORD;       // 确认 KEYWORD
				}
				if (X.IsDatatype(alpha, this.Language))
				{
					type = TokenType.DATATYPE;      // 确认 DATATYPE
				}
				this.Tokens.Add(new Token(type, alpha));
				alpha = "";
			}
		}

		/// <summary>
		/// 新节点：对新节点进行分类归档
		/// </summary>
		/// <param name="buf"></param>
		/// <param name="type"></param>
		private void __scan_new_node(string buf, TokenType type)
		{
			// Empty buffers of string types are dropped; tokens of every other type are always
			// added.
			if (type == TokenType.STRING || type == TokenType.ORIGINAL_STRING || type == TokenType.LITERAL_STRING)
			{
				if (buf.Length == 0)
				{
					return;
				}
			}
			this.Tokens.Add(new Token(type, buf));
		}

		/// <summary>
		/// A backslash copies two characters, so in "'\''" the escaped quote does not end the
		/// literal. i ends one past the closing quote.
		/// </summary>
		private void __scan_char(ref int i)
		{
			var buf = "'";
			i += 1;
			while (i < this.Content.Length - 1)
			{
				var s = this.Content.Substring(i, 1);
				var s2 = this.Content.Substring(i, 2);

				if (s == "\\")
				{
					// 转义符
					buf += s2;
					i += 2;
				}
				else if (s == "'")
				{
					// 结束符
					buf += s;
					break;
				}
				else
				{
					buf += s;
					i += 1;
				}
			}
			__scan_new_node(buf, TokenType.CHAR);
			i += 1;
		}

		static private String SInsertBegin { get; } = "";
		static private String SInsertEnd { get; } = "";

		/// 将带有 {插值} 的字符串解为：
		/// {type=string, buf="$\"Hello World {"}
		/// {type=string, buf="序号 = {"}
		/// {type=symbol, buf="{"}
		/// {type=variant, buf="i + 10"}
		/// {type=symbol, buf="}"}
		/// {type=string, buf="} 号用户\" "}
		/// {type=string, buf="号您好！ \" "}
		/// # 去掉 {foo.index()} 函数中的 () 括号
		/// {type=string, buf="} 号至\"号用户\" "}
		/// {type=string, buf="号您好！ \" "}
		/// {type=symbol, buf="{"}
		/// {type=variant, buf="foo.index()"}
		/// {type=symbol, buf="}"}
		/// {type=string, buf="} 号至\"号用户\" "}
		/// {type=string, buf="号您好！ \" "}
		/// {type=symbol, buf="{"}
		/// {type=variant, buf="bar.foo.index"}
		/// {type=symbol, buf="}"}
		/// {type=string, buf="}\";"}
		/// <param name="i"></param>
		/// <param name="is_insert_string"></param>
		/// <returns></returns>
		private List<Token> __insert_string_token_split(ref Int32 i, out Boolean is_insert_string)
		{
			// The stack tracks nesting: each string opener is pushed, "{" is pushed inside $
			// strings, "}" pops it, and a closing quote pops its opener. For $"a{x}b" the pieces
			// are "$\"a", "{", "x", "}" and "b\"".
			var list = new List<Token>();
			var stack_insert_bracket = new Stack<String>();
			string s1 = this.Content.Substring(i, 1);
			string s2 = i < this.Content.Length - 2 ? this.Content.Substring(i, 2) : s1;
			string s3 = i < this.Content.Length - 3 ? this.Content.Substring(i, 3) : s2;
			var buf = "";

			// t - buf.Length is where the buffered text began; for example, five characters
			// buffered when i is 12 began at index 7.
			void tail(int t)
			{
				if (buf.Length > 0)
				{
					list.Add(new Token(t - buf.Length, buf));
				}
				buf = "";
			}

			is_insert_string = false;
			if (s3 == "$@\"" || s3 == "@$\"")
			{
				stack_insert_bracket.Push(s3);
				buf = s3;
				is_insert_string = true;
				i += 3;
			}
			else if (s2 == "$\"")
			{
				stack_insert_bracket.Push(s2);
				buf = s2;
				is_insert_string = true;
				i += 2;
			}
			else if (s2 == "@\"")
			{
				stack_insert_bracket.Push(s2);
				buf = s2;
				i += 2;
			}
			else if (s1 == "\"")
			{
				stack_insert_bracket.Push(s1);
				buf = s1;
				i += 1;
			}
			else
			{
				throw new Exception("error in fit_string_tokens 1");
			}

			while (i < this.Content.Length)
			{
				string q1 = this.Content.Substring(i, 1);
				string q2 = i < this.Content.Length - 2 ? this.Content.Substring(i, 2) : q1;
				string q3 = i < this.Content.Length - 3 ? this.Content.Substring(i, 3) : q2;

				// An interpolated string that opens inside a hole is split by a recursive call,
				// which advances i past its closing quote.
				if (q3 == "$@\"" || q3 == "@$\"")
				{
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek() == "{")
					{
						tail(i);
						var list_2 = __insert_string_token_split(ref i, out var _);
						list.AddRange(list_2);
						continue;
					}
					buf += q3;
					i += 3;
				}
				else if (q2 == "$\"")
				{
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek() == "{")
					{
						tail(i);
						var list_2 = __insert_string_token_split(ref i, out var _);
						list.AddRange(list_2);
						continue;
					}
					buf += q2;
					i += 2;
				}
				else if (q2 == "@\"")
				{
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek() == "{")
					{
						tail(i);
						stack_insert_bracket.Push(q2);
						buf = q2;
						i += 2;
					}
					else
					{
						buf += q2;
						i += 2;
					}
				}
				else if (q2 == "\"\"")
				{
					// A doubled quote is an escaped quote only inside a verbatim opener; anywhere
					// else it throws, and Scan then reports incomplete code.
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek().Contains("@"))
					{
						buf += q2;
						i += 2;
					}
					else
					{
						throw new Exception("error in fit_string_tokens 5");
					}
				}
				else if (q1 == "\\")
				{
					// Inside a verbatim string the backslash is literal. Elsewhere, a listed
					// escape pair is copied whole, so an escaped quote cannot close the string.
					if (stack_insert_bracket.Count > 0)
					{
						if (stack_insert_bracket.Peek().Contains("@"))
						{
							buf += q1;
							i += 1;
						}
						else if (q2 == "\\\a" || q2 == "\\\b" || q2 == "\\\f" || q2 == "\\\t" || q2 == "\\\v" || q2 == "\\\r" || q2 == "\\\n" || q2 == "\\\\" || q2 == "\\\"")
						{
							buf += q2;
							i += 2;
						}
						else
						{
							buf += q1;
							i += 1;
						}
					}
					else if (q2 == "\\\a" || q2 == "\\\b" || q2 == "\\\f" || q2 == "\\\t" || q2 == "\\\v" || q2 == "\\\r" || q2 == "\\\n" || q2 == "\\\\" || q2 == "\\\"")
					{
						buf += q2;
						i += 2;
					}
					else
					{
						buf += q1;
						i += 1;
					}
				}
				else if (q2 == "\\\"")
				{
					if (stack_insert_bracket.Count > 0 && !stack_insert_bracket.Peek().Contains("@"))
					{
						buf += q2;
						i += 2;
					}
					else
					{
						buf += q1;
						i += 1;
					}
				}
				else if (q2 == "{{" || q2 == "}}")
				{
					// Doubled braces are literal brace text, not holes.
					buf += q2;
					i += 2;
				}
				else if (q1 == "{")
				{
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek().Contains("$"))
					{
						stack_insert_bracket.Push(q1);
						tail(i);
						list.Add(new Token(i, q1));
						buf = "";
						i += 1;
					}
					else
					{
						buf += q1;
						i += 1;
					}
				}
				else if (q1 == "}")
				{
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek() == "{")
					{
						stack_insert_bracket.Pop();
						tail(i);
						list.Add(new Token(i, q1));
						buf = "";
						i += 1;
					}
					else
					{
						buf += q1;
						i += 1;
					}
				}
				else if (q1 == "\"")
				{
					// A quote pops the stack only when the top entry is a string opener; inside a
					// hole it is kept as part of the expression text.
					buf += q1;
					if (stack_insert_bracket.Count > 0 && stack_insert_bracket.Peek().Contains("\""))
					{
						stack_insert_bracket.Pop();
					}
					if (stack_insert_bracket.Count == 0)
					{
						tail(i);
						i += 1;
						list.Sort(
							delegate (Token a, Token b)
							{
								return Comparer<Int32>.Default.Compare(a.Position, b.Position);
							}
						);
						// The list is returned sorted by Position once the outermost string
						// closes.
						return list;
					}
					else
					{
						i += 1;
					}
				}
				else
				{
					buf += q1;
					i += 1;
				}

			}
			list.Sort(
				delegate (Token a, Token b)
				{
					return Comparer<Int32>.Default.Compare(a.Position, b.Position);
				}
			);
			return list;
		}

		private void __scan_insert_string(ref int i)
		{
			List<Token> list = __insert_string_token_split(ref i, out bool is_insert_string);
			var longbracket = 0;
			Token first = null;
			if (is_insert_string)
			{
				// The begin marker always carries the text "$@\"", whichever prefix the source
				// used.
				__scan_new_node("$@\"", TokenType.STRING_INSERT_BEGIN);
				first = this.__last_token();
			}

			for (var index = 0; index < list.Count; index++)
			{
				var t = list[index];
				// Pieces that contain a quote are string parts, and an "@" makes them
				// LITERAL_STRING; longbracket counts the open holes.
				if (t.Buffer.Contains("\""))
				{
					t.Type = TokenType.STRING;
					if (t.Buffer.Contains("@"))
					{
						t.Type = TokenType.LITERAL_STRING;
					}
					Tokens.Add(t);
				}
				else if (t.Buffer == "{")
				{
					t.Type = TokenType.SYMBOL;
					Tokens.Add(t);
					longbracket += 1;
				}
				else if (t.Buffer == "}")
				{
					t.Type = TokenType.SYMBOL;
					Tokens.Add(t);
					longbracket -= 1;
				}
				else if (longbracket > 0)
				{
					// Hole text is scanned by a fresh parser with the default language, and its
					// tokens are spliced in at this point.
					var TP = new TokenParser(); // 递归调用
					var list2 = TP.Scan(t.Buffer);
					Tokens.AddRange(list2);
				}
				else
				{
					t.Type = TokenType.ALPHA;
					// Text outside holes that follows a "}" is string content, for example " y "
					// in $"{x} y {z}".
					if (this.Tokens.Last().Buffer == "}")
					{
						t.Type = TokenType.STRING;
					}
					Tokens.Add(t);
				}
			}

			if (is_insert_string)
			{
				__scan_new_node("\";", TokenType.STRING_INSERT_END);
				var end = this.__last_token();
				// The begin and end markers are paired both ways through Brother.
				first.Brother = end;
				end.Brother = first;
			}
		}

		private Boolean __scan_regex(string s1, ref int i, ref int col)
		{
			var idx_save = i;
			var hit = false;

			var buf = new StringBuilder();

			buf.Append(s1);
			i += 1;

			// 两个引号之间是否含有 \r, \n, ;
			// 含有则证实不是 Regex
			while (i < this.Content.Length - 1)
			{
				var s = this.Content.Substring(i, 1);

				buf.Append(s);
				i += 1;
				if (s == s1)
				{
					hit = true;
					break;
				}
				if (s == "\r" || s == "\n" || s == ";")
				{
					break;
				}
			}

			// 正则表达式中可以添加标志选项
			if (hit)
			{
				var s = this.Content.Substring(i, 1);
				// Only one of the flags i, g or m is appended after the closing slash.
				if (s == "i" || s == "g" || s == "m")
				{
					buf.Append(s);
					i += 1;
				}

				__scan_new_node(buf.ToString(), TokenType.STRING);
				col += buf.Length;
				return true;
			}

			// 规整地址
			i = idx_save;
			return false;
		}

		private void __scan_basic_string(ref int i)
		{
			var buf = new StringBuilder();
			buf.Append("\"");
			i += 1;

			// 查找断字符串 ||= 换行
			while (i < this.Content.Length - 1)
			{
				var s = this.Content.Substring(i, 1);
				var s2 = this.Content.Substring(i, 2);

				// 转义：\\ 
				if (s == "\\")
				{
					buf.Append(s2);
					i += 2;
					continue;
				}

				// 字符串结尾
				if (s == "\"" || s == "\r" || s == "\n")
				{
					break;
				}

				// 偏移
				buf.Append(s);
				i += 1;
			}

			// The closing quote is appended by the code rather than copied from the source, and i
			// then steps one past the character that stopped the loop.
			buf.Append("\"");
			i += 1;
			__scan_new_node(buf.ToString(), TokenType.STRING);
		}

		private void __scan_literal_string(ref int i)
		{
			var buf = new StringBuilder();
			buf.Append("@\"");
			i += 2;

			// 查找断字符串
			while (i < this.Content.Length - 1)
			{
				var s = this.Content.Substring(i, 1);
				var s2 = this.Content.Substring(i, 2);

				// 转义："" 
				if (s2 == "\"\"")
				{
					buf.Append(s2);
					i += 2;
					continue;
				}

				// 字符串结尾
				if (s == "\"")
				{
					break;
				}

				// 偏移
				buf.Append(s);
				i += 1;
			}

			buf.Append("\"");
			i += 1;
			__scan_new_node(buf.ToString(), TokenType.LITERAL_STRING);
		}

		private void __scan_original_string(string s3, ref int i)
		{
			int save_point = i;
			i += s3.Length;
			var s3_len = s3.Length;

			// 反引号 \" 字符串
			if (s3 == "\"\"\"")
			{
				// Extra quotes lengthen the delimiter, so a string opened by four quotes closes
				// only at four quotes.
				while (this.Content.Substring(i, 1) == "\"")
				{
					s3 += "\"";
					s3_len += 1;
					i += 1;
				}
			}

			var alpha = new StringBuilder();
			var hit = false;
			alpha.Append(s3);

			// 查找断字符串 ||= 换行
			while (i < this.Content.Length - (s3_len - 1))
			{
				var s = this.Content.Substring(i, 1);

				// 字符串结尾
				if (this.Content.Substring(i, s3_len) == s3)
				{
					alpha.Append(s3);
					hit = true;
					break;
				}
				alpha.Append(s);
				i += 1;
			}

			if (hit)
			{
				__scan_new_node(alpha.ToString(), TokenType.ORIGINAL_STRING);
				i += s3_len;
			}
			else
			{
				// With no closing delimiter, only the opening delimiter is emitted, as a STRING,
				// and scanning resumes right after it.
				__scan_new_node(s3, TokenType.STRING);
				i = save_point + s3.Length;
			}
		}
	}
}
