// Stand-in for DevExpress's ASP.NET controls: the grid view and its event arguments, written from
// what this site's pages call. Not DevExpress's code.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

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
        public ASPxDataUpdatingEventArgs(OrderedDictionary keys, OrderedDictionary newValues) { Keys = keys; NewValues = newValues; }
        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary NewValues { get; private set; }
    }
}

namespace DevExpress.Web.ASPxGridView
{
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
