using System;
using System.Collections;  /*for the Stack class*/
using System.IO;
using TUVienna.CS_CUP.Runtime;

/// <summary>
/// LR parser run by the CS_CUP runtime. Its tables are unpacked once in the static constructor, and
/// its semantic actions fill a Filter with tokens.
/// </summary>
public class parser : TUVienna.CS_CUP.Runtime.lr_parser {
	/*------------------------------------------------------------*/
	/* Parser tables				      */
	/*------------------------------------------------------------*/
	
  /** The production table. */
	protected static readonly short[][] _production_table;
  /** Access to production table. */
	public override short[][] production_table() {return _production_table;}
 
  /** The action table. */
	protected static readonly short[][] _action_table;
  /** Access to <code>action_table</code>. */
	public override short[][] action_table() {return _action_table;}
 
  /** <code>reduce_goto</code> table. */
	protected static readonly short[][] _reduce_table;
  /** Access to <code>reduce_goto</code> table. */
	public override short[][] reduce_table() {return _reduce_table;}

  /*------------------------------------------------------------*/
  /* Constructors / Instance portion			*/
  /*------------------------------------------------------------*/

	/*** Constructor for parser. ***/
  public parser() {}

  /** Constructor which sets the default scanner. */
  public parser(Scanner s) : base(s) {}

  protected CUP_parser_actions action_obj;
  
	/** Method for setting up parser tables. */
  protected override void init_actions() {
    // One action object is created for each parser, so the Filter it caches belongs to that parser
    // instance.
    action_obj = new CUP_parser_actions(this);
	}

  /** Invoke a user supplied parse action. */
  public override Symbol do_action(
    int                        act_num, 
    lr_parser                  parser, 
    Stack                      CUP_parser_stack, 
    int                        top)
    {
	  /* call the code in the generated action class */
      return action_obj.CUP_parser_do_action(act_num, parser, CUP_parser_stack, top);
    } //do_action
    
    /** parser may start in state 0 */
  public override int start_state() {return 0;}
    
    /** The start production of the grammar. */
  public override int start_production() {return 1;}
  
  /** The end of file terminal ($). */
  public override int EOF_sym() {return 0;}
  
  /** The error terminal (used for error recovery). */
  public override int error_sym() {return 1;}
	
	/** Production, action and reduce_goto tables. */
	static parser()
	{
		string[] tmp;
		tmp = new string[1];
		tmp[0] = "/000/020/000/002/003/003/000/002/002/004/000/002/003/004/000/002/004/006/000/002/004/007/000/002/004/010/000/002/005/003/000/002/006/003/000/002/007/007/000/002/010/003/000/002/011/003/000/002/012/003/000/002/013/007/000/002/013/005/000/002/013/006/000/002/014/003";
		// The packed strings are unpacked by the runtime. The three tables have to match each
		// other and the action numbers in CUP_parser_actions, so they are replaced together, never
		// edited by hand.
		_production_table = lr_parser.unpackFromStrings(tmp);

		tmp = new string[1];
		tmp[0] = "/000/032/000/004/005/005/001/002/000/006/002/001/005/005/001/002/000/004/004/ufff2/001/002/000/004/004/011/001/002/000/004/002/010/001/002/000/004/002/000/001/002/000/004/005/013/001/002/000/004/004/021/001/002/000/004/004/ufff8/001/002/000/004/004/ufffa/001/002/000/004/004/016/001/002/000/006/002/ufffe/005/ufffe/001/002/000/010/002/ufffd/004/020/005/ufffd/001/002/000/006/002/ufffc/005/ufffc/001/002/000/004/005/022/001/002/000/004/004/ufff7/001/002/000/004/004/024/001/002/000/004/005/025/001/002/000/006/002/ufff6/004/ufff6/001/002/000/006/002/ufff9/004/ufff9/001/002/000/004/004/031/001/002/000/004/002/uffff/001/002/000/004/005/013/001/002/000/006/002/ufff4/004/033/001/002/000/006/002/ufff3/005/005/001/002/000/004/002/ufff5/001/002";
		_action_table = lr_parser.unpackFromStrings(tmp);

		tmp = new string[1];
		tmp[0] = "/000/032/000/010/003/006/004/003/014/005/001/001/000/006/013/027/014/026/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/010/006/014/007/013/010/011/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/004/011/022/001/001/000/002/001/001/000/002/001/001/000/004/012/025/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/002/001/001/000/006/007/031/010/011/001/001/000/002/001/001/000/006/013/033/014/026/001/001/000/002/001/001";
		_reduce_table = lr_parser.unpackFromStrings(tmp);
	}
};

/** CUP generated class containing action code. **/
public class CUP_parser_actions {

  private Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.Filter _filter;
  private Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.Filter Filter {
			get {
				if ( _filter == null ) {
					// The Filter is taken out of the thread context on first use, so only the
					// first reader on that thread gets it. Later reads return the cached instance.
					_filter = Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.Filter.RemoveFromThreadContext();
				} // if
				
				return _filter;
			} //getter
		} //property Filter

	/// <summary>
	/// Walks the whole filter to find its last token and returns null when the filter has none. It
	/// reads _filter directly, so the Filter property has to be read first or the field is still
	/// null.
	/// </summary>
	private Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.IFilterToken GetLastToken()
	{
		Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.IFilterToken lasttoken = null;
		
		foreach( Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.IFilterToken token in _filter )
		{
			lasttoken = token;
		}
		return lasttoken;
	}
		
  private parser my_parser;
  public CUP_parser_actions(parser t_parser) 
    {my_parser = t_parser;}
  
/** Method with the semantic action code.
  * @param CUP_parser_act_num the internal index of the production for which the
  *        semantic action code should be executed.
  * @param CUP_parser_parser the parser object.
  * @param CUP_parser_stack the parse stack.
  * @param CUP_parser_top the index of the top element of the parse stack.
  */
  public Symbol CUP_parser_do_action(
    int                        CUP_parser_act_num,
    lr_parser                  CUP_parser_parser,
    Stack                      parseStack,
    int                        CUP_parser_top)
    {
	  // Wraps the runtime stack so entries can be read by index.
	  mStack CUP_parser_stack = new mStack( parseStack );
/* declare actions */Symbol CUP_parser_result;

    /* select the action based on the action number */
    switch (CUP_parser_act_num)
      {
          /*. . . . . . . . . . . . . . . . . . . .*/
          case 15: {
              Object RESULT =null;
		string value = (string)((Symbol) CUP_parser_stack.elementAt(CUP_parser_top)).value;
					// creates a new token and defines its AND combination
					Filter.CreateToken();
					// A new token is created before its flags are set. Cases 11, 10 and 9 change
					// only the last token, so they depend on this step having run. Only "1" means
					// AND; any other value means OR.
					GetLastToken().IsAndCombination = value == "1";

              CUP_parser_result = new Symbol(10, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            }
          return CUP_parser_result;
            

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 14: {
              Object RESULT =null;

              // The result symbol spans from the leftmost right-hand element to the top. An offset
              // of top-3 means four symbols are reduced; case 13 uses top-2, which is three.
              CUP_parser_result = new Symbol(9, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-3)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            }
          return CUP_parser_result;
            

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 13: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(9, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-2)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;
            

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 12: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(9, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-4)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;
            

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 11: {
              Object RESULT =null;
		string value = (string)((Symbol) CUP_parser_stack.elementAt(CUP_parser_top)).value;
					//defines tag has 'sensitive'
					GetLastToken().IsSensitive = value == "1"; 

              CUP_parser_result = new Symbol(8, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;
            

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 10: {
              Object RESULT =null;
		string value = (string)((Symbol) CUP_parser_stack.elementAt(CUP_parser_top)).value;
					//defines filter attributeValue.
					GetLastToken().Value = System.Web.HttpUtility.UrlDecode( value );

              CUP_parser_result = new Symbol(7, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 9: {
              Object RESULT =null;
		string value = (string)((Symbol) CUP_parser_stack.elementAt(CUP_parser_top)).value;
					//defines operator of the filter
					GetLastToken().Operator = Convert.ToInt32( value ); 

              CUP_parser_result = new Symbol(6, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 8: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(5, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-4)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 7: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(4, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 6: {
              Object RESULT =null;
		string value = (string)((Symbol) CUP_parser_stack.elementAt(CUP_parser_top)).value;
					Filter.IsActive = (value == "1"); // defines tag has 'active'

              CUP_parser_result = new Symbol(3, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 5: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(2, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-5)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 4: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(2, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-4)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 3: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(2, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-3)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 2: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(1, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-1)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 1: {
              Object RESULT =null;
		// Start production: the value under the top entry becomes the parse result, then
		// done_parsing stops the parser.
		object t = ((Symbol) CUP_parser_stack.elementAt(CUP_parser_top-1)).value;
			RESULT = t;
              CUP_parser_result = new Symbol(0, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top-1)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            }
          /* ACCEPT */
          CUP_parser_parser.done_parsing();
           return CUP_parser_result;

          /*. . . . . . . . . . . . . . . . . . . .*/
          case 0: {
              Object RESULT =null;

              CUP_parser_result = new Symbol(1, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).left, ((Symbol)CUP_parser_stack.elementAt(CUP_parser_top)).right, RESULT);
            } return CUP_parser_result;
            
      }
    // Reached only when the tables give an action number that no case handles.
    throw new Exception("Invalid action number found in internal parse table");
    }
  }
namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls {
	/// <summary>
	/// This control adds an image to hyperlinkcolumn.
	/// </summary>
	public class ImageColumn : System.Web.UI.WebControls.HyperLinkColumn {
		/// <summary>
		/// Constructor.
		/// </summary>
		public ImageColumn()
			: base() {
		} // ImageColumn

		/// <summary>
		/// Overrided method to add an img tag.
		/// </summary>
		/// <param name="dataTextValue"></param>
		/// <returns></returns>
		protected override string FormatDataTextValue(object dataTextValue) {
			// Build the file path.
			string iconName = Utils.getImageUrl(Convert.ToString(dataTextValue), 16, Owner.Page, ((Autodesk.Productstream.Compass.Webserver.UI.Pages.BasePage)Owner.Page).WebUser);

			// Set the image
			return (base.FormatDataTextValue(iconName));
		} // FormatDataTextValue
	} // ImageColumn
} // UI.WebControls


namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls {
	/// <summary>
	/// This class is used to dynamically create and control an imageColumn
	/// on the posted back of a page
	/// </summary>
	public class ImageButtonColumn : System.Web.UI.ITemplate {
		/// <summary>
		/// Field to store the image icon location to be managed
		/// </summary>
		private string Image;
		/// <summary>
		/// Index position of the column through out the page columns
		/// </summary>
		private int Column_index;
		/// <summary>
		/// The Listpage the image is being placed on
		/// </summary>
		private Autodesk.Productstream.Compass.Webserver.UI.Pages.ListPage List;
		/// <summary>
		/// The command that should be executed when clicked.
		/// </summary>
		private string Command;
		/// <summary>
		/// Page from where the Command should be executed
		/// </summary>
		protected System.Web.UI.Page Page;
		/// <summary>
		/// User from where the Command should be executed
		/// </summary>
		protected Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser compassUser;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="column_index"></param>
		/// <param name="image"></param>
		/// <param name="list"></param>
		/// <param name="command"></param>
		/// <param name="page"></param>
		/// <param name="user"></param>
		public ImageButtonColumn(int column_index, string image, Autodesk.Productstream.Compass.Webserver.UI.Pages.ListPage list, string command, System.Web.UI.Page page, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {
			Image = image;
			List = list;
			Column_index = column_index;
			Page = page;
			compassUser = user;
			Command = command;
		}

		#region System.Web.UI.ITemplate Members
		/// <summary>
		/// Interface method implementation that builds the imagebutton based o its constructor parameters
		/// </summary>
		/// <param name="container"></param>
		public void InstantiateIn(System.Web.UI.Control container) {
			// A null container gets no button and no error.
			if ( container == null ) {
				return;
			}

			System.Web.UI.WebControls.ImageButton imageButton = new System.Web.UI.WebControls.ImageButton();
			imageButton.EnableViewState = true;
			imageButton.CausesValidation = false;
			imageButton.ImageUrl = Utils.getImageUrl(Image, 16, Page, compassUser);
			imageButton.DataBinding += new System.EventHandler(BindImageButtonColumn);
			container.Controls.Add(imageButton);
		}

		#endregion
		/// <summary>
		/// This method binds the data for the Imagebutton. Creating the actions that will be performed on the page in order to control our functionality
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void BindImageButtonColumn(object sender, System.EventArgs e) {
			System.Web.UI.WebControls.ImageButton imageButton = (System.Web.UI.WebControls.ImageButton)sender;
			System.Web.UI.WebControls.DataGridItem item = (System.Web.UI.WebControls.DataGridItem)imageButton.NamingContainer;
			System.Data.DataRowView rowView = (System.Data.DataRowView)item.DataItem;
			// The data row needs a "recid" column holding an integer text; otherwise
			// Convert.ToInt32 throws.
			int pageRecid = Convert.ToInt32(rowView["recid"].ToString());


			Autodesk.Productstream.Compass.Webserver.ComInterop.IWebRecord record = List.PageFolder.GetRecordAtRecId(pageRecid);
			// The ID joins column index and recid, so column 2, recid 57 gives "ib2_57", which is
			// unique for each cell.
			imageButton.ID = "ib" + Column_index.ToString() + '_' + pageRecid.ToString();
			string replaceString = string.Empty;
			// A command not listed here leaves the button visible with no tooltip.
			switch ( Command.ToLower() ) {
				case "downloaddwg":
					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW137", record, false);
					replaceString = System.Configuration.ConfigurationManager.AppSettings["DWGPath"];
					// Each file type sets its tooltip and the configured path template, then falls
					// into the shared check below.
					goto case "download";
				case "downloaddwf":
					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW138", record, false);
					replaceString = System.Configuration.ConfigurationManager.AppSettings["DWFPath"];
					goto case "download";
				case "download":
					// The path template is filled from this record, so each row checks its own
					// file.
					replaceString = record.Substitute(replaceString);
					// The button is hidden when the file does not exist, so download is offered
					// only for files that are present.
					if ( !new System.IO.FileInfo(replaceString).Exists ) {
						imageButton.Visible = false;
					} // if
					break; //download
				case "upload":
					// The button stays visible only when the substitution returns exactly "TRUE";
					// the tooltip is set either way.
					if ( record.Substitute("#(=crdynamic(\"W\"))") != "TRUE" ) {
						imageButton.Visible = false;
					} // if

					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW139", record, false);
					break; //upload
				case "viewfiledwg":
					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW140", record, false);
					replaceString = System.Configuration.ConfigurationManager.AppSettings["DWGPath"];
					goto case "viewfile";
				case "viewfiledwf":
					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW141", record, false);
					replaceString = System.Configuration.ConfigurationManager.AppSettings["DWFPath"];
					goto case "viewfile";
				case "viewfilepdf":
					// This uses the same text id as DWF viewing.
					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW141", record, false);
					replaceString = System.Configuration.ConfigurationManager.AppSettings["PDFPath"];
					goto case "viewfile";
				case "viewfilexls":
					imageButton.ToolTip = Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.getText("#TxGUIW140", record, false);
					replaceString = System.Configuration.ConfigurationManager.AppSettings["XLSPath"];
					goto case "viewfile";
				case "viewfile":
					// The path is built for each record as in download; a missing file hides the
					// button.
					replaceString = record.Substitute(replaceString);
					if ( !new System.IO.FileInfo(replaceString).Exists ) {
						imageButton.Visible = false;
					} // if
					break;
			} // switch

		} // BindImageButtonColumn
	} //ImageButtonColumn
} //UI.WebControls
