// Stands in for the C# CUP parser runtime (TUVienna.CS_CUP.Runtime) under the generated parsers
// CriteriaParser and parser: decoding of their packed tables and the table-driven LR driver.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TUVienna.CS_CUP.Runtime
{
	/// <summary>
	/// Supplies the tokens a parser reads; it keeps returning the EOF symbol at the end of input.
	/// </summary>
	public interface Scanner
	{
		Symbol next_token();
	}

	/// <summary>
	/// A terminal or nonterminal on the parse stack: its symbol number, source span and value,
	/// plus the parser state it was pushed with.
	/// </summary>
	public class Symbol
	{
		public int sym;
		public int parse_state;
		public int left, right;
		public object value;

		public Symbol(int id, int l, int r, object o)
		{
			sym = id;
			left = l;
			right = r;
			value = o;
		}
	}

	/// <summary>
	/// Copy of a parse stack that the actions index from the bottom (0) to the top (Count - 1),
	/// so elementAt(top - n) is the entry n places below the top.
	/// </summary>
	public class mStack : Stack
	{
		public mStack(Stack origin) : base(BottomFirst(origin))
		{
		}

		private static object[] BottomFirst(Stack origin)
		{
			object[] items = origin.ToArray();
			Array.Reverse(items);
			return items;
		}

		public object elementAt(int index)
		{
			object[] items = ToArray();
			return items[items.Length - 1 - index];
		}
	}

	/// <summary>
	/// LR parser driven by the three tables of the generated subclass. Action rows hold pairs
	/// (terminal, action) ending with (-1, default): action k > 0 shifts to state k - 1, k < 0
	/// reduces production -k - 1, 0 is a syntax error. Reduce rows hold pairs (nonterminal, state)
	/// ending with (-1, -1). Production rows hold (left-hand nonterminal, right-hand length).
	/// </summary>
	public abstract class lr_parser
	{
		protected Stack stack = new Stack();
		private Scanner scanner;
		private bool done;

		public lr_parser()
		{
		}

		public lr_parser(Scanner s)
		{
			scanner = s;
		}

		public abstract short[][] production_table();
		public abstract short[][] action_table();
		public abstract short[][] reduce_table();
		public abstract int start_state();
		public abstract int start_production();
		public abstract int EOF_sym();
		public abstract int error_sym();
		public abstract Symbol do_action(int act_num, lr_parser parser, Stack stack, int top);

		protected virtual void init_actions()
		{
		}

		/// <summary>
		/// Called by the accepting action; parse() stops after that action.
		/// </summary>
		public void done_parsing()
		{
			done = true;
		}

		/// <summary>
		/// Parses the scanner's tokens and returns the symbol of the accepting reduction; throws on
		/// the first token the tables have no action for.
		/// </summary>
		public Symbol parse()
		{
			short[][] productions = production_table(), actions = action_table(), gotos = reduce_table();
			init_actions();
			stack.Clear();
			Symbol bottom = new Symbol(0, 0, 0, null);
			bottom.parse_state = start_state();
			stack.Push(bottom);
			Symbol token = scanner.next_token();
			Symbol result = null;
			for (done = false; !done; )
			{
				int act = Lookup(actions[((Symbol)stack.Peek()).parse_state], token.sym);
				if (act > 0)
				{
					token.parse_state = act - 1;
					stack.Push(token);
					token = scanner.next_token();
				}
				else if (act < 0)
				{
					short[] production = productions[-act - 1];
					result = do_action(-act - 1, this, stack, stack.Count - 1);
					if (done)
						break;
					for (int i = 0; i < production[1]; i++)
						stack.Pop();
					result.parse_state = Lookup(gotos[((Symbol)stack.Peek()).parse_state], production[0]);
					stack.Push(result);
				}
				else
				{
					throw new Exception("Syntax error at symbol " + token.sym + " (" + token.left + ", " + token.right + ")");
				}
			}
			return result;
		}

		private static int Lookup(short[] row, int key)
		{
			for (int i = 0; i + 1 < row.Length; i += 2)
			{
				if (row[i] == key || row[i] == -1)
					return row[i + 1];
			}
			return 0;
		}

		/// <summary>
		/// Decodes generated table strings. Each char is spelled "/ooo" (octal) or "/uXXXX" (hex);
		/// the first two chars give the row count (high, low 16 bits), each row starts with its
		/// length the same way and each entry is one char holding the value plus 2.
		/// </summary>
		protected static short[][] unpackFromStrings(string[] sa)
		{
			List<int> chars = new List<int>();
			foreach (string s in sa)
			{
				for (int i = 0; i < s.Length; )
				{
					if (s[i + 1] == 'u')
					{
						chars.Add(Convert.ToInt32(s.Substring(i + 2, 4), 16));
						i += 6;
					}
					else
					{
						chars.Add(Convert.ToInt32(s.Substring(i + 1, 3), 8));
						i += 4;
					}
				}
			}
			short[][] result = new short[chars[0] << 16 | chars[1]][];
			int n = 2;
			for (int r = 0; r < result.Length; r++)
			{
				int length = chars[n] << 16 | chars[n + 1];
				n += 2;
				result[r] = new short[length];
				for (int j = 0; j < length; j++)
					result[r][j] = unchecked((short)(chars[n++] - 2));
			}
			return result;
		}
	}
}
