/*
 * Enables or disables the page control's General tab on each load, from the onoff query-string
 * value.
 */
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxTabControl;

public partial class management_BrkCharges_dgcx : System.Web.UI.Page
{
    protected void Page_Load(object sender, System.EventArgs e)
    {
        TabVisibility(Request.QueryString["onoff"]);
    }

    private void TabVisibility(string onoff)
    {
        // Exact, case-sensitive matches: only "Off" disables and only "on" enables; any other or
        // missing value leaves the tab unchanged.
        if (onoff == "Off")
        {
            TabPage tpg = ASPxPageControl1.TabPages.FindByName("General");
            tpg.Enabled = false;
        }

        if (onoff == "on")
        {
            TabPage tpg = ASPxPageControl1.TabPages.FindByName("General");
            tpg.Enabled = true;
        }

    }
}
