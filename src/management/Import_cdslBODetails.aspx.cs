/*
 * Imports an uploaded file into the database and, optionally, the signature images for the names
 * that import returns. BtnSave_Click saves the upload under a random server name. For the first
 * format it rewrites the file's tildes as pipes and passes the new file's path to SP_Import_DPA5;
 * for any other format ReadCSV parses it and its XML goes to Import_CdslClientMaster. When
 * CheckBox1 is ticked, getDirectoryFiles is called for each name in the first column of that
 * result: it copies matching bitmaps and collects records in one file, which is then passed to
 * SP_Import_signature. The shared InputName, InputType and InputValue arrays carry each
 * procedure's parameters by index, and ClearArray resets them between calls.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BusinessLogicLayer;
using System.IO;

public partial class management_Import_cdslBODetails : System.Web.UI.Page
{
    /// <summary>
    /// Holds the latest stored-procedure result. Its rows' first column supplies the names that
    /// getDirectoryFiles looks up, and in the XML branch its first cell may carry a status message.
    /// </summary>
    private DataTable dt;
    /// <summary>
    /// Parallel parameter arrays: the entries at one index across InputName, InputType and
    /// InputValue describe one parameter, and all three are reused for every procedure call in a
    /// request.
    /// </summary>
    public string[] InputName = new string[5];
    public string[] InputType = new string[5];
    public string[] InputValue = new string[5];
    DBEngine oDBEngine = new DBEngine("");
    /// <summary>
    /// Runs only on the first request for the page, passing its full URL to
    /// Call_CheckPageaccessebility before the page is built.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string path = HttpContext.Current.Request.Url.ToString();
            this.oDBEngine.Call_CheckPageaccessebility(path);
        }
    }
    /// <summary>
    /// A missing userid only queues the client SignOff script and the page still runs, so
    /// BtnSave_Click checks the session again before calling any procedure.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");

        }
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        // The temporary paths are declared before the try so the finally block can delete whatever
        // was created before a failure; a path still null just fails the File.Exists check there.
        string FilePath = null;
        string picturePath = null;
        string RelativePath = null;
        try
        {
            System.Text.StringBuilder sbBuilder = new System.Text.StringBuilder();
            string FullFilename = Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
            string FileName = Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            // The upload is first saved under the web path from SaveCSV, in a name of the server's
            // own choosing, not the client's. The file the database reads is written under SaveCSVsql.
            RelativePath = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"], Path.GetRandomFileName());

            OFDSelectFile.SaveAs(MapPath(RelativePath));
            FileInfo oFileInfoOrginal = new FileInfo(MapPath(RelativePath));
            // The database-side copy keeps the client's file name but sits under SaveCSVsql.
            // picturePath is a fixed name in the same folder for the signature list.
            FilePath = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], FileName);
            picturePath = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], "picturepath.csv");

            // For index 0 the whole file is read into memory and every tilde becomes a pipe, so a
            // line a~b~c is written as a|b|c to a .csv file whose path goes to SP_Import_DPA5. Any
            // other choice is parsed by ReadCSV instead.
            if (ddlChooseFormat.SelectedIndex == 0)
            {
                FilePath = Path.ChangeExtension(FilePath, ".csv");

                string outputLine;
                using (StreamReader sr = new StreamReader(oFileInfoOrginal.ToString()))
                {
                    outputLine = sr.ReadToEnd();
                    outputLine = outputLine.Replace('~', '|');
                }

                StreamWriter swCsv = new StreamWriter(FilePath);

                swCsv.Write(outputLine);
                swCsv.Close();

                // Without a userid nothing is imported and no status is set, though the rewritten
                // file is still removed in finally.
                if (Session["userid"] != null)
                {
                    ClearArray();
                    // Set value for all Input Properties
                    InputName[0] = "FilePath";
                    InputName[1] = "Module";
                    InputName[2] = "ModifyUser";
                    InputType[0] = "V";
                    InputType[1] = "V";
                    InputType[2] = "V";

                    InputValue[0] = FilePath.Trim();
                    InputValue[1] = "DPA5";
                    InputValue[2] = Session["userid"].ToString();

                    dt = SQLProcedures.SelectProcedureArr("SP_Import_DPA5", InputName, InputType, InputValue);
                    if (CheckBox1.Checked == true)
                    {
                        for (int cout = 0; cout < dt.Rows.Count; cout++)
                        {
                            // SaveCSVsql is joined to the folder name by plain concatenation, so
                            // the setting needs a trailing separator. Each name is searched twice,
                            // once with prefix p and once with prefix b, and every hit accumulates
                            // in sbBuilder.
                            getDirectoryFiles(dt.Rows[cout][0].ToString(), (System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"] + "CDSL Signatures"), sbBuilder, "p");
                            getDirectoryFiles(dt.Rows[cout][0].ToString(), (System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"] + "CDSL Signatures"), sbBuilder, "b");
                        }
                        // The collected records are written even when nothing matched, giving an
                        // empty list file.
                        StreamWriter swCsv1 = new StreamWriter(picturePath);
                        swCsv1.Write(sbBuilder);
                        swCsv1.Close();
                        // Only index 0 changes, so SP_Import_signature receives the same FilePath,
                        // Module and ModifyUser names, with Module still DPA5 and the path now
                        // pointing at the signature list.
                        InputValue[0] = picturePath.Trim();
                        SQLProcedures.SelectProcedureArr("SP_Import_signature", InputName, InputType, InputValue);
                    }
                    importstatus.Text = "File " + FileName + " Successfully Updated ";
                }
            }
            else
            {
                // CopyTo without overwrite throws if a file of that name already exists under
                // SaveCSVsql; the catch then shows the exception text.
                oFileInfoOrginal.CopyTo(FilePath);
                DataSet dsTables = ReadCSV(FilePath);

                // ReadCSV returns null for a file with no lines, and in that case nothing is sent
                // and no status is shown.
                if (Session["userid"] != null && dsTables != null)
                {
                    ClearArray();
                    // Set value for all Input Properties
                    InputName[0] = "FileXML";
                    InputName[1] = "UserID";
                    InputType[0] = "V";
                    InputType[1] = "I";

                    InputValue[0] = dsTables.GetXml();
                    InputValue[1] = Session["userid"].ToString();

                    dt = SQLProcedures.SelectProcedureArr("Import_CdslClientMaster", InputName, InputType, InputValue);

                    if (dt.Rows.Count > 0)
                    {
                        if (CheckBox1.Checked == true)
                        {
                            for (int cout = 0; cout < dt.Rows.Count; cout++)
                            {
                                getDirectoryFiles(dt.Rows[cout][0].ToString(), (System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"] + "CDSL Signatures"), sbBuilder, "p");
                                getDirectoryFiles(dt.Rows[cout][0].ToString(), (System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"] + "CDSL Signatures"), sbBuilder, "b");
                            }
                            StreamWriter swCsv3 = new StreamWriter(picturePath);
                            swCsv3.Write(sbBuilder);
                            swCsv3.Close();
                            // In this branch the parameter order differs from the DPA5 branch:
                            // Module comes first with DPS8, then the signature list path and the
                            // user.
                            ClearArray();
                            InputName[0] = "Module";
                            InputName[1] = "FilePath";
                            InputName[2] = "ModifyUser";
                            InputType[0] = "V";
                            InputType[1] = "V";
                            InputType[2] = "V";

                            InputValue[0] = "DPS8";
                            InputValue[1] = picturePath.Trim();
                            InputValue[2] = Session["userid"].ToString();
                            SQLProcedures.SelectProcedureArr("SP_Import_signature", InputName, InputType, InputValue);
                        }
                        // The procedure can return a message in the first cell. Any text
                        // containing Importable is shown as it is, in place of the success line.
                        if (dt.Rows[0][0].ToString().Contains("Importable"))
                        {
                            importstatus.Text = dt.Rows[0][0].ToString();
                        }
                        else
                        {
                            importstatus.Text = "File " + FileName + " Successfully Updated ";
                        }
                    }
                    else
                    {
                        // An empty result is reported as a browser alert rather than in
                        // importstatus.
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "STATUS", "alert('Unable To Insert Record.\\n Please Check Your File Format.\\n Then Retry');", true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure while reading, copying or calling a procedure ends here, with the
            // exception text shown first.
            importstatus.Text = ex.Message + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
        finally
        {
            // Temporary files are removed whether or not an exception occurs, so a failed import
            // leaves no copy behind to block the next one.
            if (System.IO.File.Exists(FilePath) == true)
            {
                System.IO.File.Delete(FilePath);
            }
            if (System.IO.File.Exists(picturePath) == true)
            {
                System.IO.File.Delete(picturePath);
            }
            if (RelativePath != null && System.IO.File.Exists(MapPath(RelativePath)) == true)
            {
                System.IO.File.Delete(MapPath(RelativePath));
            }
        }
    }

    /// <summary>
    /// Copies the first bitmap in path whose name starts with type followed by name into the site's
    /// CDSL_Signatures folder as type+name.bmp, and appends one record for it; with no match it
    /// does nothing. For type p and name 1234 it searches p1234*.bmp, copies the hit to p1234.bmp
    /// and appends p,1234,CDSL_Signatures/p1234.bmp; records are separated by semicolons, not
    /// newlines.
    /// </summary>
    private void getDirectoryFiles(string name, string path, System.Text.StringBuilder strBuilder, string type)
    {
        // Names that are empty, contain characters not allowed in a file name, or contain .. are
        // skipped, so the name can only form a plain file name.
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains(".."))
        {
            return;
        }
        string[] fileEntries = Directory.GetFiles(path, type + name + "*.bmp");
        if (fileEntries.Length > 0)
        {
            // The status label is overwritten with each found path, but BtnSave_Click replaces it
            // afterwards on success.
            importstatus.Text = fileEntries[0];
            string NewFilePath;
            string RelativePathSave = type + name + ".bmp";
            string signatureFolder = Path.GetFullPath(MapPath("..\\Documents\\CDSL_Signatures\\"));
            NewFilePath = Path.GetFullPath(Path.Combine(signatureFolder, RelativePathSave));
            // The resolved target must sit directly in the signature folder. The trimmed directory
            // paths are compared without regard to case, so a name that would land anywhere else
            // is dropped.
            if (!string.Equals(Path.GetDirectoryName(NewFilePath).TrimEnd(Path.DirectorySeparatorChar), signatureFolder.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            FileInfo oFileInfoOrginal = new FileInfo(fileEntries[0]);
            // Overwrite is allowed, so a later import replaces an earlier signature of the same
            // name.
            oFileInfoOrginal.CopyTo(NewFilePath, true);
            strBuilder.Append(type + "," + name + ",CDSL_Signatures/" + RelativePathSave + ";");
        }
    }

    /// <summary>
    /// Nulls the leading entries of each parameter array, so names and values from the previous
    /// procedure call are not sent with the next one.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    /// <summary>
    /// Parses a tilde-separated file into one table whose XML BtnSave_Click sends to the database,
    /// returning null when the file has no lines. Columns are named Col1 onward up to the widest
    /// line, plus RowRef: lines of 3 and 5 fields give Col1 to Col5, and the shorter line is padded
    /// with empty strings.
    /// </summary>
    private DataSet ReadCSV(String FilePath)
    {
        DataSet ds = new DataSet();
        DataTable DtCSV = new System.Data.DataTable();
        String ColumnName = String.Empty;
        int iRefRow = 1;

        string[] FileLines = File.ReadAllLines(FilePath);

        DtCSV = ds.Tables.Add();


        int Columns = 0;
        foreach (string Line in FileLines)
        {
            if (Columns < Line.Split('~').Length)
            {
                Columns = Line.Split('~').Length;
            }
        }
       
        for (int i = 0; i < Columns; i++)
        {
            ColumnName = "Col" + (i + 1);
            DtCSV.Columns.Add(new DataColumn(ColumnName, typeof(System.String)));
        }

        DtCSV.Columns.Add(new DataColumn("RowRef", typeof(System.String)));
        foreach (string csvLine in FileLines)
        {
            DataRow drCSV = DtCSV.NewRow();
            String[] sa = csvLine.Split('~');

            int iCol;
            for (iCol = 0; iCol < sa.Length; iCol++)
            {

                 // Single quotes are removed from every field.
                 drCSV[iCol] = sa[iCol].Replace("'", "");
            }
            
            // After padding, iCol equals Columns, which is the index of RowRef, the column the
            // steps below fill.
            for (; iCol < Columns; iCol++)
            {
                drCSV[iCol] = "";
            }

            // RowRef groups lines. iRefRow starts at 1, each line whose first field is 00 raises
            // it and takes the new value, the lines after it share that value, and H and T lines
            // get their own letter: H, 00, 01, 00, 02, T become H, 2, 2, 3, 3, T.
            if (drCSV[0].ToString().Trim() == "00")
            {
                drCSV[iCol] = (iRefRow += 1);
            }
            else if (drCSV[0].ToString().Trim() == "H" || drCSV[0].ToString().Trim() == "T")
            {
                drCSV[iCol] = drCSV[0].ToString().Trim();
            }
            else
            {
                drCSV[iCol] = iRefRow;
            }

            DtCSV.Rows.Add(drCSV);
        }
        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            // The table name becomes each row's element name in the XML that GetXml produces.
            ds.Tables[0].TableName = "Import_DPB9";
            return ds;
        }
        else
        {
            return null;
        }
    }

}
