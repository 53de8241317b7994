using System;
using System.Data;

namespace BusinessLogicLayer
{
    public class Converter
    {
        /// <summary>
        /// The EditFormatString of the date editors.
        /// </summary>
        public string GetDateFormat(string type)
        {
            return "dd-MM-yyyy";
        }

        public string getFormattedvalueWithounDecimalPlaceOriginalSign(decimal value)
        {
            return value.ToString("0");
        }

        /// <summary>
        /// Two decimal places, or four when the value has more than two.
        /// </summary>
        public string getFormattedvaluecheckorginaldecimaltwoorfour(decimal value)
        {
            return value.ToString(decimal.Round(value, 2) == value ? "0.00" : "0.0000");
        }

        public string ArrangeDate2(string date)
        {
            return Convert.ToDateTime(date).ToString(GetDateFormat("Date"));
        }

        /// <summary>
        /// The rows as XML: one element a row, one child a column.
        /// </summary>
        public string ConvertDataTableToXML(DataTable table)
        {
            DataSet ds = new DataSet();
            DataTable copy = table.Copy();
            copy.TableName = "Table";
            ds.Tables.Add(copy);
            return ds.GetXml();
        }
    }
}
