/*
 * Turns each pipe-separated parameter description into a typed SqlParameter on a stored-procedure
 * command, then hands the command to SQLProcedures.Fill. Fill attaches a connection from
 * appSettings DBConnectionDefault, removes the command time limit and fills a DataTable with the
 * procedure's result.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace BusinessLogicLayer
{
    public class GenericStoreProcedure
    {
        public enum ParamDBType { DBString, DBInt, DBDateTime }

        public enum ParamType { IN }

        /// <summary>
        /// Runs the procedure with the parameters given as "name|type|size|value|direction" (null
        /// entries are skipped) and gives its result.
        /// </summary>
        public DataTable Procedure_DataTable(string[] parms, string procedure)
        {
            SqlCommand command = new SqlCommand(procedure);
            command.CommandType = CommandType.StoredProcedure;
            foreach (string parm in parms)
            {
                if (parm == null)
                {
                    continue;
                }
                string[] part = parm.Split('|');
                // Every parameter starts as NVarChar, named with an added "@"; the switch below
                // retypes int and date entries, so only DBString keeps this type.
                SqlParameter parameter = command.Parameters.Add("@" + part[0], SqlDbType.NVarChar);
                // The type field must spell a ParamDBType member exactly, such as "DBInt"; any
                // other text makes Enum.Parse throw.
                switch ((ParamDBType)Enum.Parse(typeof(ParamDBType), part[1]))
                {
                    case ParamDBType.DBInt:
                        parameter.SqlDbType = SqlDbType.Int;
                        parameter.Value = int.Parse(part[3]);
                        break;
                    case ParamDBType.DBDateTime:
                        parameter.SqlDbType = SqlDbType.DateTime;
                        parameter.Value = Convert.ToDateTime(part[3]);
                        break;
                    // Strings take their NVarChar size from the third field:
                    // "code|DBString|10|ABC" gives a size-10 parameter holding "ABC"; a size that
                    // is not a number throws.
                    default:
                        parameter.Size = int.Parse(part[2]);
                        parameter.Value = part[3];
                        break;
                }
            }
            return SQLProcedures.Fill(command);
        }
    }
}
