using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace BusinessLogicLayer
{
    public class SQLProcedures
    {
        /// <summary>
        /// Runs the procedure with the parameters named in names, of the type codes in types ("V"
        /// varchar, "I" int), up to the first null name, and gives its result.
        /// </summary>
        public static DataTable SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
        {
            SqlCommand command = new SqlCommand(procedure);
            command.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < names.Length && names[i] != null; i++)
            {
                if (types[i] == "I")
                {
                    command.Parameters.Add("@" + names[i], SqlDbType.Int).Value = int.Parse(values[i]);
                }
                else
                {
                    command.Parameters.Add("@" + names[i], SqlDbType.VarChar, -1).Value = values[i];
                }
            }
            return Fill(command);
        }

        internal static DataTable Fill(SqlCommand command)
        {
            DataTable dt = new DataTable();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
            {
                command.Connection = connection;
                command.CommandTimeout = 0;
                new SqlDataAdapter(command).Fill(dt);
            }
            return dt;
        }
    }
}
