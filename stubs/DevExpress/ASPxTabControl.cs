// Stand-in for DevExpress's ASP.NET controls: the page control with its tab pages, written from
// what this site's pages call (TabPages.FindByName, TabPage.Enabled). Not DevExpress's code.
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxTabControl
{
    /// <summary>
    /// Each page's template goes into its own container in CreateChildControls; clicking an enabled
    /// tab posts back its index, which RaisePostBackEvent keeps in view state when it is in range,
    /// and Render writes the tab strip plus the content of the active page only, and only if that
    /// page is enabled.
    /// </summary>
    public class TabPage
    {
        public string Name { get; set; }
        public string Text { get; set; }
        private bool enabled = true;
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(Control))]
        public ITemplate ContentTemplate { get; set; }
        internal Control Container;
    }

    public class TabPageCollection : List<TabPage>
    {
        public TabPage FindByName(string name)
        {
            return Find(delegate(TabPage p) { return p.Name == name; });
        }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxPageControl : WebControl, INamingContainer, IPostBackEventHandler
    {
        private readonly TabPageCollection tabPages = new TabPageCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TabPageCollection TabPages { get { return tabPages; } }

        public int ActiveTabIndex
        {
            get { object o = ViewState["ActiveTabIndex"]; return o == null ? 0 : (int)o; }
            set { ViewState["ActiveTabIndex"] = value; }
        }

        protected override void CreateChildControls()
        {
            foreach (TabPage page in tabPages)
            {
                page.Container = new Control();
                if (page.ContentTemplate != null)
                {
                    page.ContentTemplate.InstantiateIn(page.Container);
                }
                Controls.Add(page.Container);
            }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            int index = int.Parse(eventArgument);
            if (index >= 0 && index < tabPages.Count && tabPages[index].Enabled)
            {
                ActiveTabIndex = index;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            writer.Write("<div id=\"" + ClientID + "\" class=\"dxtc\"><div class=\"dxtc-strip\">");
            for (int i = 0; i < tabPages.Count; i++)
            {
                TabPage page = tabPages[i];
                string css = "dxtc-tab" + (i == ActiveTabIndex ? " dxtc-active" : "");
                if (page.Enabled)
                {
                    writer.Write("<a class=\"" + css + "\" href=\"javascript:" + Page.ClientScript.GetPostBackEventReference(this, i.ToString()) + "\">" + page.Text + "</a> ");
                }
                else
                {
                    writer.Write("<span class=\"" + css + " dxtc-disabled\" style=\"color:gray\">" + page.Text + "</span> ");
                }
            }
            writer.Write("</div>");
            if (ActiveTabIndex < tabPages.Count && tabPages[ActiveTabIndex].Enabled)
            {
                writer.Write("<div class=\"dxtc-content\">");
                tabPages[ActiveTabIndex].Container.RenderControl(writer);
                writer.Write("</div>");
            }
            writer.Write("</div>");
        }
    }
}
