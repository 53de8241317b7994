/*
 * Tests the stamp rate form, opened with id=ADD for a new row or with a row id to edit one. The
 * add test covers its defaults, the rejection of a non-numeric rate, duplicate refusal, and
 * logging of the old row when an edit is saved. Results are read from Config_StampRates and
 * Config_StampRates_Log. One Browser is carried from the add through to the edit, so each post
 * builds on the form left by the one before.
 */
using Xunit;

public class StampRateTests
{
    const string Page = "management/Stamp/FORates.aspx";

    /// <summary>
    /// where is joined straight into the query, so callers pass complete conditions.
    /// </summary>
    static long Count(string where) => (long)Database.Scalar("select count(*) from Config_StampRates where " + where);

    [Fact]
    public void AddThenEditLogsTheOldRow()
    {
        // Without a sign-in the page answers with SignOff();.
        Assert.Contains("SignOff();", new Browser().Get(Page + "?id=ADD").Html);
        var page = new Browser().SignIn().Get(Page + "?id=ADD");
        // The company list is disabled and preset, and the segment is preset to NSE-CM.
        Assert.Matches("<select name=\"ddlcmpname\"[^>]*disabled", page.Html);
        Assert.Contains("<option value=\"COR0000001\" selected=\"selected\">", page.Html);
        Assert.Contains("<option value=\"1\" selected=\"selected\">NSE-CM", page.Html);
        Assert.Equal(DateTime.Now.ToString("dd-MM-yyyy"), page.Value("Dateedit"));
        Assert.Equal("All", page.Value("ddlcharge"));
        Assert.Equal("No", page.Value("ddlauction"));

        // A non-numeric rate makes the save fail with an alert, keeps the window open and writes
        // no row.
        page.Post(("Dateedit", "01-06-2026"), ("txtdelpurchase", "abc"), ("txtGroup_hidden", "CG01"), ("btnSave", "Save"));
        Assert.DoesNotContain("editwin.close()", page.Html);
        Assert.Contains("alert('Unable To Save.", page.Html);
        Assert.Equal(0, Count("StampRates_DateFrom = '2026-06-01'"));

        page.Post(("Dateedit", "01-06-2026"), ("txtdelpurchase", "0.02"), ("txtdelsale", "0.005"), ("txtGroup", "Retail[CG01]"),
            ("txtGroup_hidden", "CG01"), ("ddlrmainacc", "SYSTM00041"), ("btnSave", "Save"));
        string where = "StampRates_ChargeGroupID = 'CG01' and StampRates_DateFrom = '2026-06-01'";
        Assert.Equal(1, Count(where + " and StampRates_RateDelBuy = 0.02 and StampRates_GnAcCodeControl = 'SYSTM00041' and StampRates_CompanyID = 'COR0000001' and StampRates_ExchangeSegmentID = 1"));

        // Posting Save again with the form unchanged is refused with an empty alert and still
        // leaves one row.
        page.Post(("btnSave", "Save"));
        Assert.Contains("ALERT('')", page.Html);
        Assert.Equal(1, Count(where));

        int id = (int)Database.Scalar("select StampRates_ID from Config_StampRates where " + where);
        page.Get(Page + "?id=" + id);
        // In edit mode the start date is shown but disabled.
        Assert.Matches("<input [^>]*value=\"01-06-2026\"[^>]*disabled", page.Html);
        // Rates come back with six decimal places.
        Assert.Equal("0.020000", page.Value("txtdelpurchase"));
        Assert.Equal("Retail[CG01]", page.Value("txtGroup"));
        Assert.Equal("SYSTM00041", page.Value("ddlrmainacc"));

        page.Post(("txtdelpurchase", "0.025"), ("btnSave", "Save"));
        Assert.Equal(1, Count(where + " and StampRates_RateDelBuy = 0.025 and StampRates_ModifyUser = 1"));
        // The log keeps the rate from before the edit under status U, with $1 bound to the row id.
        Assert.Equal(0.02m, Database.Scalar("select StampRates_RateDelBuy from Config_StampRates_Log where StampRates_ID = $1 and StampRates_Status = 'U'", id));
    }

    [Fact]
    public void SegmentCallbackSaysWhetherTheCompanyTradesInASegment()
    {
        var page = new Browser().SignIn().Get(Page + "?id=ADD");
        // The callback answers Segment~ followed by Y or N for the company code sent.
        Assert.Equal("Segment~Y", page.Callback("__Page", "Segment~COR0000001"));
        Assert.Equal("Segment~N", page.Callback("__Page", "Segment~COR0000002"));
    }
}
