/*
 * Plays a browser against the running site with one HttpClient, whose cookie container carries
 * cookies across calls. After each GET or form post, Load keeps the reply's HTML and final URL and
 * scrapes the form fields again, so every post starts from the last page's values. Posts go to the
 * form's action, resolved against that URL.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the running site as a browser does: GET a page, POST its form back with its fields.
public class Browser
{
    public static readonly Uri Site = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/");
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Site };

    public Uri Url;
    public string Html;
    public Dictionary<string, string> Form = new Dictionary<string, string>();

    public Browser Get(string url)
    {
        return Load(http.GetAsync(url).Result);
    }

    // Posts the form back with the given fields changed; a null value leaves a field out.
    public Browser Post(params (string name, string value)[] changes)
    {
        var fields = new Dictionary<string, string>(Form);
        foreach (var (name, value) in changes)
        {
            if (value == null) fields.Remove(name); else fields[name] = value;
        }
        return Load(http.PostAsync(FormAction(), new FormUrlEncodedContent(fields)).Result);
    }

    public Browser PostFile(string field, string fileName, byte[] data, params (string name, string value)[] changes)
    {
        var content = new MultipartFormDataContent();
        var fields = new Dictionary<string, string>(Form);
        foreach (var (name, value) in changes)
        {
            if (value == null) fields.Remove(name); else fields[name] = value;
        }
        foreach (var pair in fields) content.Add(new StringContent(pair.Value), pair.Key);
        // The file part goes after the form fields; the changes apply only to those fields.
        content.Add(new ByteArrayContent(data), field, fileName);
        return Load(http.PostAsync(FormAction(), content).Result);
    }

    // A client callback (ICallbackEventHandler) of the page; gives its reply.
    public string Callback(string target, string argument)
    {
        var fields = new Dictionary<string, string>(Form) { ["__CALLBACKID"] = target, ["__CALLBACKPARAM"] = argument };
        string reply = http.PostAsync(FormAction(), new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        // Keeps the text after the first '|', so "0|done" gives "done". A reply without '|' comes
        // back whole, since IndexOf gives -1.
        return reply.Substring(reply.IndexOf('|') + 1);
    }

    public Browser SignIn(string user = "1", string segment = "1", string settlement = "2026241N", string company = "COR0000001", string ifs = "IFS0000001")
    {
        Get("Default.aspx");
        // Load never scrapes submit inputs, so the button's name is sent explicitly for the page
        // to raise its click.
        return Post(("ddlUser", user), ("ddlSegment", segment), ("ddlSettlement", settlement), ("ddlCompany", company), ("ddlIFS", ifs), ("btnSignIn", "Sign in"));
    }

    public byte[] Bytes(string url)
    {
        return http.GetByteArrayAsync(url).Result;
    }

    public string Value(string name)
    {
        return Form.TryGetValue(name, out string v) ? v : null;
    }

    Uri FormAction()
    {
        // Takes the first form's action, with entities such as &amp; decoded. A page without a
        // form gives an empty action, which resolves to the current Url.
        string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        return new Uri(Url, action);
    }

    Browser Load(HttpResponseMessage response)
    {
        Html = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, Html);
        // RequestMessage is the last request sent, so after a redirect Url is the page finally
        // loaded.
        Url = response.RequestMessage.RequestUri;
        Form.Clear();
        // Group 3 runs up to the next input, select or textarea tag, or up to a closing select or
        // textarea tag, which gives a select's options or a textarea's text.
        foreach (Match m in Regex.Matches(Html, @"<(input|select|textarea)\b([^>]*)>(.*?)(?=<(?:input|select|textarea|/select|/textarea)\b|$)", RegexOptions.Singleline))
        {
            string tag = m.Groups[1].Value, attributes = m.Groups[2].Value;
            string name = Attribute(attributes, "name"), type = Attribute(attributes, "type") ?? "text";
            if (name == null || attributes.Contains("disabled") || type == "submit" || type == "button" || type == "file")
            {
                continue;
            }
            if (tag == "select")
            {
                // The selected attribute may come before or after value, so either group matches.
                // With nothing selected the first option is used, and with no options the value is
                // empty.
                var selected = Regex.Match(m.Groups[3].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
                var first = Regex.Match(m.Groups[3].Value, "<option[^>]*value=\"([^\"]*)\"");
                Form[name] = WebUtility.HtmlDecode(selected.Success ? selected.Groups[1].Value + selected.Groups[2].Value : first.Groups[1].Value);
            }
            else if (tag == "textarea")
            {
                Form[name] = WebUtility.HtmlDecode(m.Groups[3].Value);
            }
            else if ((type != "checkbox" && type != "radio") || attributes.Contains("checked"))
            {
                // Unchecked checkboxes and radios are left out; a checked checkbox without a value
                // sends "on".
                Form[name] = WebUtility.HtmlDecode(Attribute(attributes, "value") ?? (type == "checkbox" ? "on" : ""));
            }
        }
        return this;
    }

    static string Attribute(string attributes, string name)
    {
        Match m = Regex.Match(attributes, @"\b" + name + "=\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }
}
