using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using TUVienna.CS_CUP.Runtime;

/// <summary>
/// Reads a criteria expression typed into a list column's criteria box for CriteriaParser:
/// the operators = &lt; &gt; &lt;= &gt;=, AND, OR, a trailing * (starts with), words, quoted
/// strings and, for date columns, dates. Values are url-encoded, as the stored filter form
/// that parser reads back keeps them.
/// </summary>
public class CriteriaScanner : Scanner
{
	private List<Symbol> _tokens = new List<Symbol>();
	private int _position;

	public CriteriaScanner(string text, bool isDate)
	{
		int i = 0;
		while (i < text.Length)
		{
			char c = text[i];
			if (char.IsWhiteSpace(c))
			{
				i++;
			}
			else if (c == '"')
			{
				int end = text.IndexOf('"', i + 1);
				if (end < 0)
					end = text.Length;
				add(criteriaSym.STRING, HttpUtility.UrlEncode(text.Substring(i + 1, end - i - 1)));
				i = end + 1;
			}
			else if (c == '<' || c == '>')
			{
				bool orEqual = i + 1 < text.Length && text[i + 1] == '=';
				add(c == '<' ? (orEqual ? criteriaSym.SMALLEREQ : criteriaSym.SMALLER) : (orEqual ? criteriaSym.BIGGEREQ : criteriaSym.BIGGER), null);
				i += orEqual ? 2 : 1;
			}
			else if (c == '=' || c == ';')
			{
				add(c == '=' ? criteriaSym.EQUAL : criteriaSym.SEMI, null);
				i++;
			}
			else
			{
				int start = i;
				while (i < text.Length && !char.IsWhiteSpace(text[i]) && "\"<>=;".IndexOf(text[i]) < 0)
					i++;
				string word = text.Substring(start, i - start);
				bool startsWith = word.EndsWith("*");
				if (startsWith)
					word = word.Substring(0, word.Length - 1);
				DateTime date;
				if (string.Compare(word, "AND", true) == 0 || string.Compare(word, "OR", true) == 0)
					add(word.Length == 3 ? criteriaSym.AND : criteriaSym.OR, null);
				else if (isDate && DateTime.TryParse(word, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
					add(criteriaSym.DATE, HttpUtility.UrlEncode(word));
				else if (word.Length > 0)
					add(criteriaSym.STRING, HttpUtility.UrlEncode(word));
				if (startsWith)
					add(criteriaSym.TIMES, null);
			}
		}
	}

	private void add(int symbol, string value)
	{
		_tokens.Add(new Symbol(symbol, _tokens.Count, _tokens.Count, value));
	}

	public Symbol next_token()
	{
		return _position < _tokens.Count ? _tokens[_position++] : new Symbol(criteriaSym.EOF, _position, _position, null);
	}
}

/// <summary>
/// Reads a stored filter ("value;value;...;", values url-encoded) for parser.
/// </summary>
public class FilterStringScanner : Scanner
{
	private string[] _values;
	private int _position;

	public FilterStringScanner(string filterString)
	{
		_values = filterString.Split(';');
	}

	/// <summary>
	/// Each value is followed by a semicolon; the text after the last one is not a value.
	/// </summary>
	public Symbol next_token()
	{
		int index = _position++;
		if (index >= 2 * (_values.Length - 1))
			return new Symbol(reverseSym.EOF, index, index, null);
		return index % 2 == 0 ? new Symbol(reverseSym.STRING, index, index, _values[index / 2]) : new Symbol(reverseSym.SEMICOLON, index, index, null);
	}
}
