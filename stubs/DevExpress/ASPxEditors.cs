// Stand-in for DevExpress's ASP.NET controls: the editors (date edit, combo box), written from
// what this site's pages call. Not DevExpress's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxEditBase : WebControl, IPostBackDataHandler
    {
        public virtual object Value
        {
            get { return ViewState["Value"]; }
            set { ViewState["Value"] = value; }
        }

        public bool ClientEnabled
        {
            get { object o = ViewState["ClientEnabled"]; return o == null || (bool)o; }
            set { ViewState["ClientEnabled"] = value; }
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Input; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
            if (!ClientEnabled && IsEnabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }
        }

        // The posted text of the editor becomes its value.
        protected virtual void LoadPostedText(string text)
        {
            Value = text;
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            LoadPostedText(postCollection[postDataKey]);
            // Always reports no change and raises nothing, so these editors have no server change
            // event, unlike DevExpress's editors, which raise ValueChanged (DateChanged for the
            // date edit) when the posted value differs.
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }

    public class ASPxDateEdit : ASPxEditBase
    {
        public string EditFormatString
        {
            // An unset format gives MM/dd/yyyy here, where DevExpress's date edit falls back to
            // the current culture's short date pattern.
            get { return (string)ViewState["EditFormatString"] ?? "MM/dd/yyyy"; }
            set { ViewState["EditFormatString"] = value; }
        }

        public DateTime MinDate
        {
            get { object o = ViewState["MinDate"]; return o == null ? DateTime.MinValue : (DateTime)o; }
            set { ViewState["MinDate"] = value; }
        }

        public DateTime MaxDate
        {
            get { object o = ViewState["MaxDate"]; return o == null ? DateTime.MaxValue : (DateTime)o; }
            set { ViewState["MaxDate"] = value; }
        }

        public override object Value
        {
            get { return base.Value; }
            set { base.Value = value == null || value is DBNull ? null : (object)Convert.ToDateTime(value); }
        }

        protected override void LoadPostedText(string text)
        {
            Value = string.IsNullOrEmpty(text) ? null : (object)DateTime.ParseExact(text.Trim(), EditFormatString, CultureInfo.InvariantCulture);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Value == null ? "" : ((DateTime)Value).ToString(EditFormatString, CultureInfo.InvariantCulture));
            if (MinDate != DateTime.MinValue)
            {
                writer.AddAttribute("data-min", MinDate.ToString(EditFormatString, CultureInfo.InvariantCulture));
            }
            if (MaxDate != DateTime.MaxValue)
            {
                writer.AddAttribute("data-max", MaxDate.ToString(EditFormatString, CultureInfo.InvariantCulture));
            }
            base.AddAttributesToRender(writer);
        }
    }

    public class ListEditItem
    {
        public ListEditItem()
        {
        }

        public ListEditItem(string text) : this(text, text)
        {
        }

        public ListEditItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }
        public object Value { get; set; }
    }

    public class ListEditItemCollection : List<ListEditItem>
    {
    }

    // A select of its items. The items and the chosen item's value last across postbacks; the
    // items come from the markup or, once, from the data source that DataSourceID names.
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxComboBox : ASPxEditBase
    {
        private readonly ListEditItemCollection items = new ListEditItemCollection();
        private bool bound;

        public string DataSourceID { get; set; }
        public string TextField { get; set; }
        public string ValueField { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ListEditItemCollection Items
        {
            get
            {
                if (!bound && !string.IsNullOrEmpty(DataSourceID) && Page != null)
                {
                    bound = true;
                    IDataSource source = (IDataSource)NamingContainer.FindControl(DataSourceID);
                    source.GetView("").Select(DataSourceSelectArguments.Empty, delegate(IEnumerable data)
                    {
                        foreach (object row in data)
                        {
                            items.Add(new ListEditItem(Convert.ToString(DataBinder.Eval(row, TextField)), Convert.ToString(DataBinder.Eval(row, ValueField))));
                        }
                    });
                }
                return items;
            }
        }

        public ListEditItem SelectedItem
        {
            get
            {
                object value = base.Value;
                return value == null ? null : Items.Find(delegate(ListEditItem i) { return Convert.ToString(i.Value) == value.ToString(); });
            }
        }

        public override object Value
        {
            get { ListEditItem item = SelectedItem; return item == null ? null : item.Value; }
            set { base.Value = value == null ? null : value.ToString(); }
        }

        public string Text
        {
            get { ListEditItem item = SelectedItem; return item == null ? "" : item.Text; }
            set
            {
                ListEditItem item = Items.Find(delegate(ListEditItem i) { return i.Text == value; });
                base.Value = item == null ? null : Convert.ToString(item.Value);
            }
        }

        protected override object SaveViewState()
        {
            ArrayList pairs = new ArrayList();
            foreach (ListEditItem item in Items)
            {
                pairs.Add(new Pair(item.Text, Convert.ToString(item.Value)));
            }
            return new Pair(base.SaveViewState(), pairs);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            bound = true;
            items.Clear();
            foreach (Pair pair in (ArrayList)state.Second)
            {
                items.Add(new ListEditItem((string)pair.First, pair.Second));
            }
        }

        /// <summary>
        /// Renders a plain HTML select, unlike DevExpress's combo box, which renders its own text
        /// input with a drop-down list.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            ListEditItem selected = SelectedItem;
            if (selected == null)
            {
                writer.Write("<option value=\"\" selected=\"selected\"></option>");
            }
            foreach (ListEditItem item in Items)
            {
                writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(item.Value)) + "\"" + (item == selected ? " selected=\"selected\"" : "") + ">" + HttpUtility.HtmlEncode(item.Text) + "</option>");
            }
        }

        protected override void LoadPostedText(string text)
        {
            base.Value = text == "" ? null : text;
        }
    }
}
