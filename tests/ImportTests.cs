/*
 * Uploads BO files in the DPA5 and DPB9 formats to the CDSL import page, then checks the status
 * text, the Master_CdslBO and signature tables, and the files served under Documents. Signature
 * bitmaps are written into the server's SQL folder before an import. A successful import then
 * serves them from Documents/CDSL_Signatures, dropping the suffix that follows the BO id. The last
 * test checks the message for an empty file, and that a failed import leaves no copy of the
 * upload, so the same file name can be imported again.
 */
using System.Text;
using Xunit;

public class ImportTests
{
    const string Page = "management/Import_cdslBODetails.aspx";
    /// <summary>
    /// Signature bitmaps are placed in the CDSL Signatures subfolder of this folder.
    /// </summary>
    const string SqlFolder = "/tmp/backoffice-sql/";   // SaveCSVsql in src/web.config

    static Browser Import(string format, string fileName, string text, bool signatures = false)
    {
        var page = new Browser().SignIn().Get(Page);
        // When signatures is true, CheckBox1 is posted as on.
        return page.PostFile("OFDSelectFile", fileName, Encoding.UTF8.GetBytes(text), ("ddlChooseFormat", format),
            ("CheckBox1", signatures ? "on" : null), ("BtnSave", "Import"));
    }

    /// <summary>
    /// Singleline lets the status span cross line breaks, and when nothing matches, Groups[1].Value
    /// is an empty string.
    /// </summary>
    static string Status(Browser page) => System.Text.RegularExpressions.Regex.Match(page.Html, "<span id=\"importstatus\">(.*?)</span>", System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value;

    static byte[] WaitingBitmap(string name)
    {
        // The bytes are BM followed by the file name, so each bitmap is distinct and its served
        // copy can be compared byte for byte.
        byte[] bitmap = Encoding.ASCII.GetBytes("BM" + name);
        File.WriteAllBytes(SqlFolder + "CDSL Signatures/" + name, bitmap);
        return bitmap;
    }

    [Fact]
    public void Dpa5FileImportsItsBOsAndTheirSignatures()
    {
        byte[] p = WaitingBitmap("p1201090000000011_2026.bmp"), b = WaitingBitmap("b1201090000000011_2026.bmp");
        var page = Import("DPA5", "dpa5.txt", "1201090000000011~Kavita Joshi~ABCPJ1234K~12 Lake Road Pune\n1201090000000022~Sanjay Gupta~BCDPG2345L~4 Hill View Nashik\n", true);
        Assert.Equal("File dpa5.txt Successfully Updated ", Status(page));
        Assert.Equal("Sanjay Gupta", Database.Scalar("select BO_Name from Master_CdslBO where BO_ID = '1201090000000022' and BO_Module = 'DPA5'"));
        // The stored path drops the suffix after the BO id, and the served file name below does
        // the same.
        Assert.Equal("CDSL_Signatures/b1201090000000011.bmp", Database.Scalar("select Signature_Path from Master_CdslBOSignature where BO_ID = '1201090000000011' and Signature_Type = 'b'"));
        Assert.Equal(p, page.Bytes("Documents/CDSL_Signatures/p1201090000000011.bmp"));
        Assert.Equal(b, page.Bytes("Documents/CDSL_Signatures/b1201090000000011.bmp"));
    }

    [Fact]
    public void Dpb9FileImportsItsBOsAndTheirSignatures()
    {
        byte[] p = WaitingBitmap("p1201090000000033.bmp");
        // The text has an H header and a T trailer line. Each 00 line starts a BO with its id and
        // name, and the 01 line after it gives that BO's address.
        var page = Import("DPB9", "dpb9.txt", "H~20261211~2\n00~1201090000000033~Farah Khan~CDEPK3456M\n01~7 Marine Drive Mumbai\n00~1201090000000044~Joseph D'Souza~DEFPD4567N\n01~9 Church Street Goa\nT~2\n", true);
        Assert.Equal("File dpb9.txt Successfully Updated ", Status(page));
        // The apostrophe in the name is removed on import, and the 01 line becomes the address.
        Assert.Equal("Joseph DSouza|9 Church Street Goa", Database.Scalar("select BO_Name || '|' || BO_Address from Master_CdslBO where BO_ID = '1201090000000044' and BO_Module = 'DPB9'"));
        // Signatures loaded with a DPB9 file are recorded under the module DPS8.
        Assert.Equal("DPS8", Database.Scalar("select Signature_Module from Master_CdslBOSignature where BO_ID = '1201090000000033' and Signature_Type = 'p'"));
        Assert.Equal(p, page.Bytes("Documents/CDSL_Signatures/p1201090000000033.bmp"));
    }

    [Fact]
    public void NothingImportableIsReportedAndAFailedImportLeavesNoCopyToBlockARetry()
    {
        Assert.Contains("Importable", Status(Import("DPB9", "empty.txt", "H~20261211~0\nT~0\n")));

        // The extra characters at the end of the last field make this import fail, and the status
        // ends with the retry message.
        Assert.EndsWith("<br>Error importing. Please try again", Status(Import("DPB9", "retry.txt", "H~20261211~1\n00~1201090000000055~Ravi Iyer~ABCPI1234KXYZ\nT~1\n")));
        Assert.False(File.Exists(SqlFolder + "retry.txt"));
        // The failed file must not be served from Documents either.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, new HttpClient().GetAsync(new Uri(Browser.Site, "Documents/retry.txt")).Result.StatusCode);
        // The same file name, with the line corrected, then imports.
        Assert.Equal("File retry.txt Successfully Updated ", Status(Import("DPB9", "retry.txt", "H~20261211~1\n00~1201090000000055~Ravi Iyer~ABCPI1234K\nT~1\n")));
    }
}
