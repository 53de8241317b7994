/*
 * Lets a user review and change market rates for one settlement, then save them through
 * Sp_MKtRateChangeCM. On first load date() pins the date picker to the start date of the session's
 * last settlement. The scrip list is set either by a client callback or by the All option in
 * fn_instrument. bindgrid then runs the procedure with TYPE SELECT and binds its second table.
 * Editing a unit price recomputes that row's market value on the server, and btnupdate_Click sends
 * every grid row as XML with TYPE UPDATE.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BusinessLogicLayer;
public partial class management_mktratechange : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Set by RaiseCallbackEvent and returned by GetCallbackResult, which ASP.NET calls in that
    /// order within the same callback request.
    /// </summary>
    private string data;
    // Kept in the user's session, as the callback that sets it and the Show that reads it come in
    // separate requests.
    private string Scrips { get { return (string)Session["mktratechange_Scrips"]; } set { Session["mktratechange_Scrips"] = value; } }
    /// <summary>
    /// Built from the same DBConnectionDefault setting that bindgrid and btnupdate_Click open
    /// directly.
    /// </summary>
    private DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    private Converter oconverter = new Converter();
    /// <summary>
    /// Reused by bindgrid, which resets it before each fill.
    /// </summary>
    private DataSet ds = new DataSet();

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string path = HttpContext.Current.Request.Url.ToString();
            this.oDBEngine.Call_CheckPageaccessebility(path);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");

        }
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "pageload", "<script>Page_Load();</script>");
        // On first load the date is fixed, and any scrip list left in session by an earlier visit
        // is cleared.
        if (!IsPostBack)
        {
            date();
            Scrips = null;
        }
        // Registered on every request, so the client function CallServer(arg, context) always
        // exists. It posts arg to RaiseCallbackEvent and hands the reply to the script function
        // ReceiveServerData.
        string cbReference = ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        string callbackScript = "function CallServer(arg, context)" + "{ " + cbReference + ";}";
        ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    /// <summary>
    /// Expects kind~id;name,id;name. For Scrips~12;ABC,15;XYZ the ids 12,15 are stored in Scrips
    /// and the reply is Scrips~12;ABC,15;XYZ. OrderNo items are skipped, and other kinds build a
    /// list that is not stored, so only Scrips sets a reply. An argument without a tilde, or an
    /// item without a semicolon, makes the indexing throw.
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        string[] stuff = eventArgument.Split('~');
        String vals = "";
        String desc = "";

        string[] vall = stuff[1].Split(',');
        for (int i = 0; i < vall.Length; i++)
        {
            if (stuff[0] != "OrderNo")
            {
                string[] names = vall[i].Split(';');
                if (vals == "")
                {
                    vals = names[0];
                    desc = names[0] + ";" + names[1];
                }
                else
                {
                    vals = vals + "," + names[0];
                    desc = desc + "," + names[0] + ";" + names[1];
                }
            }
        }

        if (stuff[0] == "Scrips")
        {
            Scrips = vals;
            data = "Scrips~" + desc;
        }
    }

    /// <summary>
    /// LastSettNo packs the settlement number in its first seven characters and the type suffix in
    /// the eighth: 1234567N gives 1234567 and N, and a shorter value makes Substring throw. Quotes
    /// are doubled because the values go inside SQL string literals.
    /// </summary>
    private void date()
    {
        dtFor.EditFormatString = oconverter.GetDateFormat("Date");
        string[,] detailsst = oDBEngine.GetFieldValue("Master_Settlements", "(cast(Settlements_StartDateTime as varchar)+','+cast(Settlements_FundsPayin as varchar)+','+cast(Settlements_EndDateTime as varchar))", "settlements_Number='" + Session["LastSettNo"].ToString().Substring(0, 7).Replace("'", "''") + "' and settlements_TypeSuffix='" + Session["LastSettNo"].ToString().Substring(7, 1).Replace("'", "''") + "' and Settlements_ExchangeSegmentID='" + Convert.ToString(HttpContext.Current.Session["ExchangeSegmentID"]).Replace("'", "''") + "'", 1);
        // A first cell of n is treated as no matching settlement and leaves the picker as it is.
        // Otherwise the first of the three comma-joined dates becomes the value and both limits,
        // pinning the picker to that day.
        if (detailsst[0, 0] != "n")
        {
            String[] StSetDates;
            StSetDates = detailsst[0, 0].Split(',');

            dtFor.Value = Convert.ToDateTime(StSetDates[0]);
            dtFor.MaxDate = Convert.ToDateTime(StSetDates[0]);
            dtFor.MinDate = Convert.ToDateTime(StSetDates[0]);
        }
    }

    private void fn_instrument()
    {
        // With "All" selected, Scrips is rebuilt from every series in the segment, which takes in
        // any list set by the callback or by an earlier Show.
        if (rdInstrumentAll.Checked == true)
        {
            Scrips = null;
            DataTable Dt = oDBEngine.GetDataTable("Master_Equity", "distinct Equity_SeriesID", "Equity_ExchSegmentID='" + Convert.ToString(HttpContext.Current.Session["ExchangeSegmentID"]).Replace("'", "''") + "'");
            if (Dt.Rows.Count > 0)
            {
                for (int i = 0; i < Dt.Rows.Count; i++)
                {
                    // Builds a comma list such as 10,11 from the distinct series ids. With no rows
                    // Scrips stays null, and btn_show_Click then shows an alert.
                    if (Scrips == null)
                    {
                        Scrips = Dt.Rows[i][0].ToString();
                    }
                    else
                    {
                        Scrips = Scrips + "," + Dt.Rows[i][0].ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Show needs a scrip list, either from the callback or from the All option; without one the
    /// grid is not rebound.
    /// </summary>
    protected void btn_show_Click(object sender, EventArgs e)
    {
        fn_instrument();
        if (Scrips == null)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JJ", "alert('Instrument not Found!');", true);
        }
        else
        {
            bindgrid();
        }
    }
    private void bindgrid()
    {
        using (SqlConnection DBConn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = DBConn;
            cmd.CommandText = "[Sp_MKtRateChangeCM]";
            cmd.CommandType = CommandType.StoredProcedure;
            // usersegid must hold an integer. The settlement number and type are split from
            // LastSettNo as in date().
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@date", this.dtFor.Value);
            cmd.Parameters.AddWithValue("@SettNo", Session["LastSettNo"].ToString().Substring(0, 7));
            cmd.Parameters.AddWithValue("@SettType", Session["LastSettNo"].ToString().Substring(7, 1));
            cmd.Parameters.AddWithValue("@product", Scrips);
            cmd.Parameters.AddWithValue("@TYPE", "SELECT");
            cmd.Parameters.AddWithValue("@ALLMKTRATEDATE", "NA");
            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            // Zero removes the command time limit, so a long run of the procedure is not cut off.
            cmd.CommandTimeout = 0;
            // Reset drops the tables from any earlier fill, so Tables[0] and Tables[1] come from
            // this call only.
            ds.Reset();
            da.Fill(ds);
            da.Dispose();
        }



        // Table 0's first row carries a status. Status 1 and 3 show the matching client message
        // without binding, an empty table shows Message(2), and anything else binds table 1.
        if (ds.Tables[0].Rows.Count > 0)
        {
            if (ds.Tables[0].Rows[0]["status"].ToString() == "1")
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "hi", "Message(1);", true);
                return;
            }
            else if (ds.Tables[0].Rows[0]["status"].ToString() == "3")
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "hi", "Message(3);", true);
                return;
            }
            else
            {
                for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
                {
                    // Each non-null numeric cell is turned into a string, then a decimal, and
                    // replaced by the converter's formatted text; DBNull cells are left alone.
                    if (ds.Tables[1].Rows[i]["UnitPriceQuantity"] != System.DBNull.Value)
                    {
                        ds.Tables[1].Rows[i]["UnitPriceQuantity"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(Convert.ToString(ds.Tables[1].Rows[i]["UnitPriceQuantity"])));
                    }

                    if (ds.Tables[1].Rows[i]["UnitPric"] != System.DBNull.Value)
                    {
                        ds.Tables[1].Rows[i]["UnitPric"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[1].Rows[i]["UnitPric"])));
                    }

                    if (ds.Tables[1].Rows[i]["MarketValue"] != System.DBNull.Value)
                    {
                        ds.Tables[1].Rows[i]["MarketValue"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[1].Rows[i]["MarketValue"])));
                    }
                }

                grdmktrate.DataSource = ds.Tables[1];
                grdmktrate.DataBind();

                // The client id of the first data row's price box, using the ctlNN row numbering
                // that txtUnitPric_TextChanged also relies on; focus starts there.
                string setclientid = "grdmktrate_ctl02_txtUnitPric";
                string indate = oconverter.ArrangeDate2(this.dtFor.Value.ToString());
                ScriptManager.RegisterStartupScript(this, this.GetType(), "DISPLAY", "DISPLAY('" + indate + "');", true);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "tabindexset1", "tabindexset('" + setclientid + "');", true);
            }
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "hi1", "Message(2);", true);
            return;
        }
    }

    /// <summary>
    /// Recomputes the edited row's market value as unit price times quantity, then moves focus to
    /// the next row's price box. The row comes from the box's ClientID:
    /// grdmktrate_ctl05_txtUnitPric splits into three parts, ctl05 gives id 5, grid row 3 (id minus
    /// 2) is updated, and focus goes to grdmktrate_ctl06_txtUnitPric. Both boxes must hold text
    /// that Convert.ToDecimal accepts.
    /// </summary>
    protected void txtUnitPric_TextChanged(object sender, EventArgs e)
    {
        string unitprice = ((TextBox)sender).Text;
        string ctrlid = ((TextBox)sender).ClientID, setfocus;
        string[] strSplitArr = ctrlid.Split('_');
        string rowid = strSplitArr[1];
        Int32 id = Convert.ToInt32(rowid.Substring(3));
        TextBox mktval = (TextBox)this.grdmktrate.Rows[id - 2].FindControl("txtMarketValue");
        TextBox uprice = (TextBox)this.grdmktrate.Rows[id - 2].FindControl("txtUnitPriceQuantity");

        mktval.Text = Convert.ToString(Convert.ToDecimal(unitprice) * Convert.ToDecimal(uprice.Text));
        // The new number is padded to two digits, so id 9 moves focus to ctl10.
        setfocus = strSplitArr[0] + "_" + rowid.Substring(0,3) + (id + 1).ToString("00") + "_" + strSplitArr[2];
        ScriptManager.RegisterStartupScript(this, this.GetType(), "tabindexset", "tabindexset('" + setfocus + "');", true);
    }
    protected void btnupdate_Click(object sender, EventArgs e)
    {
        DataTable custDt = new DataTable();
        custDt.Columns.Add(new DataColumn("CustTransactionID", typeof(string)));
        custDt.Columns.Add(new DataColumn("MktRate", typeof(decimal)));
        custDt.Columns.Add(new DataColumn("MktValue", typeof(decimal)));
        custDt.Columns.Add(new DataColumn("Quantity", typeof(decimal)));
        custDt.Columns.Add(new DataColumn("ExchangeTradesID", typeof(decimal)));

        Label lblCustTransID;
        TextBox txtUnitPrice, txtMarketValue, txtUnitPriceQty;
        Label lblExchTradeID;
        DataRow custRows;

        foreach (GridViewRow g in grdmktrate.Rows)
        {
            lblCustTransID = (Label)g.FindControl("lblCustTransactionID");
            txtUnitPrice = (TextBox)g.FindControl("txtUnitPric");
            txtMarketValue = (TextBox)g.FindControl("txtMarketValue");
            txtUnitPriceQty = (TextBox)g.FindControl("txtUnitPriceQuantity");
            lblExchTradeID = (Label)g.FindControl("lblExchangeTradesID");

            custRows = custDt.NewRow();
            custRows[0] = lblCustTransID.Text;
            custRows[1] = txtUnitPrice.Text;
            custRows[2] = txtMarketValue.Text;
            custRows[3] = txtUnitPriceQty.Text;
            custRows[4] = lblExchTradeID.Text;
            custDt.Rows.Add(custRows);
        }

        int rValue = 0;
        string DTxml = oconverter.ConvertDataTableToXML(custDt);
        string connectionString = ConfigurationManager.AppSettings["DBConnectionDefault"];

        using (SqlConnection myConnection = new SqlConnection(connectionString))
        {
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand("[Sp_MKtRateChangeCM]", myConnection);
            myCommand.CommandType = System.Data.CommandType.StoredProcedure;
            myCommand.Parameters.AddWithValue("@ALLMKTRATEDATE", DTxml);
            myCommand.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            myCommand.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            myCommand.Parameters.AddWithValue("@date", this.dtFor.Value);
            myCommand.Parameters.AddWithValue("@SettNo", Session["LastSettNo"].ToString().Substring(0, 7));
            myCommand.Parameters.AddWithValue("@SettType", Session["LastSettNo"].ToString().Substring(7, 1));
            myCommand.Parameters.AddWithValue("@product", "NA");
            myCommand.Parameters.AddWithValue("@TYPE", "UPDATE");
            rValue = myCommand.ExecuteNonQuery();
            myConnection.Close();
        }
        // ExecuteNonQuery returns the count of affected rows; when that is zero or less, no
        // message is shown.
        if (rValue > 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JJ", "alert('Change Updated,Please Run Trade Processing!!');", true);
        }
    }
}
