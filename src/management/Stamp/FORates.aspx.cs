/*
 * Code-behind for a popup page that adds or edits one stamp-duty rate row in Config_StampRates for
 * a company, exchange segment and charge group. Page_Load checks the session and, on first load,
 * calls ShowForm. ShowForm either loads an existing row into the controls or sets defaults for a
 * new one, and records the mode in Session["KeyVal"]. btnSave_Click reads that session value and
 * either logs and updates the existing row or runs a duplicate-date check and inserts through the
 * StampRateInsert stored procedure. A client callback (RaiseCallbackEvent then GetCallbackResult)
 * answers whether a company has any exchange segments, passing the answer through the shared data
 * field.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using BusinessLogicLayer;


public partial class management_Stamp_FORates : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Scratch table reused by btnSave_Click for the duplicate-date lookup and by
    /// RaiseCallbackEvent for the company-segment lookup; it is overwritten each time.
    /// </summary>
    DataTable DT = new DataTable();
    /// <summary>
    /// Holds the callback reply between RaiseCallbackEvent and GetCallbackResult, which ASP.NET
    /// calls in that order on the same page instance; it stays null when the argument does not
    /// start with "Segment".
    /// </summary>
    string data;
    /// <summary>
    /// Data-access helper built from the DBConnectionDefault app setting; the same connection
    /// string is read again for the raw SqlConnection blocks in btnSave_Click.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    /// <summary>
    /// Audit values filled by btnSave_Click; in add mode modifydate and lastmodifyuser are empty
    /// strings rather than null.
    /// </summary>
    string createdate; string modifydate;
    string createuser; string lastmodifyuser;
    /// <summary>
    /// ID is set from the "id" query string in ShowForm and stays 0 when that parameter is missing.
    /// </summary>
    int ID; int Pid;
    /// <summary>
    /// Receives the "Name[Code]" display string for the row's charge group in ShowForm.
    /// </summary>
    string[,] r1;
    /// <summary>
    /// Account codes, segment, auction flag and charge-group code gathered by the update branch of
    /// btnSave_Click before they are bound as parameters.
    /// </summary>
    string rmainacc; string unracc; string proacc; string segment; string auction;
    string group;
    /// <summary>
    /// Rates parsed from the text boxes in the update branch; an empty box becomes 0 instead of
    /// failing to parse.
    /// </summary>
    Decimal delpurchase; Decimal delpurchaseETF;
    Decimal delsale; Decimal delsaleETF;
    Decimal soff; Decimal soffETF;
    Decimal fpurchase;
    Decimal fsale;
    Decimal opurchase;
    Decimal tosale;
    Decimal fsrate; 
    Decimal fexpiry;
    /// <summary>
    /// Runs on every request, including postbacks and callbacks, so the callback script and the
    /// save-button handler are registered again on each render.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Without a userid in session nothing else is set up; the page only emits a SignOff() call
        // and stops.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
        // The date editor's display format comes from the converter on every request, so it also
        // applies after postbacks.
        Dateedit.EditFormatString = oconverter.GetDateFormat("Date");
        // ShowForm runs only on the first GET; on postbacks the controls keep their posted values,
        // which btnSave_Click then reads.
        if (!IsPostBack)
        {
            ShowForm();
            // Each key press in the group box sends its text to the client CallAjax routine with
            // the GroupHrchyCH key, which fills the group suggestions.
            txtGroup.Attributes.Add("onkeyup", "CallAjax(this,'GroupHrchyCH',event)");
        }
        // Builds the client function CallServer(arg, context), which sends arg to
        // RaiseCallbackEvent and passes the reply to the client ReceiveServerData.
        String callbackRef = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context){ " + callbackRef + ";}";
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "CallServer", callbackScript, true);
        // The save button posts back only when the client textValidation() returns true; a false
        // return cancels the submit.
        btnSave.Attributes.Add("Onclick", "Javascript:return textValidation();");
 
    }
    #region This Section for Initialize Form
    /// <summary>
    /// Fills the form either from an existing Config_StampRates row (any id other than "ADD") or
    /// with add-mode defaults, then records the mode in Session["KeyVal"] so btnSave_Click knows
    /// whether to update or insert.
    /// </summary>
    private void ShowForm()
    {
        // The literal "ADD" selects a new record; any other value, including a missing id, goes
        // down the edit path.
        if (Request.QueryString["id"] != "ADD")
        {
            if (Request.QueryString["id"] != null)
            {
                // A non-numeric id makes int.Parse throw here, before any control is filled.
                ID = int.Parse(Request.QueryString["id"]);
                // KeyVal carries the row id to btnSave_Click; any non-zero value switches saving
                // to the update path.
                HttpContext.Current.Session["KeyVal"] = ID;
            }
            // The effective-from date is locked when editing an existing row.
            Dateedit.Enabled = false;
            String[,] strFetch;
            // With no id in the query string ID stays 0, and the lookup runs for StampRates_ID=0.
            if (ID != 0)
            {
                // Fetches 31 columns into strFetch[0, n]; the index follows the column list order,
                // so index 1 is the segment, 2 the start date, 3 to 15 the base rates and bases,
                // 16 to 18 the account codes, 19 the charge group, 20 to 22 the ETF rates and 23
                // to 30 the IX columns.
                strFetch = oDBEngine.GetFieldValue
                (
               "Config_StampRates",
                "StampRates_CompanyID,StampRates_ExchangeSegmentID,StampRates_DateFrom,StampRates_RateDelBuy,StampRates_RateDelSale,StampRates_RateSqr,StampRates_OnAuction,StampRates_RateFutBuy,StampRates_RateFutSale,StampRates_RateFutExp,StampRates_OptBasis,StampRates_RateOptBuy,StampRates_RateOptSale,StampRates_FSBasis,StampRates_RateFS,StampRates_ApplicableFor,StampRates_GnAcCodeControl,StampRates_GnAcCodeUnrealised,StampRates_GnAcCodePro,StampRates_ChargeGroupID,StampRates_RateDelBuyETF,StampRates_RateDelSaleETF,StampRates_RateSqrETF,StampRates_RateFutBuyIX,StampRates_RateFutSaleIX,StampRates_RateFutExpIX,StampRates_OptBasisIX,StampRates_RateOptBuyIX,StampRates_RateOptSaleIX,StampRates_FSBasisIX,StampRates_RateFSIX", " StampRates_ID=" + ID, 31)
                 ;
            }
            else
            {
                strFetch = oDBEngine.GetFieldValue
                (
               "Config_StampRates",
               "StampRates_CompanyID,StampRates_ExchangeSegmentID,StampRates_DateFrom,StampRates_RateDelBuy,StampRates_RateDelSale,StampRates_RateSqr,StampRates_OnAuction,StampRates_RateFutBuy,StampRates_RateFutSale,StampRates_RateFutExp,StampRates_OptBasis,StampRates_RateOptBuy,StampRates_RateOptSale,StampRates_FSBasis,StampRates_RateFS,StampRates_ApplicableFor,StampRates_GnAcCodeControl,StampRates_GnAcCodeUnrealised,StampRates_GnAcCodePro,StampRates_ChargeGroupID,StampRates_RateDelBuyETF,StampRates_RateDelSaleETF,StampRates_RateSqrETF,StampRates_RateFutBuyIX,StampRates_RateFutSaleIX,StampRates_RateFutExpIX,StampRates_OptBasisIX,StampRates_RateOptBuyIX,StampRates_RateOptSaleIX,StampRates_FSBasisIX,StampRates_RateFSIX", " StampRates_ID=" + ID, 31)
                 ;
            }



            // Requires Session["LastCompany"]; ToString throws if it is missing. The company shown
            // is always the session's last company, not the company stored in the row.
            ddlcmpname.Value = Session["LastCompany"].ToString();
            String[,] userSeg;
            // Looks up the name of the user's last segment; a first cell of "n" is treated here as
            // no match, so the segment text is left as is.
            userSeg = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + HttpContext.Current.Session["userlastsegment"].ToString() + "'", 1);
            if (userSeg[0, 0] != "n")
            {
                ddlsegment.Text = userSeg[0, 0];
            }

            // A stored segment id other than "0" triggers the client display() routine.
            String segid = strFetch[0, 1];
            if (segid != "0")
            {
                Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "script", "<script>display();</script>");
            }

            // Company and segment cannot be changed on the client; the page always uses the
            // session values for them.
            ddlcmpname.ClientEnabled = false;
            ddlsegment.ClientEnabled = false;
            // A plain substring test on the segment name: a name such as "X-FO" or "Y-COMM" gets
            // the futures-and-options layout from displayfo, and any other name gets displaynotfo.
            if (ddlsegment.Text.Contains("FO") || ddlsegment.Text.Contains("COMM") || ddlsegment.Text.Contains("CD"))
            {
                Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "script3", "<script>displayfo();</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "script3", "<script>displaynotfo();</script>");
            }
            // An empty stored date leaves the editor blank; any other text must parse as a
            // DateTime or Convert throws.
            if (strFetch[0, 2] != "")
            {
                Dateedit.Value = Convert.ToDateTime(strFetch[0, 2]);
            }
            else
            {
                Dateedit.Value = null;
            }
            // Indexes 3 to 15 are copied straight into the base-rate controls, in the same order
            // as the column list.
            txtdelpurchase.Text = strFetch[0, 3];
            txtdelsale.Text = strFetch[0, 4];
            txtsoff.Text = strFetch[0, 5];
            ddlauction.Value = strFetch[0, 6];
            txtfpurchase.Text = strFetch[0, 7];
            txtfsale.Text = strFetch[0, 8];
            txtfexpiry.Text = strFetch[0, 9];
            ddlbasis.SelectedValue = strFetch[0, 10];
            txtopurchase.Text = strFetch[0, 11];
            txtosale.Text = strFetch[0, 12];
            ddlfinalbasis.SelectedValue = strFetch[0, 13];
            txtfsrate.Text = strFetch[0, 14];
            ddlcharge.Value = strFetch[0, 15];
            // When the applicable-for value shows as "None", the client hides the account pickers;
            // any other value shows them.
            if (ddlcharge.Text == "None")
            {
                Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js", "<script>displaynotaccount();</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js", "<script>displayaccount();</script>");
            }
            // Indexes 16 to 18 hold the control, unrealised and pro account codes.
            ddlrmainacc.Text = strFetch[0, 16];
            ddlunracc.Text = strFetch[0, 17];
            ddlproacc.Text = strFetch[0, 18];
            // A blank group code clears the visible group box; otherwise both the display text and
            // the raw code are filled.
            if (strFetch[0, 19].Trim() == "")
            {
                txtGroup.Text = "";
            }
            else
            {
                // Builds the display text as name followed by the code in brackets, for example
                // name Retail and code G1 give "Retail[G1]"; a null name becomes an empty string,
                // and apostrophes in the code are doubled before it enters the filter.
                r1 = oDBEngine.GetFieldValue("Master_ChargeGroup", "(isnull(ChargeGroup_Name,''))+'[' + ChargeGroup_Code+']'as d", "ChargeGroup_Type='2'and ChargeGroup_Code='" + strFetch[0, 19].Replace("'", "''") + "'", 1);
                txtGroup.Text = r1[0, 0];
                // The hidden box keeps the raw code, which is what btnSave_Click saves; the
                // visible box only shows the name and code.
                txtGroup_hidden.Text = strFetch[0, 19];
            }
            // Indexes 20 to 22 are the ETF delivery and square-off rates, and 23 to 30 fill the
            // controls with the _othr suffix, which map to the IX columns.
            txtdelpurchaseETF.Text = strFetch[0, 20];
            txtdelsaleETF.Text = strFetch[0, 21];
            txtsoffETF.Text = strFetch[0, 22];
            txtfpurchase_othr.Text = strFetch[0, 23];
            txtfsale_othr.Text = strFetch[0, 24];
            txtfexpiry_othr.Text = strFetch[0, 25];
            ddlbasis_othr.Text = strFetch[0, 26];
            txtopurchase_othr.Text = strFetch[0, 27];
            txtosale_othr.Text = strFetch[0, 28];
            ddlfinalbasis_othr.Text = strFetch[0, 29];
            txtfsrate_othr.Text = strFetch[0, 30];
        }
        else
        {

            // Add mode: company and segment come from the session in the same way as in edit mode.
            ddlcmpname.Value = Session["LastCompany"].ToString();
            String[,] userSeg;
            userSeg = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + HttpContext.Current.Session["userlastsegment"].ToString() + "'", 1);
            if (userSeg[0, 0] != "n")
            {
                ddlsegment.Text = userSeg[0, 0];
            }


            ddlcmpname.ClientEnabled = false;
            ddlsegment.ClientEnabled = false;

            // Each account dropdown gets a placeholder item inserted at index 0, ahead of its real
            // accounts.
            ddlunracc.Items.Insert(0, new ListEditItem("--Select --"));
            ddlunracc.Value = "--Select Account--";
            ddlrmainacc.Items.Insert(0, new ListEditItem("--Select --"));
            ddlrmainacc.Value = "--Select Account--";
            ddlproacc.Items.Insert(0, new ListEditItem("--Select--"));
            ddlproacc.Value = "--Select Account--";
            // A new record defaults to the current date returned by the database engine.
            Dateedit.Value = oDBEngine.GetDate();
            // KeyVal 0 tells btnSave_Click to insert rather than update.
            HttpContext.Current.Session["KeyVal"] = 0;
            // New records default to applicable-for "All" and on-auction "No".
            ddlcharge.Value = "All";
            ddlauction.Value = "No";

        }
        // Runs after both branches so the client OnSegmentChanged routine always receives the
        // segment name that was finally shown.
        Page.ClientScript.RegisterStartupScript(GetType(), "JScript", "<script language='javascript'>OnSegmentChanged('" + ddlsegment.Text + "');</script>");
    }

    #endregion This Section for Initialize Form
    /// <summary>
    /// Saves the form in one of two ways, chosen by Session["KeyVal"]: a non-zero value logs the
    /// current row and then updates it; zero checks for a clash and then inserts through a stored
    /// procedure. Only the insert branch is wrapped in try/catch, so parse or database errors on
    /// the update path are thrown out of the handler.
    /// </summary>
    protected void btnSave_Click(object sender, System.EventArgs e)
    {
        Convert.ToInt32(HttpContext.Current.Session["userid"].ToString());//userid
        // The current session user is used as the create user in both branches.
        createuser = HttpContext.Current.Session["userid"].ToString();
        // Modify user and modify time are filled only when editing; in add mode both go to the
        // database as empty strings.
        if (int.Parse(HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            lastmodifyuser = HttpContext.Current.Session["userid"].ToString();
        }
        else
        {
            lastmodifyuser = "";
        }
        if (int.Parse(HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            modifydate = oDBEngine.GetDate().ToString();//modify date
        }
        else
        {
            modifydate = "";
        }
       
        // Edit path, taken when KeyVal holds the id of the row being changed.
        if(int.Parse(HttpContext.Current.Session["KeyVal"].ToString())!=0)
        {
        // With no auction item selected, a single space is stored.
        if (ddlauction.SelectedItem == null)
        {
            auction = " ";
        }
        else
        {
            auction = ddlauction.SelectedItem.Value.ToString();
        }
        // An account box showing "0" or nothing stores "0"; otherwise the selected item's value is
        // used. A non-empty text with no matching selected item makes SelectedItem null and
        // throws.
        if (ddlrmainacc.Text == "0")
        {
            rmainacc = "0";
        }
        else if (ddlrmainacc.Text == "")
        {
            rmainacc = "0";
        }
        else
        {
            rmainacc = ddlrmainacc.SelectedItem.Value.ToString();
        }
        if (ddlunracc.Text == "0")
        {
            unracc = "0";
        }
        else if (ddlunracc.Text == "")
        {
            unracc = "0";
        }
        else
        {
            unracc = ddlunracc.SelectedItem.Value.ToString();
        }

        // The segment parameter comes from the dropdown's value, which ShowForm set from the
        // session segment.
        segment = ddlsegment.Value.ToString();
        if (ddlproacc.Text == "0")
        {
            proacc = "0";
        }
        else if (ddlproacc.Text == "")
        {
            proacc = "0";
        }
        else
        {
            proacc = ddlproacc.SelectedItem.Value.ToString();
        }
        // Each rate box follows the same rule: empty gives 0, and anything else goes through
        // Convert.ToDecimal using the current culture, so "0.05" gives 0.05 and text such as "abc"
        // throws a FormatException.
        if (txtdelpurchase.Text == "")
        {
            delpurchase = 0;
        }
        else
        {
            delpurchase = Convert.ToDecimal(txtdelpurchase.Text);
        }
        if (txtdelsale.Text == "")
        {
            delsale = 0;
        }
        else
        {
            delsale = Convert.ToDecimal(txtdelsale.Text);
        }
        if (txtsoff.Text == "")
        {
            soff = 0;
        }
        else
        {
            soff = Convert.ToDecimal(txtsoff.Text);
        }
        if (txtdelpurchaseETF.Text == "")
        {
            delpurchaseETF = 0;
        }
        else
        {
            delpurchaseETF = Convert.ToDecimal(txtdelpurchaseETF.Text);
        }
        if (txtdelsaleETF.Text == "")
        {
            delsaleETF = 0;
        }
        else
        {
            delsaleETF = Convert.ToDecimal(txtdelsaleETF.Text);
        }
        if (txtsoffETF.Text == "")
        {
            soffETF = 0;
        }
        else
        {
            soffETF = Convert.ToDecimal(txtsoffETF.Text);
        }

        if (txtfpurchase.Text == "")
        {
            fpurchase = 0;
        }
        else
        {
            fpurchase = Convert.ToDecimal(txtfpurchase.Text);
        }
        if (txtfsale.Text == "")
        {
            fsale = 0;
        }
        else
        {
            fsale = Convert.ToDecimal(txtfsale.Text);
        }
        if (txtopurchase.Text == "")
        {
            opurchase = 0;
        }
        else
        {
            opurchase = Convert.ToDecimal(txtopurchase.Text);
        }
        if (txtfsrate.Text == "")
        {
            fsrate = 0;
        }
        else
        {
            fsrate = Convert.ToDecimal(txtfsrate.Text);
        }
        if (txtfexpiry.Text == "")
        {
            fexpiry = 0;
        }
        else
        {
            fexpiry = Convert.ToDecimal(txtfexpiry.Text);
        }
        if (txtosale.Text == "")
        {
            tosale = 0;
        }
        else
        {
            tosale = Convert.ToDecimal(txtosale.Text);
        }
        // The group code is taken from the hidden box only when the visible box is not empty, so
        // clearing the visible text saves an empty group even if the hidden box still holds a
        // code.
        if (txtGroup.Text == "")
        {
            group = "";
        }
        else
        {
            group = txtGroup_hidden.Text;
        }

        String updateQuery;
                // The IX values are bound by the AddWithValue calls below, not by their local
                // names: OptBuy and OptSale feed RateFutBuyIX and RateFutSaleIX, and FutBuy and
                // FutSale feed RateOptBuyIX and RateOptSaleIX.
                Decimal OptBuy; Decimal OptSale; Decimal FutBuy; Decimal FutSale; Decimal FSRate; Decimal FutExp;
                String FutSett; String OptSett;
                OptBuy = 0;
                OptSale = 0;
                FutBuy = 0;
                FutSale = 0;
                FSRate = 0;
                FutExp = 0;
                FutSett = string.Empty;
                OptSett = string.Empty;

                // Each _othr box follows the same rule as the base rates: empty becomes 0,
                // otherwise the text is parsed as a decimal.
                if (txtfpurchase_othr.Text != "")
                {
                    OptBuy = Convert.ToDecimal(txtfpurchase_othr.Text);
                }
                else
                { OptBuy = Convert.ToDecimal("0"); }

                if (txtfsale_othr.Text != "")
                {
                    OptSale = Convert.ToDecimal(txtfsale_othr.Text);
                }

                else
                { OptSale = Convert.ToDecimal("0"); }

                if (txtopurchase_othr.Text != "")
                {
                    FutBuy = Convert.ToDecimal(txtopurchase_othr.Text);
                }

                else
                { FutBuy = Convert.ToDecimal("0"); }

                if (txtfsrate_othr.Text != "")
                {
                    FSRate = Convert.ToDecimal(txtfsrate_othr.Text);
                }

                else
                { FSRate = Convert.ToDecimal("0"); }

                if (txtfexpiry_othr.Text != "")
                {
                    FutExp = Convert.ToDecimal(txtfexpiry_othr.Text);
                }

                else
                { FutExp = Convert.ToDecimal("0"); }

                if (txtosale_othr.Text != "")
                {
                    FutSale = Convert.ToDecimal(txtosale_othr.Text);
                }

                else
                { FutSale = Convert.ToDecimal("0"); }
                // The two IX bases are taken as selected, without any empty check.
                FutSett = ddlfinalbasis_othr.SelectedValue;
                OptSett = ddlbasis_othr.SelectedValue;


            // Every editable column, plus create user, modify user and modify time, is
            // overwritten, matched by StampRates_ID.
            updateQuery = "update Config_StampRates set StampRates_CompanyID=@StampRates_CompanyID, " +
               "StampRates_ExchangeSegmentID=@StampRates_ExchangeSegmentID, " +
               "StampRates_RateDelBuy=@StampRates_RateDelBuy, " +
               "StampRates_DateFrom=@StampRates_DateFrom, " +
               "StampRates_RateDelSale=@StampRates_RateDelSale, " +
               "StampRates_RateSqr=@StampRates_RateSqr, " +
               "StampRates_OnAuction=@StampRates_OnAuction, " +
               "StampRates_RateFutBuy=@StampRates_RateFutBuy, " +
               "StampRates_RateFutSale=@StampRates_RateFutSale," +
               "StampRates_RateFutExp=@StampRates_RateFutExp," +
               "StampRates_OptBasis=@StampRates_OptBasis, " +
               "StampRates_RateOptBuy=@StampRates_RateOptBuy, " +
               "StampRates_RateOptSale=@StampRates_RateOptSale," +
               "StampRates_FSBasis=@StampRates_FSBasis," +
               "StampRates_RateFS=@StampRates_RateFS," +
               "StampRates_ApplicableFor=@StampRates_ApplicableFor," +
               "StampRates_GnAcCodeControl=@StampRates_GnAcCodeControl ," +
               "StampRates_GnAcCodeUnrealised=@StampRates_GnAcCodeUnrealised," +
               "StampRates_GnAcCodePro=@StampRates_GnAcCodePro," +
               "StampRates_CreateUser=@StampRates_CreateUser," +
               "StampRates_ModifyUser=@StampRates_ModifyUser," +
               "StampRates_ModifyDateTime=@StampRates_ModifyDateTime," +
               "StampRates_ChargeGroupID=@StampRates_ChargeGroupID," +
               "StampRates_RateDelBuyETF=@StampRates_RateDelBuyETF," +
               "StampRates_RateDelSaleETF=@StampRates_RateDelSaleETF," +
               "StampRates_RateSqrETF=@StampRates_RateSqrETF," +
               "StampRates_RateFutBuyIX=@StampRates_RateFutBuyIX," +
               "StampRates_RateFutSaleIX=@StampRates_RateFutSaleIX," +
               "StampRates_OptBasisIX=@StampRates_OptBasisIX," +
               "StampRates_RateOptBuyIX=@StampRates_RateOptBuyIX," +
               "StampRates_RateOptSaleIX=@StampRates_RateOptSaleIX," +
               "StampRates_RateFutExpIX=@StampRates_RateFutExpIX," +
               "StampRates_FSBasisIX=@StampRates_FSBasisIX," +
               "StampRates_RateFSIX=@StampRates_RateFSIX" +
               " where StampRates_ID=@StampRates_ID";
             // Before the update, the current row is copied into Config_StampRates_Log with status
             // 'U'. This must run first so the log holds the values from before the change. The
             // column list copies the base and ETF columns but not the IX columns.
             oDBEngine.InsertDataFromAnotherTable("Config_StampRates_Log(StampRates_ID, StampRates_CompanyID, StampRates_ExchangeSegmentID, StampRates_ChargeGroupID, StampRates_DateFrom, StampRates_DateTo, StampRates_RateDelBuy, StampRates_RateDelSale, StampRates_RateSqr, StampRates_OnAuction,StampRates_RateFutBuy,StampRates_RateFutSale,StampRates_RateFutExp,StampRates_OptBasis,StampRates_RateOptBuy,StampRates_RateOptSale,StampRates_FSBasis,StampRates_RateFS,StampRates_ApplicableFor,StampRates_GnAcCodeControl,StampRates_GnAcCodeUnrealised,StampRates_GnAcCodePro,StampRates_CreateUser,StampRates_CreateDateTime,StampRates_ModifyUser,StampRates_ModifyDateTime,StampRates_Status,StampRates_RateDelBuyETF,StampRates_RateDelSaleETF,StampRates_RateSqrETF)", "Config_StampRates", "StampRates_ID, StampRates_CompanyID, StampRates_ExchangeSegmentID, StampRates_ChargeGroupID, StampRates_DateFrom, StampRates_DateTo, StampRates_RateDelBuy, StampRates_RateDelSale, StampRates_RateSqr, StampRates_OnAuction,StampRates_RateFutBuy,StampRates_RateFutSale,StampRates_RateFutExp,StampRates_OptBasis,StampRates_RateOptBuy,StampRates_RateOptSale,StampRates_FSBasis,StampRates_RateFS,StampRates_ApplicableFor,StampRates_GnAcCodeControl,StampRates_GnAcCodeUnrealised,StampRates_GnAcCodePro,StampRates_CreateUser,StampRates_CreateDateTime,StampRates_ModifyUser,StampRates_ModifyDateTime,'U',StampRates_RateDelBuyETF,StampRates_RateDelSaleETF,StampRates_RateSqrETF", " StampRates_ID='" + HttpContext.Current.Session["KeyVal"].ToString() + "'");
            // A separate connection is opened just for the parameterised update and is closed when
            // the using block ends.
            using (SqlConnection updateCon = new SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]))
            {
                updateCon.Open();
                using (SqlCommand updateCmd = new SqlCommand(updateQuery, updateCon))
                {
                    // Throws if no company item is selected, because SelectedItem.Value is read
                    // without a null check.
                    updateCmd.Parameters.AddWithValue("@StampRates_CompanyID", ddlcmpname.SelectedItem.Value);
                    updateCmd.Parameters.AddWithValue("@StampRates_ExchangeSegmentID", segment);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateDelBuy", delpurchase);
                    // A cleared date editor sends an empty string instead of a date.
                    updateCmd.Parameters.AddWithValue("@StampRates_DateFrom", Dateedit.Value ?? "");
                    updateCmd.Parameters.AddWithValue("@StampRates_RateDelSale", delsale);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateSqr", soff);
                    updateCmd.Parameters.AddWithValue("@StampRates_OnAuction", auction);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFutBuy", fpurchase);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFutSale", fsale);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFutExp", fexpiry);
                    updateCmd.Parameters.AddWithValue("@StampRates_OptBasis", ddlbasis.SelectedValue);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateOptBuy", opurchase);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateOptSale", tosale);
                    updateCmd.Parameters.AddWithValue("@StampRates_FSBasis", ddlfinalbasis.SelectedValue);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFS", fsrate);
                    updateCmd.Parameters.AddWithValue("@StampRates_ApplicableFor", ddlcharge.SelectedItem.Value);
                    updateCmd.Parameters.AddWithValue("@StampRates_GnAcCodeControl", rmainacc);
                    updateCmd.Parameters.AddWithValue("@StampRates_GnAcCodeUnrealised", unracc);
                    updateCmd.Parameters.AddWithValue("@StampRates_GnAcCodePro", proacc);
                    // On update the current user is also written into StampRates_CreateUser.
                    updateCmd.Parameters.AddWithValue("@StampRates_CreateUser", createuser);
                    updateCmd.Parameters.AddWithValue("@StampRates_ModifyUser", lastmodifyuser);
                    updateCmd.Parameters.AddWithValue("@StampRates_ModifyDateTime", modifydate);
                    updateCmd.Parameters.AddWithValue("@StampRates_ChargeGroupID", group);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateDelBuyETF", delpurchaseETF);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateDelSaleETF", delsaleETF);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateSqrETF", soffETF);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFutBuyIX", OptBuy);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFutSaleIX", OptSale);
                    updateCmd.Parameters.AddWithValue("@StampRates_OptBasisIX", OptSett);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateOptBuyIX", FutBuy);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateOptSaleIX", FutSale);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFutExpIX", FutExp);
                    updateCmd.Parameters.AddWithValue("@StampRates_FSBasisIX", FutSett);
                    updateCmd.Parameters.AddWithValue("@StampRates_RateFSIX", FSRate);
                    // The WHERE id is the session KeyVal, the same value used to filter the log
                    // copy above.
                    updateCmd.Parameters.AddWithValue("@StampRates_ID", HttpContext.Current.Session["KeyVal"].ToString());
                    // The number of affected rows is not checked, so an id with no matching row
                    // updates nothing and no error is shown.
                    updateCmd.ExecuteNonQuery();
                }
            }
        }
        else
        {
            //to restrict Same Date Entry for Same Combination
            try
            {
                // chk becomes "checked" when a row with the same start date already exists; only
                // an unchecked result leads to an insert.
                string chk = "";
                // Loads the start dates of existing rows for the session segment (Usersegid), the
                // last company and the hidden group code; apostrophes in the group code are
                // doubled.
                DT = oDBEngine.GetDataTable("select StampRates_DateFrom from Config_StampRates where StampRates_ExchangeSegmentID='" + Session["Usersegid"].ToString() + "' and StampRates_CompanyID='" + Session["LastCompany"].ToString() + "' and StampRates_ChargeGroupID='" + txtGroup_hidden.Text.Replace("'", "''") + "' ");
                for (int i = 0; i < DT.Rows.Count; i++)
                {
                    // Dates are compared as their default string forms, so a match needs the same
                    // date and the same time part. A stored midnight value matches an editor value
                    // only if that value is also midnight.
                    if (DT.Rows[i]["StampRates_DateFrom"].ToString() == Convert.ToString(Dateedit.Value))
                    {
                        // On a clash the client ALERT routine is called and the loop stops; the
                        // handler then goes on to close the edit window without saving.
                        Page.ClientScript.RegisterStartupScript(GetType(), "JScript21", "<script>ALERT('');</script>");
                        chk = "checked";
                        break;
                    }
                }

                if (chk != "checked")
                {

                    // The create time comes from the database engine, is kept in Session["cdate"]
                    // and is passed to the procedure as a string.
                    createdate = oDBEngine.GetDate().ToString();
                    Session["cdate"] = createdate;
                    String conn = ConfigurationSettings.AppSettings["DBConnectionDefault"];
                    using (SqlConnection con = new SqlConnection(conn))
                    {
                    con.Open();
                    // StampRateInsert is called as a stored procedure, with parameters bound by
                    // name, so the order of the AddWithValue calls does not matter.
                    using (SqlCommand objSqlCmd = new SqlCommand("StampRateInsert", con))
                    {
                    objSqlCmd.CommandType = CommandType.StoredProcedure;
                    // @ResultId is a BigInt output parameter and is added to the command after all
                    // inputs.
                    SqlParameter paramResultOut = new SqlParameter("@ResultId", SqlDbType.BigInt);
                    paramResultOut.Direction = ParameterDirection.Output;
                    // Unlike the update path, each selection here is null-checked and falls back
                    // to an empty string, or a single space for applicable-for.
                    if (ddlcmpname.SelectedItem != null)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_CompanyID", ddlcmpname.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_CompanyID", "");
                    }
                    // The segment value is taken only when the dropdown has items; an empty list
                    // sends an empty string.
                    if (ddlsegment.Items.Count != 0)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_ExchangeSegmentID", ddlsegment.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_ExchangeSegmentID", "");
                    }
               
                    if (Dateedit.Value != null)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_DateFrom", Dateedit.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_DateFrom", "");
                    }
                    // Each rate parameter is the parsed decimal or 0 for an empty box; a bad
                    // number throws and is caught by the handler below.
                    if (txtdelpurchase.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelBuy", Convert.ToDecimal(txtdelpurchase.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelBuy", Convert.ToDecimal("0"));
                    }
                    
                    if (txtdelsale.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelSale", Convert.ToDecimal(txtdelsale.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelSale", Convert.ToDecimal("0"));
                    }
                    if (txtsoff.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateSqr", Convert.ToDecimal(txtsoff.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateSqr", Convert.ToDecimal("0"));
                    }
                    if (txtdelpurchaseETF.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelBuyETF", Convert.ToDecimal(txtdelpurchaseETF.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelBuyETF", Convert.ToDecimal("0"));
                    }
                    if (txtdelsaleETF.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelSaleETF", Convert.ToDecimal(txtdelsaleETF.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateDelSaleETF", Convert.ToDecimal("0"));
                    }
                    if (txtsoffETF.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateSqrETF", Convert.ToDecimal(txtsoffETF.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateSqrETF", Convert.ToDecimal("0"));
                    }
                    if (ddlauction.SelectedItem != null)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_OnAuction", ddlauction.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_OnAuction", "");
                    }
                    if (txtfpurchase.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutBuy", Convert.ToDecimal(txtfpurchase.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutBuy", Convert.ToDecimal("0"));
                    }
                    if (txtfsale.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutSale", Convert.ToDecimal(txtfsale.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutSale", Convert.ToDecimal("0"));
                    }
                    if (txtopurchase.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptBuy", Convert.ToDecimal(txtopurchase.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptBuy", Convert.ToDecimal("0"));
                    }
                    if (txtfsrate.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFS", Convert.ToDecimal(txtfsrate.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFS", Convert.ToDecimal("0"));
                    }
                    if (txtfexpiry.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutExp", Convert.ToDecimal(txtfexpiry.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutExp", Convert.ToDecimal("0"));
                    }
                    if (txtosale.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptSale", Convert.ToDecimal(txtosale.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptSale", Convert.ToDecimal("0"));
                    }
                    // The two base selections are passed as selected, with no empty check.
                    objSqlCmd.Parameters.AddWithValue("@StampRates_FSBasis", ddlfinalbasis.SelectedValue);
                    objSqlCmd.Parameters.AddWithValue("@StampRates_OptBasis", ddlbasis.SelectedValue);
                    // The _othr boxes go to the IX parameters with the same empty-to-zero rule.
                    if (txtfpurchase_othr.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutBuyIX", Convert.ToDecimal(txtfpurchase_othr.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutBuyIX", Convert.ToDecimal("0"));
                    }
                    if (txtfsale_othr.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutSaleIX", Convert.ToDecimal(txtfsale_othr.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutSaleIX", Convert.ToDecimal("0"));
                    }
                    if (txtopurchase_othr.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptBuyIX", Convert.ToDecimal(txtopurchase_othr.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptBuyIX", Convert.ToDecimal("0"));
                    }
                    if (txtfsrate_othr.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFSIX", Convert.ToDecimal(txtfsrate_othr.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFSIX", Convert.ToDecimal("0"));
                    }
                    if (txtfexpiry_othr.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutExpIX", Convert.ToDecimal(txtfexpiry_othr.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateFutExpIX", Convert.ToDecimal("0"));
                    }
                    if (txtosale_othr.Text != "")
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptSaleIX", Convert.ToDecimal(txtosale_othr.Text));
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_RateOptSaleIX", Convert.ToDecimal("0"));
                    }
                    objSqlCmd.Parameters.AddWithValue("@StampRates_FSBasisIX", ddlfinalbasis_othr.SelectedValue);
                    objSqlCmd.Parameters.AddWithValue("@StampRates_OptBasisIX", ddlbasis_othr.SelectedValue);
                    if (ddlcharge.SelectedItem != null)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_ApplicableFor", ddlcharge.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_ApplicableFor", " ");
                    }
                    // Account codes come from the selected items; with nothing selected an empty
                    // string is sent.
                    if (ddlrmainacc.SelectedItem!= null)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_GnAcCodeControl", ddlrmainacc.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_GnAcCodeControl", "");
                    }
                    if (ddlunracc.SelectedItem != null)
                    {
                
                        objSqlCmd.Parameters.AddWithValue("@StampRates_GnAcCodeUnrealised", ddlunracc.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_GnAcCodeUnrealised", "");
                    }
                    if (ddlproacc.SelectedItem != null)
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_GnAcCodePro", ddlproacc.SelectedItem.Value);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_GnAcCodePro", "");
                    }

                    // Create user and create time come from this request; modify user is the empty
                    // string set above for add mode.
                    objSqlCmd.Parameters.AddWithValue("@StampRates_CreateUser", createuser);
                    objSqlCmd.Parameters.AddWithValue("@StampRates_CreateDateTime", createdate);
                    objSqlCmd.Parameters.AddWithValue("@StampRates_ModifyUser", lastmodifyuser);
                    // The insert always uses the hidden group code, whatever the visible group box
                    // holds.
                    if (txtGroup_hidden.Text != "")
                    {
                      
                        objSqlCmd.Parameters.AddWithValue("@StampRates_ChargeGroupID", txtGroup_hidden.Text);
                    }
                    else
                    {
                        objSqlCmd.Parameters.AddWithValue("@StampRates_ChargeGroupID", "");
                    }
                    objSqlCmd.Parameters.Add(paramResultOut);
                    // Only exceptions from this call or the lookups above reach the catch;
                    // whatever it returns is not examined.
                    objSqlCmd.ExecuteNonQuery();
                    }
                    }

                }

            }

                catch (Exception)
                {
                    // Nothing was saved, so the edit window stays open for the user to correct it.
                    Page.ClientScript.RegisterStartupScript(GetType(), "JScript3", "<script>alert('Unable To Save. Please Check The Rates And Retry.');</script>");
                    return;
                }

        }
        // Reached after a successful update, a successful insert, or a duplicate-date alert; it
        // closes the popup through the parent's editwin object.
        Page.ClientScript.RegisterStartupScript(GetType(), "JScript2", "<script>parent.editwin.close();</script>");
    }

    #region ICallbackEventHandler Members
    /// <summary>
    /// Handles "Segment~&lt;companyId&gt;": it stores the company id in Session["Key"] and sets
    /// data to "Segment~Y" when the company has any exchange segments, or "Segment~N" otherwise.
    /// For example "Segment~12" with matching rows yields "Segment~Y".
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(String eventArgument)
    {
        String[] splitStr;
        // The argument needs at least one '~'; a bare "Segment" has no second element, so reading
        // splitStr[1] throws.
        splitStr = eventArgument.Split('~');
        if (splitStr[0] == "Segment")
        {
            Session["Key"] = splitStr[1];
            // Apostrophes in the company id are doubled before it is placed in the filter.
            DT = oDBEngine.GetDataTable("tbl_master_companyExchange", "exch_segmentId", " exch_compId='" + splitStr[1].Replace("'", "''") + "'");
            if (DT.Rows.Count > 0)
            {
                data = "Segment" + '~' + "Y";
            }
            else
            {
                data = "Segment" + '~' + "N";
            }
        }
    }
    /// <summary>
    /// Returns whatever RaiseCallbackEvent left in data, which is null for any argument that does
    /// not start with "Segment".
    /// </summary>
    string ICallbackEventHandler.GetCallbackResult()
    {


        return data;
    }
    #endregion
}
