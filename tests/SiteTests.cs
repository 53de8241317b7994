/*
 * Checks site-wide behaviour: the DGCX charges page disables or enables its General tab by the
 * onoff query value, and pages send users who have not signed in, or who lack the page's right,
 * back to Default.aspx.
 */
using Xunit;

public class SiteTests
{
    [Fact]
    public void DgcxDisablesTheGeneralTabForOffAndEnablesItForOn()
    {
        var browser = new Browser();
        Assert.Matches("dxtc-disabled\"[^>]*>General<", browser.Get("management/BrkCharges/dgcx.aspx?onoff=Off").Html);
        string on = browser.Get("management/BrkCharges/dgcx.aspx?onoff=on").Html;
        // With on, the tab renders as a plain link, and no disabled class is left anywhere on the
        // page.
        Assert.Contains(">General</a>", on);
        Assert.DoesNotContain("dxtc-disabled", on);
    }

    [Fact]
    public void SignedInUserOpensAGrantedPage()
    {
        var browser = new Browser().SignIn();
        Assert.Contains("Signed in as", browser.Html);
        // The final URL after any redirect shows that the page itself opened.
        Assert.EndsWith("/management/Import_cdslBODetails.aspx", browser.Get("management/Import_cdslBODetails.aspx").Url.AbsolutePath);
    }

    [Fact]
    public void UserWithoutTheRightAndAPageOpenedWithoutSignInGoBackToTheStartPage()
    {
        Assert.EndsWith("/Default.aspx", new Browser().Get("management/Import_cdslBODetails.aspx").Url.AbsolutePath);
        // User 2 signs in but does not hold the right for the import page.
        var guest = new Browser().SignIn(user: "2");
        Assert.EndsWith("/Default.aspx", guest.Get("management/Import_cdslBODetails.aspx").Url.AbsolutePath);
    }
}
