/*
 * Turns parser reductions of a criteria expression into a semicolon-separated filter string. The
 * lr_parser calls CUP_CriteriaParser_do_action once per reduction, passing the rule number and the
 * symbol stack. Each case reads the values of the right-hand-side symbols near the top and builds
 * a new Symbol carrying a nonterminal number, the source span and a string value, which it hands
 * back to the parser. Comparison rules put a numeric code before a value and append ";0;", with
 * the code chosen by the runtime type of my_parser.Field, and binary rules join two such strings
 * with "0;" or "1;". The strings grow upward through the parse tree until rule 3 copies the
 * finished text into my_parser.FilterString and rule 1 ends the parse. Field is read during
 * reductions, so it has to be set on the parser before parsing begins.
 */
using static Autodesk.Productstream.Compass.Webserver.Application.ListElement;
using System;
using TUVienna.CS_CUP.Runtime;

public class CUP_CriteriaParser_actions
{
	/// <summary>
	/// Owning parser, used in both directions: Field is read to pick codes and FilterString
	/// receives the final result. It is fixed for the object's lifetime, so one actions instance
	/// serves one parser.
	/// </summary>
	private CriteriaParser my_parser;

	public CUP_CriteriaParser_actions(CriteriaParser t_parser)
	{
		my_parser = t_parser;
	}

	/// <summary>
	/// Returns the Symbol that replaces the reduced right-hand side. CUP_CriteriaParser_top indexes
	/// the rightmost right-hand-side symbol, so top-1 and top-2 reach the symbols before it. Each
	/// new symbol takes its left position from the first of those symbols and its right position
	/// from the last, so it keeps the whole source span.
	/// </summary>
	public Symbol CUP_CriteriaParser_do_action(int CUP_CriteriaParser_act_num, lr_parser CUP_CriteriaParser_parser, System.Collections.Stack parseStack, int CUP_CriteriaParser_top)
	{
		mStack stack = new mStack(parseStack);
		object result;
		switch (CUP_CriteriaParser_act_num)
		{
		// Cases 35 and 34 pass the single symbol's value through unchanged, relabelled as
		// nonterminal 16 or 15.
		case 35:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(16, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 34:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(15, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		// Two-symbol rule: only the rightmost value is used, and the first symbol contributes just
		// its left position. A value of "5" yields "2;5;0;".
		case 33:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "2;" + value + ";0;";
			return new Symbol(12, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 32:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// The code depends on the field type. NumberField gives "0;", DateField gives "2;",
			// and any other type, including a null Field, gives "0;". For a value "7" on a date
			// field the result is "2;7;0;".
			result = ((my_parser.Field is NumberField) ? ("0;" + value + ";0;") : ((!(my_parser.Field is DateField)) ? ("0;" + value + ";0;") : ("2;" + value + ";0;")));
			return new Symbol(12, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 31:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "3" + ";" + value + ";0;";
			return new Symbol(11, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 30:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// NumberField and DateField both give "3;", and other fields give "9;". A value "x" on
			// a plain field becomes "9;x;0;".
			result = ((my_parser.Field is NumberField) ? ("3;" + value + ";0;") : ((!(my_parser.Field is DateField)) ? ("9;" + value + ";0;") : ("3;" + value + ";0;")));
			return new Symbol(11, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 29:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "3;" + value + ";0;";
			return new Symbol(10, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 28:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// NumberField gives "2;", DateField gives "3;", and other fields give "8;".
			result = ((my_parser.Field is NumberField) ? ("2;" + value + ";0;") : ((!(my_parser.Field is DateField)) ? ("8;" + value + ";0;") : ("3;" + value + ";0;")));
			return new Symbol(10, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 27:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "4;" + value + ";0;";
			return new Symbol(9, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 26:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// NumberField gives "5;", DateField gives "4;", and other fields give "11;", so the
			// code can be one or two digits long.
			result = ((my_parser.Field is NumberField) ? ("5;" + value + ";0;") : ((!(my_parser.Field is DateField)) ? ("11;" + value + ";0;") : ("4;" + value + ";0;")));
			return new Symbol(9, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 25:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "4;" + value + ";0;";
			return new Symbol(8, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 24:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// NumberField and DateField give "4;", and other fields give "10;".
			result = ((my_parser.Field is NumberField) ? ("4;" + value + ";0;") : ((!(my_parser.Field is DateField)) ? ("10;" + value + ";0;") : ("4;" + value + ";0;")));
			return new Symbol(8, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 23:
		{
			// Here the value comes from the earlier of the two symbols, not the top one.
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).value;
			// Only string fields accept this rule. Any other field type, or a null Field, throws a
			// bare Exception, which propagates out of this method without building a symbol.
			if (my_parser.Field is StringField)
			{
				result = "4;" + value + ";0;";
			}
			else
			{
				throw new Exception();
			}
			return new Symbol(7, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 22:
		{
			// Three-symbol binary rule: the two outer operand strings are joined, and the middle
			// symbol's value is never read. Joining "3;5;0;" and "4;7;0;" gives "3;5;0;0;4;7;0;".
			object leftValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).value;
			object rightValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = leftValue + "0;" + rightValue;
			return new Symbol(5, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 21:
		{
			object leftValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).value;
			object rightValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = leftValue + "0;" + rightValue;
			return new Symbol(5, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 20:
		{
			// This is the same join as cases 21 and 22, but it puts "1;" between the operands and
			// yields nonterminal 4 instead of 5.
			object leftValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).value;
			object rightValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = leftValue + "1;" + rightValue;
			return new Symbol(4, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 19:
		{
			object leftValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).value;
			object rightValue = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = leftValue + "1;" + rightValue;
			return new Symbol(4, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 2)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 18:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// NumberField gives "0;", and every other case, DateField included, gives "2;".
			result = ((!(my_parser.Field is NumberField)) ? ((!(my_parser.Field is DateField)) ? ("2;" + value + ";0;") : ("2;" + value + ";0;")) : ("0;" + value + ";0;"));
			return new Symbol(14, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 17:
			// Cases 15 to 17 reduce to nonterminal 3 with a null value. Any concatenation above
			// them treats that null as an empty string, so "1;" plus null stays "1;".
			result = null;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		case 16:
			result = null;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		case 15:
			result = null;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		case 14:
		{
			// Cases 7 to 14 pass the value through unchanged as nonterminal 3.
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 13:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 12:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 11:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 10:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 9:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 8:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 7:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = value;
			return new Symbol(3, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 6:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			// Cases 4 to 6 put "1;" before the value with no trailing separator, so "2;5;0;"
			// becomes "1;2;5;0;".
			result = "1;" + value;
			return new Symbol(2, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 5:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "1;" + value;
			return new Symbol(2, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 4:
		{
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			result = "1;" + value;
			return new Symbol(2, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 3:
		{
			// Top-level rule: it stores the whole built string on the parser and leaves its own
			// symbol value null. A null value at this point would throw from ToString.
			result = null;
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).value;
			my_parser.FilterString = value.ToString();
			return new Symbol(19, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		}
		case 2:
			result = null;
			return new Symbol(18, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		case 1:
		{
			// Accepting rule: the value is taken from top-1, and done_parsing is called only after
			// the result symbol is built, so the lr_parser loop stops and returns that symbol.
			object value = ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).value;
			result = value;
			Symbol symbol = new Symbol(0, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
			CUP_CriteriaParser_parser.done_parsing();
			return symbol;
		}
		case 0:
			// Like case 2, this yields nonterminal 18 with no value, but it spans two symbols.
			result = null;
			return new Symbol(18, ((Symbol)stack.elementAt(CUP_CriteriaParser_top - 1)).left, ((Symbol)stack.elementAt(CUP_CriteriaParser_top)).right, result);
		default:
			// Any action number outside 0 to 35 ends here.
			throw new Exception("Invalid action number found in internal parse table");
		}
	}
}
