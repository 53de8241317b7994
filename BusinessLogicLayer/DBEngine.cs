using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace BusinessLogicLayer
{
    public class DBEngine
    {
        private readonly string connectionString;

        /// <summary>
        /// An empty connection string means the default connection, appSettings DBConnectionDefault.
        /// </summary>
        public DBEngine(string connectionString)
        {
            this.connectionString = string.IsNullOrEmpty(connectionString) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connectionString;
        }

        /// <summary>
        /// The signed-in user may open the page only when the user's group is granted its file name;
        /// otherwise the request goes back to the start page.
        /// </summary>
        public void Call_CheckPageaccessebility(string url)
        {
            HttpContext context = HttpContext.Current;
            object userId = context.Session["userid"];
            string page = Path.GetFileName(new Uri(url).AbsolutePath);
            bool granted = false;
            if (userId != null)
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    SqlCommand command = new SqlCommand("select count(*) from tbl_master_user u join tbl_trans_pageAccess a on a.access_groupId = u.user_group join tbl_master_page p on p.page_id = a.access_pageId where u.user_id = @userid and lower(p.page_file) = lower(@page)", connection);
                    command.Parameters.AddWithValue("@userid", userId.ToString());
                    command.Parameters.AddWithValue("@page", page);
                    connection.Open();
                    granted = Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
            if (!granted)
            {
                context.Response.Redirect("~/Default.aspx");
            }
        }

        /// <summary>
        /// The first count fields of each matching row; a single cell "n" when no row matches.
        /// </summary>
        public string[,] GetFieldValue(string table, string fields, string where, int count)
        {
            DataTable dt = GetDataTable(table, fields, where);
            if (dt.Rows.Count == 0)
            {
                return new string[,] { { "n" } };
            }
            string[,] values = new string[dt.Rows.Count, count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    values[i, j] = Convert.ToString(dt.Rows[i][j]);
                }
            }
            return values;
        }

        public DataTable GetDataTable(string table, string fields, string where)
        {
            return GetDataTable("select " + fields + " from " + table + (string.IsNullOrEmpty(where) ? "" : " where " + where));
        }

        public DataTable GetDataTable(string query)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(query, connectionString))
            {
                adapter.Fill(dt);
            }
            return dt;
        }

        public DateTime GetDate()
        {
            return Convert.ToDateTime(GetDataTable("select getdate()").Rows[0][0]);
        }

        /// <summary>
        /// Inserts into target (a table with its column list) the select of sourceFields from
        /// sourceTable where the condition holds.
        /// </summary>
        public int InsertDataFromAnotherTable(string target, string sourceTable, string sourceFields, string where)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand command = new SqlCommand("insert into " + target + " select " + sourceFields + " from " + sourceTable + " where " + where, connection);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
