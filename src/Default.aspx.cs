/*
 * Lets a visitor pick a user, company, segment, settlement and IFS code from lists read from the
 * database, stores those choices in session and reloads itself. Every query goes through one
 * DBEngine on the default connection. Once session userid is set, each load shows the pages panel
 * with the user's name and the stamp rate rows.
 */
using System;
using System.Web.UI.WebControls;
using BusinessLogicLayer;

// Stand-in for the full application's sign-in and context choice (see Default.aspx).
public partial class _Default : System.Web.UI.Page
{
    DBEngine oDBEngine = new DBEngine("");

    protected void Page_Load(object sender, EventArgs e)
    {
        // Lists are bound only on the first request; skipping the rebind on postback keeps the
        // posted selections for the sign-in handler to read.
        if (!IsPostBack)
        {
            Fill(ddlUser, "select user_id, user_name from tbl_master_user order by user_id");
            Fill(ddlCompany, "select cmp_internalid, cmp_name from tbl_master_company order by cmp_internalid");
            Fill(ddlSegment, "select seg_id, seg_name from tbl_master_segment order by seg_id");
            // The value is the settlement number plus its type suffix; the text adds the segment
            // name in brackets, latest start date first.
            Fill(ddlSettlement, "select settlements_Number + settlements_TypeSuffix as settno, settlements_Number + settlements_TypeSuffix + ' (' + seg_name + ')' as name from Master_Settlements join tbl_master_segment on seg_id = Settlements_ExchangeSegmentID order by Settlements_StartDateTime desc");
            Fill(ddlIFS, "select ifs_code, ifs_name from tbl_master_ifs order by ifs_code");
        }
        // Checked on every request, postbacks included, so the panel shows as soon as a sign-in
        // has stored a user id.
        if (Session["userid"] != null)
        {
            pnlPages.Visible = true;
            lblUser.Text = Convert.ToString(Session["Name"]);
            rptRates.DataSource = oDBEngine.GetDataTable("select StampRates_ID, StampRates_DateFrom from Config_StampRates order by StampRates_ID");
            rptRates.DataBind();
        }
    }

    private void Fill(DropDownList list, string query)
    {
        list.DataSource = oDBEngine.GetDataTable(query);
        list.DataBind();
    }

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        Session["userid"] = ddlUser.SelectedValue;
        Session["Name"] = ddlUser.SelectedItem.Text;
        Session["LastCompany"] = ddlCompany.SelectedValue;
        Session["userlastsegment"] = ddlSegment.SelectedValue;
        // The one segment value goes under three session keys.
        Session["usersegid"] = ddlSegment.SelectedValue;
        Session["ExchangeSegmentID"] = ddlSegment.SelectedValue;
        Session["LastSettNo"] = ddlSettlement.SelectedValue;
        Session["IFSCode"] = ddlIFS.SelectedValue;
        // The redirect makes the next request a fresh GET, so the lists reload and the signed-in
        // branch of Page_Load runs.
        Response.Redirect("~/Default.aspx");
    }
}
