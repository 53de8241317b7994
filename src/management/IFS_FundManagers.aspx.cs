/*
 * Manages the fund managers linked to the code held in Session["IFSCode"], shown in a DevExpress
 * grid with a template edit form. Page_Load copies that code into
 * Session["KeyVal_InternalID_New"], which the validation, the duplicate checks and the
 * stored-procedure calls all read, so it has to run before any grid or button event. Saving goes
 * through btnUpdate_Click: it reads the chosen manager from a hidden text box, rejects a duplicate
 * for the same code, then calls InsertFMDetails or UpdateFMDetails depending on whether the edit
 * form carries a row Id. Deletion and rebinding arrive as client callbacks with tilde-separated
 * parameters, and every write goes through the same stored procedure under a different action
 * name.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;
using BusinessLogicLayer;

public partial class management_IFS_FundManagers : System.Web.UI.Page
{
    /// <summary>
    /// This engine is built from the DBConnectionDefault setting and serves only the new-row
    /// duplicate check in RowValidating. The oDBEngine below handles page access, the profile
    /// lookup and the save-time duplicate check.
    /// </summary>
    DBEngine dbEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    public string pageAccess = "";
    DBEngine oDBEngine = new DBEngine(string.Empty);
    String bankid = "B";
    String DPID = "Y";
    Converter Oconverter = new Converter();
    String ID = "";
    DataSet ds = new DataSet();
    private GenericStoreProcedure objGenericStoreProcedure;
    /// <summary>
    /// Because it is static, this value is shared by every request and every user of the page in
    /// the application; only InsertFMDetails sets it.
    /// </summary>
    private static int iCount;
    /// <summary>
    /// As an instance field it is false again on every request; a save sets it true for the rest of
    /// that request only.
    /// </summary>
    bool isopen;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string currentPageURL = HttpContext.Current.Request.Url.ToString();
            // The access check runs only on the first GET, not on postbacks or callbacks.
            oDBEngine.Call_CheckPageaccessebility(currentPageURL);
        }
    }


    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            // With no user in session, the client SignOff script is emitted and loading stops
            // before the code below reads Session["userid"].
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }

        if (!IsPostBack)
        {
            isopen = false;
        }
        if (!IsPostBack && Session["Name"] != null)
        {
            lblName.Text = Session["Name"].ToString();
        }

        // Both branches end with the same copy into KeyVal_InternalID_New. With a formtype query
        // value the copy is always made; otherwise it is made only when IFSCode is set.
        if (Request.QueryString["formtype"] != null)
        {
            ID = Session["IFSCode"].ToString();
            Session["KeyVal_InternalID_New"] = ID;
        }
        else if (Session["IFSCode"] != null)
        {
            ID = Session["IFSCode"].ToString();
            Session["KeyVal_InternalID_New"] = Session["IFSCode"].ToString();
        }

        // The first cell of the returned grid holds the user's entry profile. It is kept in
        // session and in hdnRights so client script can read the rights.
        Session["userEntryProfileDP"] = oDBEngine.GetFieldValue("tbl_master_user", " User_EntryProfile as User_EntryProfile ", "user_id = " + Session["userid"].ToString(), 1)[0, 0];
        hdnRights.Value = Session["userEntryProfileDP"].ToString();
    }

    protected void IFSFMDetailsGrid_HtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
    {
        TextBox tx = (TextBox)IFSFMDetailsGrid.FindEditFormTemplateControl("txtFundManager");
        // Each key press calls the client CallList lookup for fund managers. The save paths then
        // read the selected value from txtFundManager_hidden, not from this box.
        tx.Attributes.Add("onkeyup", "CallList(this,'FundManager',event)");
    }

    protected void IFSFMDetailsGrid_RowInserting(object sender, ASPxDataInsertingEventArgs e)
    {
        TextBox txt = (TextBox)IFSFMDetailsGrid.FindEditFormTemplateControl("txtFundManager_hidden");

        // The value saved as FM is the hidden box's text, replacing whatever the grid collected.
        e.NewValues["FM"] = txt.Text;
    }

    protected void IFSFMDetailsGrid_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
    {
        TextBox txt = (TextBox)IFSFMDetailsGrid.FindEditFormTemplateControl("txtFundManager_hidden");

        e.NewValues["FM"] = txt.Text;
    }

    protected void IFSFMDetailsGrid_RowValidating(Object sender, ASPxDataValidationEventArgs e)
    {
        if (e.NewValues["FM"] == "")
        {
            e.RowError = "Please Enter Fund Manager.";
            return;
        }
        // The duplicate test runs only for new rows. A first cell other than "n" counts as a match
        // for this code and manager, and quotes are doubled before they go into the filter.
        if (IFSFMDetailsGrid.IsNewRowEditing)
        {
            string check = e.NewValues["FM"].ToString();
            string[,] checkdata = dbEngine.GetFieldValue("Trans_FundManager", "FundManager_FMID", " FundManager_IfsCode='" + Session["KeyVal_InternalID_New"].ToString().Replace("'", "''") + "' and FundManager_FMID='" + check.Trim().Replace("'", "''") + "'", 1);
            if (checkdata[0, 0] != "n")
            {
                e.RowError = "This Fund Manager Already Exists!";
            }
        }
    }

    protected void IFSFMDetailsGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        string s = e.Parameters;
        if (s.Length != 0)
        {
            // A parameter of "Delete~42" gives para[0] = "Delete" and para[1] = "42". "GridBind"
            // only rebinds, and any other first token does nothing.
            String[] para = s.Split('~');
            if (para[0] == "Delete")
            {
                string constr = ConfigurationSettings.AppSettings["DBConnectionDefault"];
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    cn.Open();
                    // Deletion runs the shared procedure with action IFSFMDelete, the row id from
                    // the callback and the current user id.
                    SqlCommand cmd = new SqlCommand("PRC_IFSFMINSERTUPDATEFETCHDELETE", cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ACTION", "IFSFMDelete");
                    cmd.Parameters.AddWithValue("@FUNDMANAGER_ID", para[1]);
                    cmd.Parameters.AddWithValue("@UserId", Convert.ToString(HttpContext.Current.Session["userid"]));
                    cmd.ExecuteNonQuery();
                    cn.Close();
                    cn.Dispose();
                }
                // Rebinding inside the callback makes the grid that is sent back leave out the
                // deleted row.
                this.IFSFMDetailsGrid.DataBind();
            }
            else if (para[0] == "GridBind")
            {
                this.IFSFMDetailsGrid.DataBind();
            }
        }
    }

    protected void IFSFMDetailsGrid_CustomJSProperties(object sender, ASPxGridViewClientJSPropertiesEventArgs e)
    {
    }

    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        string Fmmanager = ((TextBox)IFSFMDetailsGrid.FindEditFormTemplateControl("txtFundManager_hidden")).Text;

        // An empty hidden value means no manager was picked from the lookup, so only the error
        // label is shown and nothing is saved.
        if (Fmmanager == "")
        {
            ((Label)IFSFMDetailsGrid.FindEditFormTemplateControl("lblFundManagerErrorMsg")).Visible = true;
        }
        else
        {
            string Id = ((Label)IFSFMDetailsGrid.FindEditFormTemplateControl("lblId")).Text;
            // Fetches every row with the same manager and code, so the test below can tell a true
            // duplicate from the row being edited.
            DataTable dtFundManagerExists = oDBEngine.GetDataTable("Trans_FundManager", " FundManager_FMID, FundManager_ID", " FundManager_FMID='" + Fmmanager.Replace("'", "''") + "' and FundManager_IfsCode='" + Session["KeyVal_InternalID_New"].ToString().Replace("'", "''") + "'");
            // The row being edited is no duplicate of itself.
            if (dtFundManagerExists.Rows.Count > 0 && !(dtFundManagerExists.Rows.Count == 1 && dtFundManagerExists.Rows[0]["FundManager_ID"].ToString() == Id))
            {
                // Example: while row 7 is edited, a result of just row 7 falls through to update,
                // but rows 7 and 9 trigger this alert and no save happens.
                Page.ClientScript.RegisterStartupScript(GetType(), "JScript", "<script>alert('This Combination Already Exists!')</script>");
            }
            else if (Id == "")
            {
                // An empty lblId means the edit form was opened for a new row.
                InsertFMDetails();
            }
            else
            {
                UpdateFMDetails(Id);
            }
        }
    }

    private void InsertFMDetails()
    {
        objGenericStoreProcedure = new GenericStoreProcedure();

        string fundManager = ((TextBox)IFSFMDetailsGrid.FindEditFormTemplateControl("txtFundManager_hidden")).Text;

        string txtdtfrm;
        // When no date is picked, "01/01/1900" is used. Both it and a picked date's ToString text
        // are later parsed by Convert.ToDateTime under the current culture.
        if (((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateFrom")).Value != null)
        {
            txtdtfrm = ((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateFrom")).Value.ToString();
        }
        else
        {
            txtdtfrm = "01/01/1900";
        }

        string txtdtto;
        if (((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateTo")).Value != null)
        {
            txtdtto = ((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateTo")).Value.ToString();
        }
        else
        {
            txtdtto = "01/01/1900";
        }

        String ifscode = Convert.ToString(HttpContext.Current.Session["KeyVal_InternalID_New"]);
        String UserId = Convert.ToString(HttpContext.Current.Session["userid"]);

        string action = "IFSFMInsert";

        // Each entry is a pipe-delimited string: name|db type|size|value|direction. Integer and
        // date entries pass size 0.
        string[] Parm = new string[8];

        Parm[0] = "Action" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 20 + "|" + action + "|" + GenericStoreProcedure.ParamType.IN;
        // Company and segment come from session and are dereferenced directly, so both must be set
        // before a save.
        Parm[1] = "FUNDMANAGER_COMPANY" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 10 + "|" + HttpContext.Current.Session["LastCompany"].ToString() + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[2] = "FUNDMANAGER_SEGMENT" + "|" + GenericStoreProcedure.ParamDBType.DBInt + "|" + 0 + "|" + HttpContext.Current.Session["userlastsegment"].ToString() + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[3] = "FUNDMANAGER_IFSCODE" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 50 + "|" + ifscode + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[4] = "FUNDMANAGER_FMID" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 50 + "|" + fundManager + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[5] = "FUNDMANAGER_DATEFROM" + "|" + GenericStoreProcedure.ParamDBType.DBDateTime + "|" + 0 + "|" + Convert.ToDateTime(txtdtfrm) + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[6] = "FUNDMANAGER_DATETO" + "|" + GenericStoreProcedure.ParamDBType.DBDateTime + "|" + 0 + "|" + Convert.ToDateTime(txtdtto) + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[7] = "UserId" + "|" + GenericStoreProcedure.ParamDBType.DBInt + "|" + 0 + "|" + UserId + "|" + GenericStoreProcedure.ParamType.IN;

        objGenericStoreProcedure.Procedure_DataTable(Parm, "PRC_IFSFMINSERTUPDATEFETCHDELETE");

        // The client RefreshPage script runs after the insert to reload the page state.
        ScriptManager.RegisterStartupScript(this, GetType(), "RefreshPage11", "RefreshPage();", true);
        isopen = true;
        iCount = 1;
    }

    private void UpdateFMDetails(string Id)
    {
        objGenericStoreProcedure = new GenericStoreProcedure();

        string fundManager = ((TextBox)IFSFMDetailsGrid.FindEditFormTemplateControl("txtFundManager_hidden")).Text;

        string txtdtfrm;
        if (((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateFrom")).Value != null)
        {
            txtdtfrm = ((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateFrom")).Value.ToString();
        }
        else
        {
            txtdtfrm = "01/01/1900";
        }

        string txtdtto;
        if (((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateTo")).Value != null)
        {
            txtdtto = ((ASPxDateEdit)IFSFMDetailsGrid.FindEditFormTemplateControl("txtDateTo")).Value.ToString();
        }
        else
        {
            txtdtto = "01/01/1900";
        }

        String ifscode = Convert.ToString(HttpContext.Current.Session["KeyVal_InternalID_New"]);
        String UserId = Convert.ToString(HttpContext.Current.Session["userid"]);

        string action = "IFSFMEdit";

        string[] Parm = new string[11];

        Parm[0] = "Action" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 20 + "|" + action + "|" + GenericStoreProcedure.ParamType.IN;
        // An update also sends the row id from lblId, typed as an integer, so the procedure knows
        // which row to change.
        Parm[1] = "FUNDMANAGER_ID" + "|" + GenericStoreProcedure.ParamDBType.DBInt + "|" + 0 + "|" + Id + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[2] = "FUNDMANAGER_COMPANY" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 10 + "|" + HttpContext.Current.Session["LastCompany"].ToString() + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[3] = "FUNDMANAGER_SEGMENT" + "|" + GenericStoreProcedure.ParamDBType.DBInt + "|" + 0 + "|" + HttpContext.Current.Session["userlastsegment"].ToString() + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[4] = "FUNDMANAGER_IFSCODE" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 50 + "|" + ifscode + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[7] = "FUNDMANAGER_FMID" + "|" + GenericStoreProcedure.ParamDBType.DBString + "|" + 50 + "|" + fundManager + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[8] = "FUNDMANAGER_DATEFROM" + "|" + GenericStoreProcedure.ParamDBType.DBDateTime + "|" + 0 + "|" + Convert.ToDateTime(txtdtfrm) + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[9] = "FUNDMANAGER_DATETO" + "|" + GenericStoreProcedure.ParamDBType.DBDateTime + "|" + 0 + "|" + Convert.ToDateTime(txtdtto) + "|" + GenericStoreProcedure.ParamType.IN;
        Parm[10] = "UserId" + "|" + GenericStoreProcedure.ParamDBType.DBInt + "|" + 0 + "|" + UserId + "|" + GenericStoreProcedure.ParamType.IN;

        // This uses the same procedure as insert and delete, with action IFSFMEdit.
        objGenericStoreProcedure.Procedure_DataTable(Parm, "PRC_IFSFMINSERTUPDATEFETCHDELETE");

        ScriptManager.RegisterStartupScript(this, GetType(), "RefreshPage11", "RefreshPage();", true);
        isopen = true;
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        // Cancel clears the error label and runs the client OldState script; it changes no data.
        Label lblFundManagerErrorMsg = (Label)IFSFMDetailsGrid.FindEditFormTemplateControl("lblFundManagerErrorMsg");
        lblFundManagerErrorMsg.Visible = false;
        ScriptManager.RegisterStartupScript(this, GetType(), "OldState", "OldState();", true);
    }
}
