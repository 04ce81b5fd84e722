/*
 * End-to-end tests that start the site, drive it over HTTP as a browser would, and check both the
 * returned HTML and the rows left in the database. One Site fixture, shared by every test in the
 * class, launches start.sh with the test data and waits until the BlackBox page answers with a
 * redirect. Each test makes its own HttpClient, whose cookie container carries that test's
 * session; most tests sign in through the Default page's postback and then read BlackBox.aspx.
 * Scalar queries the database directly, bypassing the site, to check what the site wrote.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Starts the site through start.sh with tests/data.sql, and stops it after the tests.
public class Site : IDisposable
{
    public const string Address = "http://127.0.0.1:8089";
    readonly Process start;

    public Site()
    {
        // Climbs four folders from the test binary's folder, for example from tests/bin/Debug/net
        // to the folder that holds start.sh and tests/.
        string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        var info = new ProcessStartInfo("bash", "start.sh tests/data.sql") { WorkingDirectory = root, UseShellExecute = false };
        info.EnvironmentVariables["PORT"] = "8089";
        start = Process.Start(info);
        for (int tries = 0; ; tries++)
        {
            try
            {
                // A Found redirect shows the guard is answering. A refused connection surfaces as
                // AggregateException and is swallowed only while tries is under 180 and start.sh
                // still runs; otherwise it escapes and the fixture fails.
                if (SiteTests.Browser().GetAsync("/BlackBox.aspx").Result.StatusCode == HttpStatusCode.Found)
                    return;
            }
            catch (AggregateException) when (tries < 180 && !start.HasExited)
            {
            }
            Thread.Sleep(1000);
        }
    }

    public void Dispose()
    {
        // Sends SIGTERM to the bash process, then waits at most 30 seconds for it to end.
        Process.Start("kill", "-TERM " + start.Id).WaitForExit();
        start.WaitForExit(30000);
    }
}

public class SiteTests : IClassFixture<Site>
{
    public static HttpClient Browser()
    {
        // Redirects are not followed, so tests can assert the 302 Location themselves. A fresh
        // cookie container per client keeps each test's session apart.
        var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
        return new HttpClient(handler) { BaseAddress = new Uri(Site.Address) };
    }

    // Posts a page back as a browser does: its hidden fields, with the given names and values.
    static HttpResponseMessage PostBack(HttpClient browser, string path, string page, params string[] fields)
    {
        // The pattern expects the attribute order type, name, id, value. Values are HTML-decoded
        // because the page escapes them, and the server expects the raw text back.
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value))).ToList();
        // fields alternate name and value; an odd count makes fields[i + 1] throw.
        for (int i = 0; i < fields.Length; i += 2)
            form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
        return browser.PostAsync(path, new FormUrlEncodedContent(form)).Result;
    }

    static HttpClient SignIn(string usercode)
    {
        HttpClient browser = Browser();
        string page = browser.GetStringAsync("/Default.aspx").Result;
        HttpResponseMessage answer = PostBack(browser, "/Default.aspx", page, "txtUserCode", usercode, "btnLogin", "Sign in");
        // A successful sign-in redirects to /BlackBox.aspx; the session cookie set with that
        // redirect stays in browser for later requests.
        Assert.Equal("/BlackBox.aspx", answer.Headers.Location.OriginalString);
        return browser;
    }

    static string Scalar(string sql)
    {
        using (var con = new SqlConnection("Data Source=127.0.0.1,11433;User ID=blackbox;Password=blackbox"))
        {
            con.Open();
            // Convert.ToString turns both null and DBNull into "", so an empty string means no row
            // or a NULL value.
            return Convert.ToString(new SqlCommand(sql, con).ExecuteScalar());
        }
    }

    [Fact]
    public void GuardSendsVisitorWithNoSessionToSignIn()
    {
        HttpResponseMessage answer = Browser().GetAsync("/BlackBox.aspx").Result;
        Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
        Assert.Equal("/Default.aspx", answer.Headers.Location.OriginalString);
    }

    [Fact]
    public void HeaderOfStaffMemberShowsCommonCollegeNameColourPhotoAndPost()
    {
        HttpClient browser = SignIn("staff1");
        string page = browser.GetStringAsync("/BlackBox.aspx").Result;
        Assert.Contains(">SEC Engineering</span>", page);
        Assert.Contains("background-color:#3366cc;", page);
        // The staff photo is referenced twice on the page, and both references must carry the
        // staff code.
        Assert.Equal(2, Regex.Matches(page, "src=\"Handler/staffphoto.ashx\\?staff_code=S001\"").Count);
        Assert.Contains(">Anitha R</span>", page);
        Assert.Contains(">Professor</span>", page);
        Assert.Contains(">CSE</span>", page);
        byte[] photo = browser.GetByteArrayAsync("/Handler/staffphoto.ashx?staff_code=S001").Result;
        // The whole array is compared, so the handler must pass the stored bytes through
        // unchanged.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0xFF }, photo);
    }

    [Fact]
    public void HeaderOfUserWithNoStaffCodeShowsCollegeNameDefaultColourAndFullName()
    {
        string page = SignIn("clerk").GetStringAsync("/BlackBox.aspx").Result;
        Assert.Contains(">Sri Example College of Engineering</span>", page);
        Assert.Contains("background-color:#06d995;", page);
        Assert.Contains(">Ravi Kumar</span>", page);
        Assert.DoesNotContain("staffphoto.ashx", page);
    }

    [Fact]
    public void MenusListTheGroupsRightsAfterRegisteringTheReports()
    {
        string page = SignIn("staff1").GetStringAsync("/BlackBox.aspx").Result;
        Assert.Contains("<li><a target=\"_blank\" href=\"BlackBox3.aspx\">Black Box 1</a></li><li><a target=\"_blank\" href=\"PostedHourReport.aspx\">Black Box 3</a></li></ul>", page);
        Assert.Contains("<li><a target=\"_blank\" href=\"BatchMaster.aspx\">Batch Master</a></li></ul>", page);
        Assert.DoesNotContain("OperationList", page);
        Assert.DoesNotContain("ChartList", page);
        // Beyond what the menu shows, the rights table must hold a named row for each report code
        // checked here.
        Assert.Equal("Black Box 2", Scalar("select ReportName from Security_Rights_Details where Rights_Code='140002'"));
        Assert.Equal("2", Scalar("select count(*) from Security_Rights_Details where Rights_Code in ('140001', '140004')"));
    }

    [Fact]
    public void MenusOfUserWithNoGroupListTheUsersOwnRights()
    {
        string page = SignIn("clerk").GetStringAsync("/BlackBox.aspx").Result;
        Assert.Contains("<a target=\"_blank\" href=\"TimeTableBlackBox.aspx\">Black Box 2</a>", page);
        Assert.DoesNotContain("Black Box 1", page);
    }

    [Fact]
    public void SignOutRecordsTheTimeOutAndEndsTheSession()
    {
        HttpClient browser = SignIn("staff1");
        string entry = Scalar("select max(entry_code) from user_entry where user_code='staff1'");
        string page = browser.GetStringAsync("/BlackBox.aspx").Result;
        // The sign-out control renders as an image input whose name ends in LinkButton1. Posting
        // name.x and name.y is how a browser reports a click on one.
        string button = Regex.Match(page, "name=\"([^\"]*LinkButton1)\"").Groups[1].Value;
        HttpResponseMessage answer = PostBack(browser, "/BlackBox.aspx", page, button + ".x", "5", button + ".y", "5");
        Assert.Equal("/Default.aspx", answer.Headers.Location.OriginalString);
        // The time_out column is non-empty only if sign-out wrote it, since Scalar turns NULL into
        // "".
        Assert.NotEqual("", Scalar("select time_out from user_entry where entry_code=" + entry));
        // The same cookies no longer carry a session, so the guard sends the browser back to sign
        // in.
        Assert.Equal("/Default.aspx", browser.GetAsync("/BlackBox.aspx").Result.Headers.Location.OriginalString);
    }
}
