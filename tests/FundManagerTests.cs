/*
 * Drives the fund manager page with a signed-in Browser, posting grid commands and edit-form
 * fields, then checks the returned HTML and the Trans_FundManager table. The tests cover adding,
 * editing and deleting a row, refusing empty or duplicate managers through both the Save button
 * and the grid's UPDATEEDIT callback, and the reply to an expired session. Post changes the
 * Browser in place, as the ignored return values show. Later steps therefore act on the page and
 * form left by earlier ones.
 */
using Xunit;

public class FundManagerTests
{
    /// <summary>
    /// Form is the prefix of the grid's edit-form field names, and control ids such as txtDateFrom
    /// are joined onto it.
    /// </summary>
    const string Page = "management/IFS_FundManagers.aspx", Grid = "IFSFMDetailsGrid", Form = "IFSFMDetailsGrid$ef$";

    /// <summary>
    /// Posts back with the grid as event target, so the server runs the command string, for example
    /// ADDNEWROW, STARTEDIT|1 or CUSTOMCALLBACK|Delete~id.
    /// </summary>
    static Browser GridCommand(Browser page, string command) => page.Post(("__EVENTTARGET", Grid), ("__EVENTARGUMENT", command));

    /// <summary>
    /// The manager code goes in the hidden field, not the visible name box. Dates are dd-MM-yyyy,
    /// and button picks which save control is posted.
    /// </summary>
    static Browser Save(Browser page, string manager, string from = "01-02-2026", string to = "30-06-2026", string button = "btnUpdate") =>
        page.Post((Form + "txtFundManager_hidden", manager), (Form + "txtDateFrom", from), (Form + "txtDateTo", to), (Form + button, "Save"));

    /// <summary>
    /// where is joined straight into the query text, so callers pass complete SQL conditions with
    /// quoted literals.
    /// </summary>
    static long Rows(string where) => (long)Database.Scalar("select count(*) from Trans_FundManager where " + where);

    [Fact]
    public void AddEditAndDelete()
    {
        var page = new Browser().SignIn().Get(Page);
        Assert.Contains("<span id=\"lblName\">Asha Rao</span>", page.Html);
        Assert.Equal("F", page.Value("hdnRights"));
        Assert.Contains("<td>Vikram Shah</td><td>01-01-2026</td>", page.Html);

        // A successful add answers with RefreshPage(); and the list is then fetched again to see
        // the new row.
        Assert.Contains("RefreshPage();", Save(GridCommand(page, "ADDNEWROW"), "FM00000002").Html);
        Assert.Contains("<td>Nisha Menon</td><td>01-02-2026</td><td>30-06-2026</td>", page.Get(Page).Html);

        // Row index 1 is the row added above, and the edit form must carry both its name and code.
        GridCommand(page, "STARTEDIT|1");
        Assert.Equal("Nisha Menon", page.Value(Form + "txtFundManager"));
        Assert.Equal("FM00000002", page.Value(Form + "txtFundManager_hidden"));
        Save(page, "FM00000003", "01-03-2026", "31-03-2026");
        Assert.Equal(1, Rows("FundManager_IfsCode = 'IFS0000001' and FundManager_FMID = 'FM00000003' and FundManager_DateFrom = '2026-03-01' and FundManager_ModifyUser = 1"));
        // Editing replaces the manager on the same row, so the old code no longer exists for this
        // IFS.
        Assert.Equal(0, Rows("FundManager_IfsCode = 'IFS0000001' and FundManager_FMID = 'FM00000002'"));

        GridCommand(page.Get(Page), "STARTEDIT|1");
        // Saving the same manager again with new dates must not count as a duplicate of the row
        // itself.
        Assert.DoesNotContain("Already Exists", Save(page, "FM00000003", "01-04-2026", "30-04-2026").Html);
        Assert.Equal(1, Rows("FundManager_FMID = 'FM00000003' and FundManager_DateFrom = '2026-04-01' and FundManager_DateTo = '2026-04-30'"));

        int id = (int)Database.Scalar("select FundManager_ID from Trans_FundManager where FundManager_FMID = 'FM00000003'");
        // The delete goes through the custom callback, keyed by the database id read just above.
        GridCommand(page.Get(Page), "CUSTOMCALLBACK|Delete~" + id);
        Assert.Equal(0, Rows("FundManager_FMID = 'FM00000003'"));
        Assert.DoesNotContain("<td>Arjun Das</td>", page.Html);
    }

    [Fact]
    public void EmptyAndExistingManagersAreRefusedOnBothSavePaths()
    {
        // This test uses a second IFS, so the row count below reflects only this test's save.
        var page = GridCommand(new Browser().SignIn(ifs: "IFS0000002").Get(Page), "ADDNEWROW");
        // The warning must appear only after an empty save, not on the blank form.
        Assert.DoesNotContain("Please choose a fund manager.", page.Html);
        Assert.Contains("Please choose a fund manager.", Save(page, "").Html);

        Save(page, "FM00000001", button: "btnUpdate");
        Assert.Equal(1, Rows("FundManager_IfsCode = 'IFS0000002'"));
        Assert.Contains("alert('This Combination Already Exists!')", Save(page, "FM00000001").Html);

        // UPDATEEDIT saves through the grid callback instead of a button, and it has its own
        // messages for empty and existing managers.
        page.Post((Form + "txtFundManager_hidden", ""), ("__EVENTTARGET", Grid), ("__EVENTARGUMENT", "UPDATEEDIT"));
        Assert.Contains("Please Enter Fund Manager.", page.Html);
        page.Post((Form + "txtFundManager_hidden", "FM00000001"), ("__EVENTTARGET", Grid), ("__EVENTARGUMENT", "UPDATEEDIT"));
        Assert.Contains("This Fund Manager Already Exists!", page.Html);
        page.Post((Form + "txtFundManager_hidden", "FM00000002"), ("__EVENTTARGET", Grid), ("__EVENTARGUMENT", "UPDATEEDIT"));
        // Only the hidden code is posted here, so the stored end date comes from the value Save
        // put in the form earlier.
        Assert.Equal(1, Rows("FundManager_IfsCode = 'IFS0000002' and FundManager_FMID = 'FM00000002' and FundManager_DateTo = '2026-06-30'"));
        Assert.Contains("<td>Nisha Menon</td>", page.Html);

        GridCommand(page, "STARTEDIT|1");
        // Cancel answers with OldState();, and CANCELEDIT closes the edit form, so its field is
        // gone.
        Assert.Contains("OldState();", page.Post((Form + "btnCancel", "Cancel")).Html);
        Assert.Null(GridCommand(page, "CANCELEDIT").Value(Form + "txtFundManager"));
    }

    [Fact]
    public void AnExpiredSessionSignsOff()
    {
        var page = GridCommand(new Browser().SignIn().Get(Page), "ADDNEWROW");
        // Only the URL, HTML and form fields are copied into a fresh Browser, so the callback
        // carries the page's form but not the sign-in.
        var expired = new Browser { Url = page.Url, Html = page.Html, Form = new Dictionary<string, string>(page.Form) };
        Assert.Contains("SignOff();", GridCommand(expired, "CANCELEDIT").Html);
    }
}
