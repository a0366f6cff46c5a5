/*
 * Defines terminal symbol numbers and an LR parser for criteria expressions on the CS_CUP runtime.
 * The three parse tables are unpacked once in the static constructor and shared by every instance.
 * The base lr_parser reads the tables through the accessor overrides and, at each reduction, calls
 * do_action, which hands the stack to an action object created in init_actions. That action object
 * is given a reference to this parser, so the Field and FilterString properties are the state it
 * and the caller can share.
 */
using System;
using TUVienna.CS_CUP.Runtime;
using System.Collections;
using static Autodesk.Productstream.Compass.Webserver.Application.ListElement;

/// <summary>
/// Terminal symbol numbers for the criteria grammar; they are identifiers, not precedence, and are
/// not in declaration order. EOF at 0 and error at 1 match what EOF_sym and error_sym return below,
/// so renumbering them would break end-of-input and error handling.
/// </summary>
public class criteriaSym {
	public const int EQUAL = 3;
	public const int BIGGER = 10;
	public const int SMALLEREQ = 8;
	public const int error = 1;
	public const int SEMI = 2;
	public const int STRING = 12;
	public const int EOF = 0;
	public const int SMALLER = 9;
	public const int DATE = 13;
	public const int DOUBLEQUOTE = 11;
	public const int BIGGEREQ = 7;
	public const int TIMES = 4;
	public const int AND = 5;
	public const int OR = 6;

	public criteriaSym() {
	}
}

/// <summary>
/// A separate, smaller symbol set with its own numbering: STRING here is 3 while criteriaSym.STRING
/// is 12, so numbers from the two sets are not interchangeable.
/// </summary>
public class reverseSym {
	public const int SEMICOLON = 2;
	public const int STRING = 3;
	public const int EOF = 0;
	public const int error = 1;

	public reverseSym() {
	}
}

/// <summary>
/// Overrides only what lr_parser asks of a generated parser: the tables, action dispatch, start
/// state and production, and the EOF and error numbers.
/// </summary>
public class CriteriaParser : TUVienna.CS_CUP.Runtime.lr_parser {
	/// <summary>
	/// Rows of shorts in the layout lr_parser expects; readonly means only the static constructor
	/// can assign them.
	/// </summary>
	protected static readonly short[][] _production_table;
	protected static readonly short[][] _action_table;
	protected static readonly short[][] _reduce_table;
	/// <summary>
	/// Null until init_actions runs, which has to happen before any do_action call.
	/// </summary>
	protected CUP_CriteriaParser_actions action_obj;

	/// <summary>
	/// Stored as given with null allowed, and readable by the action object through the Field
	/// property.
	/// </summary>
	private Field m_Field;
	/// <summary>
	/// Starts as an empty string rather than null, so readers get an empty string when nothing was
	/// set.
	/// </summary>
	private String m_FilterString = "";

	/** Static initializer of the parse tables. */
	static CriteriaParser() {
		// unpackFromStrings turns the encoded string into rows of shorts; the static constructor
		// runs once before the type is first used, so all parser instances share the result.
		_production_table = unpackFromStrings(new string[] {
			"/000/044/000/002/024/004/000/002/002/004/000/002/024/003/000/002/025/003/000/002/004/003/000/002/004/003/000/002/004/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/005/003/000/002/020/003/000/002/006/005/000/002/006/005/000/002/007/005/000/002/007/005/000/002/011/004/000/002/012/004/000/002/012/004/000/002/013/004/000/002/013/004/000/002/014/004/000/002/014/004/000/002/015/004/000/002/015/004/000/002/016/004/000/002/016/004/000/002/021/003/000/002/022/003" });

		// Indexed by parse state; the runtime looks up the current terminal here to choose between
		// shift, reduce and error.
		_action_table = unpackFromStrings(new string[] {
			"/000/057/000/020/003/015/005/017/011/005/012/012/013/016/014/013/016/024/001/002/000/024/002/ufffc/003/ufffc/005/ufffc/007/060/011/ufffc/012/ufffc/013/ufffc/014/ufffc/016/ufffc/001/002/000/006/016/044/017/042/001/002/000/026/002/ufffa/003/ufffa/005/ufffa/007/ufffa/010/ufffa/011/ufffa/012/ufffa/013/ufffa/014/ufffa/016/ufffa/001/002/000/026/002/ufff3/003/ufff3/005/ufff3/007/ufff3/010/ufff3/011/ufff3/012/ufff3/013/ufff3/014/ufff3/016/ufff3/001/002/000/024/002/ufffb/003/ufffb/005/ufffb/010/054/011/ufffb/012/ufffb/013/ufffb/014/ufffb/016/ufffb/001/002/000/026/002/ufff6/003/ufff6/005/ufff6/007/ufff6/010/ufff6/011/ufff6/012/ufff6/013/ufff6/014/ufff6/016/ufff6/001/002/000/006/016/044/017/042/001/002/000/006/016/044/017/042/001/002/000/026/002/ufff4/003/ufff4/005/ufff4/007/ufff4/010/ufff4/011/ufff4/012/ufff4/013/ufff4/014/ufff4/016/ufff4/001/002/000/026/002/ufff1/003/ufff1/005/ufff1/007/ufff1/010/ufff1/011/ufff1/012/ufff1/013/ufff1/014/ufff1/016/ufff1/001/002/000/006/016/044/017/042/001/002/000/006/016/044/017/042/001/002/000/026/002/ufff7/003/ufff7/005/ufff7/007/ufff7/010/ufff7/011/ufff7/012/ufff7/013/ufff7/014/ufff7/016/ufff7/001/002/000/026/002/ufff9/003/ufff9/005/ufff9/007/ufff9/010/ufff9/011/ufff9/012/ufff9/013/ufff9/014/ufff9/016/ufff9/001/002/000/022/002/uffff/003/uffff/005/uffff/011/uffff/012/uffff/013/uffff/014/uffff/016/uffff/001/002/000/026/002/ufff8/003/ufff8/005/ufff8/007/ufff8/010/ufff8/011/ufff8/012/ufff8/013/ufff8/014/ufff8/016/ufff8/001/002/000/030/002/uffef/003/uffef/005/uffef/006/041/007/uffef/010/uffef/011/uffef/012/uffef/013/uffef/014/uffef/016/uffef/001/002/000/022/002/ufffe/003/ufffe/005/ufffe/011/ufffe/012/ufffe/013/ufffe/014/ufffe/016/ufffe/001/002/000/026/002/ufff2/003/ufff2/005/ufff2/007/ufff2/010/ufff2/011/ufff2/012/ufff2/013/ufff2/014/ufff2/016/ufff2/001/002/000/026/002/ufffd/003/ufffd/005/ufffd/007/035/010/036/011/ufffd/012/ufffd/013/ufffd/014/ufffd/016/ufffd/001/002/000/022/002/034/003/015/005/017/011/005/012/012/013/016/014/013/016/024/001/002/000/026/002/ufff5/003/ufff5/005/ufff5/007/ufff5/010/ufff5/011/ufff5/012/ufff5/013/ufff5/014/ufff5/016/ufff5/001/002/000/026/002/ufff0/003/ufff0/005/ufff0/007/ufff0/010/ufff0/011/ufff0/012/ufff0/013/ufff0/014/ufff0/016/ufff0/001/002/000/022/002/001/003/001/005/001/011/001/012/001/013/001/014/001/016/001/001/002/000/004/002/000/001/002/000/020/003/015/005/017/011/005/012/012/013/016/014/013/016/024/001/002/000/020/003/015/005/017/011/005/012/012/013/016/014/013/016/024/001/002/000/024/002/uffec/003/uffec/005/uffec/010/uffec/011/uffec/012/uffec/013/uffec/014/uffec/016/uffec/001/002/000/024/002/uffee/003/uffee/005/uffee/007/uffee/011/uffee/012/uffee/013/uffee/014/uffee/016/uffee/001/002/000/026/002/uffea/003/uffea/005/uffea/007/uffea/010/uffea/011/uffea/012/uffea/013/uffea/014/uffea/016/uffea/001/002/000/026/002/uffde/003/uffde/005/uffde/007/uffde/010/uffde/011/uffde/012/uffde/013/uffde/014/uffde/016/uffde/001/002/000/026/002/uffe0/003/uffe0/005/uffe0/007/uffe0/010/uffe0/011/uffe0/012/uffe0/013/uffe0/014/uffe0/016/uffe0/001/002/000/026/002/uffdf/003/uffdf/005/uffdf/007/uffdf/010/uffdf/011/uffdf/012/uffdf/013/uffdf/014/uffdf/016/uffdf/001/002/000/026/002/uffe1/003/uffe1/005/uffe1/007/uffe1/010/uffe1/011/uffe1/012/uffe1/013/uffe1/014/uffe1/016/uffe1/001/002/000/026/002/uffe8/003/uffe8/005/uffe8/007/uffe8/010/uffe8/011/uffe8/012/uffe8/013/uffe8/014/uffe8/016/uffe8/001/002/000/026/002/uffe9/003/uffe9/005/uffe9/007/uffe9/010/uffe9/011/uffe9/012/uffe9/013/uffe9/014/uffe9/016/uffe9/001/002/000/026/002/uffe4/003/uffe4/005/uffe4/007/uffe4/010/uffe4/011/uffe4/012/uffe4/013/uffe4/014/uffe4/016/uffe4/001/002/000/026/002/uffe5/003/uffe5/005/uffe5/007/uffe5/010/uffe5/011/uffe5/012/uffe5/013/uffe5/014/uffe5/016/uffe5/001/002/000/026/002/uffe6/003/uffe6/005/uffe6/007/uffe6/010/uffe6/011/uffe6/012/uffe6/013/uffe6/014/uffe6/016/uffe6/001/002/000/026/002/uffe7/003/uffe7/005/uffe7/007/uffe7/010/uffe7/011/uffe7/012/uffe7/013/uffe7/014/uffe7/016/uffe7/001/002/000/020/003/015/005/017/011/005/012/012/013/016/014/013/016/024/001/002/000/024/002/uffeb/003/uffeb/005/uffeb/010/uffeb/011/uffeb/012/uffeb/013/uffeb/014/uffeb/016/uffeb/001/002/000/026/002/uffe2/003/uffe2/005/uffe2/007/uffe2/010/uffe2/011/uffe2/012/uffe2/013/uffe2/014/uffe2/016/uffe2/001/002/000/026/002/uffe3/003/uffe3/005/uffe3/007/uffe3/010/uffe3/011/uffe3/012/uffe3/013/uffe3/014/uffe3/016/uffe3/001/002/000/020/003/015/005/017/011/005/012/012/013/016/014/013/016/024/001/002/000/024/002/uffed/003/uffed/005/uffed/007/uffed/011/uffed/012/uffed/013/uffed/014/uffed/016/uffed/001/002" });

		// Consulted after a reduction: for the exposed state and the reduced nonterminal, it gives
		// the state to move to.
		_reduce_table = unpackFromStrings(new string[] {
			"/000/057/000/042/003/031/004/024/005/026/006/003/007/007/010/020/011/022/012/017/013/010/014/030/015/013/016/006/017/025/020/005/024/027/025/021/001/001/000/002/001/001/000/006/021/056/022/055/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/006/021/052/022/051/001/001/000/006/021/050/022/047/001/001/000/002/001/001/000/002/001/001/000/006/021/046/022/045/001/001/000/006/021/044/022/042/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/040/003/031/004/024/005/026/006/003/007/007/010/020/011/022/012/017/013/010/014/030/015/013/016/006/017/025/020/005/025/032/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/030/003/031/005/037/010/020/011/022/012/017/013/010/014/030/015/013/016/006/017/025/020/005/001/001/000/030/003/031/005/036/010/020/011/022/012/017/013/010/014/030/015/013/016/006/017/025/020/005/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/030/003/031/005/054/010/020/011/022/012/017/013/010/014/030/015/013/016/006/017/025/020/005/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/030/003/031/005/060/010/020/011/022/012/017/013/010/014/030/015/013/016/006/017/025/020/005/001/001/000/002/001/001" });
	}

	/** Constructor */
	public CriteriaParser()  {
	}
	
	/** Constructor which sets the default scanner. */
	public CriteriaParser(TUVienna.CS_CUP.Runtime.Scanner s) : base(s) {
	}
	
	/** Production table. */
	public override short[][] production_table() {return _production_table;}
	
	/** Access to action table. */
	public override short[][] action_table() { return _action_table; }
	
	/** Reduce-goto table. */
	public override short[][] reduce_table() {return _reduce_table;}
	
	/** Instance of action encapsulation class. */
	protected override void init_actions() {action_obj = new CUP_CriteriaParser_actions(this);}
	
	/** Action encapsulation object initializer. */
	public override Symbol do_action(	int act_num, lr_parser parser, Stack parseStack, int top) {
		// The raw Stack is wrapped in mStack before it reaches the action code, and top is passed
		// on unchanged.
		mStack stack= new mStack(parseStack);
		// act_num selects the production whose semantic action runs, and the returned Symbol takes
		// the place of the reduced right-hand side on the stack; action_obj must already have been
		// set by init_actions.
		return action_obj.CUP_CriteriaParser_do_action(act_num, parser, stack, top);
	}
	
	/** Parser set up code. */
	public override int start_state() {return 0;}
	
	/** Start production */
	public override int start_production() {return 1;}

	/** End of file symbol code. */
	public override int EOF_sym() {return 0;}
	
	/** error symbol code. */
	public override int error_sym() {return 1;}
	
	/// <summary>
	/// Plain storage with no checks; assigning null keeps null and replaces the empty initial
	/// value.
	/// </summary>
	public String FilterString {
		get {
			return m_FilterString;
		}
		set {
			m_FilterString = value;
    	}
	}

	/// <summary>
	/// Can be set before or during a parse; nothing here validates the value or reacts to changes.
	/// </summary>
	public Field Field {
		get {
			return m_Field;
		}
		set {
			m_Field = value;
    	}
	}
}
