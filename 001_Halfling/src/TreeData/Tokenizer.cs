/*
 * Splits a text stream into tokens for tree data by wrapping the general Parsing tokenizer with
 * one state machine. The machine is built once in the static constructor and shared by every
 * instance. Its rules sort characters into word characters, whitespace, slashes, asterisks,
 * quotes, backslashes, newlines and '@'. Read converts each parsing token into this namespace's
 * Token through a string cast plus its position, and ReadAll repeats Read until end of file.
 */
using System.Collections.Generic;
using System.IO;

using Halfling.Parsing;
using Halfling.Collections;

namespace Halfling.TreeData
{
	public class Tokenizer
	{
		/// <summary>
		/// Static and assigned once by the static constructor, which runs before any instance is
		/// created.
		/// </summary>
		static TokenizerFSM fsm;
		
		Parsing.Tokenizer tok;
		
		static Tokenizer()
		{
			// Every rule casts the raw input to char before testing it.
			TransitionRule rWhitespace =  //white space: delimiter
				input => { char c = (char)input; return c == ' ' || c == '\n' || c == '\r' || c == '\t'; };
			// Only ASCII letters, digits and underscore match; accented letters, '-' and '.' do
			// not.
			TransitionRule rPrintable =  //alphanumeric characters: data
				input => { char c = (char)input; return (c>='a' && c<='z') || (c>='A' && c<='Z') || (c>='0' && c<='9') || c=='_'; };
			TransitionRule rDivBegin = input => (char)input == '/'; //div beginning: /
			TransitionRule rEscape = input => (char)input=='\\'; //escape character: \
			TransitionRule rCommentBlock = input => (char)input=='*'; //block comment: /*
			// A newline also matches rWhitespace, so which rule applies depends on the transition
			// list of the current entry.
			TransitionRule rNewLine = input => (char)input=='\n'; //div start/end and new line characters: \n
			TransitionRule rDblQuote = input => (char)input=='"';  //double quotes: "
			TransitionRule rAlias = input => (char)input=='@'; //alias character: @

			fsm = new TokenizerFSM(
				new State[]
				{
					new State(Task.Add, 2,-1, new Transition[] {
						new Transition(rPrintable, 1),
						new Transition(rWhitespace, 3),
						new Transition(rDivBegin, 6),
						new Transition(rDblQuote, 10),
						new Transition(rAlias, 13),
					}),
					new State(Task.Add,-1,-1, new Transition[] {
						new Transition(rPrintable, 1)
					}),
					new State(Task.Add,-1,-1),
					new State(Task.Add,-1,-1, new Transition[] {
						new Transition(rWhitespace, 3),
						new Transition(rDivBegin, 4)
					}),
					new State(Task.Add, 5, 5, new Transition[] {
						new Transition(rDivBegin, 7),
						new Transition(rCommentBlock, 8)
					}),
					new State(Task.Back,-1,-1),
					new State(Task.Add,-1,-1, new Transition[] {
						new Transition(rDivBegin, 7),
						new Transition(rCommentBlock, 8)
					}),
					new State(Task.Add, 7,-1, new Transition[] {
						new Transition(rNewLine, 3)
					}),
					new State(Task.Add, 8,-1, new Transition[] {
						new Transition(rCommentBlock, 9)
					}),
					new State(Task.Add, 8,-1, new Transition[] {
						new Transition(rDivBegin, 3),
						new Transition(rCommentBlock, 9)
					}),
					new State(Task.Add, 10,-2, new Transition[] {
						new Transition(rDblQuote, 11),
						new Transition(rEscape,12),
						new Transition(rNewLine,-2)
					}),
					new State(Task.Add,-1,-1),
					new State(Task.Add, 10,-2, new Transition[] {
						new Transition(rNewLine, -2)
					}),
					new State(Task.Add,-1,-1, new Transition[] {
						new Transition(rDblQuote, 14)
					}),
					new State(Task.Add,14,-2, new Transition[] {
						new Transition(rDblQuote, 13)
					})
				}
			);
		}
		
		internal Tokenizer(StreamReader stream)
		{
			tok = new Halfling.Parsing.Tokenizer(stream, fsm);
		}
		/// <summary>
		/// Like the other constructor, but tokenizing resumes from the given Position.
		/// </summary>
		internal Tokenizer(StreamReader stream, Position pos)
		{
			tok = new Halfling.Parsing.Tokenizer(stream, pos, fsm);
		}

		public Token Read()
		{
			Halfling.Parsing.Token token = tok.Read();
			// Keeps only the text, through the explicit string cast, and the position of the
			// parsing token.
			return new Token((string)token, token.Position);
		}
		
		public Token[] ReadAll()
		{
			List<Token> toks = new List<Token>();
			Token token;
			// Stops at the first end-of-file token and does not add it, so empty input gives an
			// empty array.
			while (!(token = Read()).IsEndOfFile)
				toks.Add(token);
			return toks.ToArray();
		}
		
		public StreamReader Stream
		{
			// Returns the reader held by the wrapped tokenizer.
			get { return tok.Stream; }
		}
	}
}
