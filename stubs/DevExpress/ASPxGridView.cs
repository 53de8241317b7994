// Stand-in for DevExpress's ASP.NET controls: the grid view and its event arguments, written from
// what this site's pages call. Not DevExpress's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Data;

namespace DevExpress.Web.Data
{
    public class ASPxDataValidationEventArgs : EventArgs
    {
        public ASPxDataValidationEventArgs(OrderedDictionary newValues) { NewValues = newValues; }
        public OrderedDictionary NewValues { get; private set; }
        public string RowError { get; set; }
    }

    public class ASPxDataInsertingEventArgs : CancelEventArgs
    {
        public ASPxDataInsertingEventArgs(OrderedDictionary newValues) { NewValues = newValues; }
        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataUpdatingEventArgs : CancelEventArgs
    {
        public ASPxDataUpdatingEventArgs(OrderedDictionary newValues) { NewValues = newValues; }
        public OrderedDictionary NewValues { get; private set; }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    // A column that shows a field of each row, formatted with FormatString, or its DataItemTemplate.
    public class GridViewDataTextColumn
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public string FormatString { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
    }

    public class GridViewTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer), BindingDirection.TwoWay)]
        public ITemplate EditForm { get; set; }
    }

    public class GridViewTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public GridViewTemplateContainer(object dataItem, int index)
        {
            DataItem = dataItem;
            DataItemIndex = index;
        }

        public object DataItem { get; private set; }
        public int DataItemIndex { get; private set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    // A table of the rows of its data source with an edit form from Templates.EditForm. The client
    // object (ClientInstanceName) posts AddNewRow, StartEditRow, CancelEdit, UpdateEdit and
    // PerformCallback back to the grid; the editing state lasts across postbacks.
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : WebControl, INamingContainer, IPostBackEventHandler
    {
        private readonly List<GridViewDataTextColumn> columns = new List<GridViewDataTextColumn>();
        private readonly GridViewTemplates templates = new GridViewTemplates();
        private GridViewTemplateContainer editForm;
        private IList rows;
        private string rowError;

        public string DataSourceID { get; set; }
        public string KeyFieldName { get; set; }
        public string ClientInstanceName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewDataTextColumn> Columns { get { return columns; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get { return templates; } }

        public event EventHandler<ASPxGridViewEditFormEventArgs> HtmlEditFormCreated;
        public event EventHandler<ASPxDataInsertingEventArgs> RowInserting;
        public event EventHandler<ASPxDataUpdatingEventArgs> RowUpdating;
        public event EventHandler<ASPxDataValidationEventArgs> RowValidating;
        public event EventHandler<ASPxGridViewCustomCallbackEventArgs> CustomCallback;
        public event EventHandler<ASPxGridViewClientJSPropertiesEventArgs> CustomJSProperties;

        public bool IsEditing
        {
            get { return ViewState["EditKey"] != null; }
        }

        public bool IsNewRowEditing
        {
            get { return (string)ViewState["EditKey"] == ""; }
        }

        private string EditKey
        {
            get { return (string)ViewState["EditKey"]; }
            set { ViewState["EditKey"] = value; }
        }

        public Control FindEditFormTemplateControl(string id)
        {
            return editForm == null ? null : editForm.FindControl(id);
        }

        // The grid reads its data source whenever it renders, so binding has nothing to do here.
        public override void DataBind()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (IsEditing)
            {
                CreateEditForm();
            }
        }

        private IDataSource DataSource
        {
            get { return (IDataSource)NamingContainer.FindControl(DataSourceID); }
        }

        // The rows of the data source (a SqlDataSource, which gives a DataView).
        private DataView Select()
        {
            DataView result = null;
            DataSource.GetView("").Select(DataSourceSelectArguments.Empty, delegate(IEnumerable data) { result = (DataView)data; });
            // A SqlDataSource gives nothing when a parameter is null (a session value that is gone): no rows.
            return result ?? new DataView(new DataTable());
        }

        private string Key(DataRowView row)
        {
            return Convert.ToString(row[KeyFieldName]);
        }

        private void CreateEditForm()
        {
            DataView data = Select();
            if (data.Table.Columns.Count == 0)
            {
                return;   // no rows and no columns to build the form from
            }
            object item = null;
            foreach (DataRowView row in data)
            {
                if (Key(row) == EditKey)
                {
                    item = row;
                }
            }
            if (item == null)
            {
                DataTable empty = data.Table.Clone();
                empty.Rows.Add(empty.NewRow());
                item = empty.DefaultView[0];
            }
            Controls.Clear();
            editForm = new GridViewTemplateContainer(item, -1);
            editForm.ID = "ef";
            Templates.EditForm.InstantiateIn(editForm);
            Controls.Add(editForm);
            editForm.DataBind();
            if (HtmlEditFormCreated != null)
            {
                HtmlEditFormCreated(this, new ASPxGridViewEditFormEventArgs());
            }
        }

        private void EndEdit()
        {
            EditKey = null;
            editForm = null;
            Controls.Clear();
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] command = eventArgument.Split(new char[] { '|' }, 2);
            switch (command[0])
            {
                case "ADDNEWROW":
                    EditKey = "";
                    CreateEditForm();
                    break;
                case "STARTEDIT":
                    EditKey = ((string[])ViewState["Keys"])[int.Parse(command[1])];
                    CreateEditForm();
                    break;
                case "CANCELEDIT":
                    EndEdit();
                    break;
                case "UPDATEEDIT":
                    UpdateEdit();
                    break;
                case "CUSTOMCALLBACK":
                    if (CustomCallback != null)
                    {
                        CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(command[1]));
                    }
                    break;
            }
        }

        // Validates the edit form's two-way bound values, then inserts or updates them through the
        // data source and leaves edit mode; a row error keeps the form open and is shown in it.
        private void UpdateEdit()
        {
            if (editForm == null)
            {
                return;
            }
            OrderedDictionary values = new OrderedDictionary();
            foreach (DictionaryEntry entry in ((IBindableTemplate)Templates.EditForm).ExtractValues(editForm))
            {
                values[entry.Key] = entry.Value;
            }
            ASPxDataValidationEventArgs validation = new ASPxDataValidationEventArgs(values);
            if (RowValidating != null)
            {
                RowValidating(this, validation);
            }
            if (!string.IsNullOrEmpty(validation.RowError))
            {
                rowError = validation.RowError;
                return;
            }
            DataSourceView view = DataSource.GetView("");
            DataSourceViewOperationCallback done = delegate(int affected, Exception error) { return false; };
            if (IsNewRowEditing)
            {
                ASPxDataInsertingEventArgs inserting = new ASPxDataInsertingEventArgs(values);
                if (RowInserting != null)
                {
                    RowInserting(this, inserting);
                }
                if (!inserting.Cancel)
                {
                    view.Insert(values, done);
                }
            }
            else
            {
                OrderedDictionary keys = new OrderedDictionary();
                keys[KeyFieldName] = EditKey;
                ASPxDataUpdatingEventArgs updating = new ASPxDataUpdatingEventArgs(values);
                if (RowUpdating != null)
                {
                    RowUpdating(this, updating);
                }
                if (!updating.Cancel)
                {
                    view.Update(keys, values, null, done);
                }
            }
            // Edit mode ends even when a handler set Cancel, unlike DevExpress's grid, which stays
            // in edit mode after a cancelled insert or update until CancelEdit is called.
            EndEdit();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
            rows = Select();
            List<string> keys = new List<string>();
            foreach (DataRowView row in (DataView)rows)
            {
                keys.Add(Key(row));
                foreach (GridViewDataTextColumn column in columns)
                {
                    if (column.DataItemTemplate != null)
                    {
                        GridViewTemplateContainer cell = new GridViewTemplateContainer(row, keys.Count - 1);
                        cell.EnableViewState = false;
                        column.DataItemTemplate.InstantiateIn(cell);
                        Controls.Add(cell);
                        cell.DataBind();
                    }
                }
            }
            ViewState["Keys"] = keys.ToArray();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<table id=\"" + ClientID + "\" class=\"dxgv\"><tr>");
            foreach (GridViewDataTextColumn column in columns)
            {
                // A column without a Caption gets an empty header here, where DevExpress's grid
                // derives the header from FieldName.
                writer.Write("<th>" + HttpUtility.HtmlEncode(column.Caption) + "</th>");
            }
            writer.Write("</tr>");
            if (IsNewRowEditing)
            {
                RenderEditForm(writer);
            }
            int cell = editForm == null ? 0 : 1;
            // Every row of the data source is written, with no paging, unlike DevExpress's grid,
            // which shows ten rows a page by default.
            foreach (DataRowView row in (DataView)rows)
            {
                if (IsEditing && Key(row) == EditKey)
                {
                    RenderEditForm(writer);
                    cell += columns.FindAll(delegate(GridViewDataTextColumn c) { return c.DataItemTemplate != null; }).Count;
                    continue;
                }
                writer.Write("<tr>");
                foreach (GridViewDataTextColumn column in columns)
                {
                    writer.Write("<td>");
                    if (column.DataItemTemplate != null)
                    {
                        Controls[cell++].RenderControl(writer);
                    }
                    else
                    {
                        writer.Write(HttpUtility.HtmlEncode(string.Format(column.FormatString ?? "{0}", row[column.FieldName])));
                    }
                    writer.Write("</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");

            Hashtable properties = new Hashtable();
            if (CustomJSProperties != null)
            {
                CustomJSProperties(this, new ASPxGridViewClientJSPropertiesEventArgs(properties));
            }
            // Every client command is a full page postback here, unlike DevExpress's grid, which
            // by default sends them as callbacks that refresh only the grid.
            string post = "function(a){__doPostBack('" + UniqueID + "',a);}";
            writer.Write("<script type=\"text/javascript\">var " + (ClientInstanceName ?? ClientID) + "={post:" + post
                + ",AddNewRow:function(){this.post('ADDNEWROW');},StartEditRow:function(i){this.post('STARTEDIT|'+i);}"
                + ",CancelEdit:function(){this.post('CANCELEDIT');},UpdateEdit:function(){this.post('UPDATEEDIT');}"
                + ",PerformCallback:function(a){this.post('CUSTOMCALLBACK|'+a);}");
            foreach (DictionaryEntry property in properties)
            {
                writer.Write("," + property.Key + ":'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(property.Value)) + "'");
            }
            writer.Write("};</script>");
        }

        private void RenderEditForm(HtmlTextWriter writer)
        {
            writer.Write("<tr class=\"dxgv-editform\"><td colspan=\"" + columns.Count + "\">");
            editForm.RenderControl(writer);
            if (rowError != null)
            {
                writer.Write("<div class=\"dxgv-error\" style=\"color:red\">" + HttpUtility.HtmlEncode(rowError) + "</div>");
            }
            writer.Write("</td></tr>");
        }
    }
    public class ASPxGridViewEditFormEventArgs : EventArgs
    {
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public class ASPxGridViewClientJSPropertiesEventArgs : EventArgs
    {
        public ASPxGridViewClientJSPropertiesEventArgs(Hashtable properties) { Properties = properties; }
        public Hashtable Properties { get; private set; }
    }
}
