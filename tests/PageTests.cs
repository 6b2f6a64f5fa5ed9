/*
 * Builds a site folder beside the test assembly from the example's page, web.config and built
 * assemblies plus three pages of its own, then serves it through one Host that every test shares.
 * Each test reads the HTML that Process returns and checks exact markup, so a change in attribute
 * order or control naming breaks these assertions. Post always fetches the example page first, so
 * each postback carries fresh view state and event validation values.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Example;
using Xunit;

// Pages holding the real MediaWebPart, served through the example's hosting.
public class PageTests
{
    /// <summary>
    /// Static, so the site is written and its application domain created only once, when the class
    /// is first used.
    /// </summary>
    static readonly Host host = CreateHost();

    // A site like the example's: its page and web.config, the built assemblies in bin, and the
    // tests' own pages.
    static Host CreateHost()
    {
        // The site is a subfolder of the test output, and each copy overwrites, so a rerun
        // replaces the files from the previous build.
        string here = AppDomain.CurrentDomain.BaseDirectory, site = Path.Combine(here, "site");
        Directory.CreateDirectory(Path.Combine(site, "bin"));
        foreach (string file in new[] { "Example.exe", "MediaWebPart.dll" })
            File.Copy(Path.Combine(here, file), Path.Combine(site, "bin", file), true);
        // The relative path climbs four folders from the test output to the example folder, so it
        // depends on where the build places its output.
        foreach (string file in new[] { "Default.aspx", "web.config" })
            File.Copy(Path.Combine(here, "../../../../example", file), Path.Combine(site, file), true);
        // Own.aspx already has a ScriptManager, NoMedia.aspx sets no MediaSource, and
        // NoConnect.aspx forbids connecting, so registering interfaces throws.
        WritePage(site, "Own.aspx", "<asp:ScriptManager ID=\"Own\" runat=\"server\" /><mw:MediaWebPart runat=\"server\" MediaSource=\"own.mp4\" />");
        WritePage(site, "NoMedia.aspx", "<mw:MediaWebPart runat=\"server\" />");
        WritePage(site, "NoConnect.aspx", "<mw:MediaWebPart runat=\"server\" MediaSource=\"a.mp4\" AllowConnect=\"false\" />");
        return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
    }

    static void WritePage(string site, string name, string body)
    {
        // Each body goes inside a server-side form, without which the controls could not post
        // back.
        File.WriteAllText(Path.Combine(site, name), "<%@ Page Language=\"C#\" %><html><body><form runat=\"server\">" + body + "</form></body></html>");
    }

    static string Get(string page)
    {
        // A GET sends no content type and an empty body.
        return host.Process("GET", page, "", null, new byte[0]);
    }

    // Posts the example page back after a GET, with the given names and values; a check box is
    // checked when its name is posted.
    static string Post(params string[] fields)
    {
        string html = Get("Default.aspx");
        StringBuilder body = new StringBuilder();
        // If a hidden field is missing, the regex group is empty and the name is posted with an
        // empty value.
        foreach (string name in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
            body.Append(name + "=" + HttpUtility.UrlEncode(Regex.Match(html, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value) + "&");
        // Fields come in name and value pairs; an odd count makes fields[i + 1] throw
        // IndexOutOfRangeException.
        for (int i = 0; i < fields.Length; i += 2)
            body.Append(HttpUtility.UrlEncode(fields[i]) + "=" + HttpUtility.UrlEncode(fields[i + 1]) + "&");
        return host.Process("POST", "Default.aspx", "", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body.ToString()));
    }

    // The tool pane's fields on the example page: Auto Play, Enable Captions, Muted, Media Source,
    // Placeholder Source, Default Media Skin, Custom Media Skin Source, and the Apply button.
    const string AutoPlay = "Pane1$ctl00$ctl01", Captions = "Pane1$ctl00$ctl02", Source = "Pane1$ctl00$ctl05",
        Placeholder = "Pane1$ctl00$ctl07", Skin = "Pane1$ctl00$ctl09", SkinSource = "Pane1$ctl00$ctl11", Apply = "Pane1$ctl03";

    [Fact]
    public void ShowsThePlayerWithThePartsSettingsAndTheScriptManagerItAdded()
    {
        // The connected provider sends no value, so the part plays its own MediaSource.
        string html = Get("Default.aspx");
        Assert.Contains("<video src=\"media/intro.mp4\" poster=\"media/intro.jpg\" data-skin=\"Blitz\" autoplay=\"autoplay\" muted=\"muted\" data-captions=\"on\" controls=\"controls\" style=\"background-color:Black;height:360px;width:640px;\">", html);
        // The ScriptManager's ID carries the part's naming prefix, which shows the part added its
        // own.
        Assert.Contains("PageRequestManager._initialize('Media1$ScriptManager1'", html);
    }

    [Fact]
    public void ReusesThePagesOwnScriptManager()
    {
        string html = Get("Own.aspx");
        Assert.Contains("<video src=\"own.mp4\"", html);
        // Exactly one initialize call, so the part reused the page's manager and added none of its
        // own.
        Assert.Single(Regex.Matches(html, "PageRequestManager._initialize\\('Own'"));
        Assert.Single(Regex.Matches(html, "PageRequestManager._initialize"));
    }

    [Fact]
    public void AsksForAMediaSourceWhenThereIsNone()
    {
        string html = Get("NoMedia.aspx");
        Assert.Contains("Please select a media source for this control.", html);
        Assert.DoesNotContain("<video", html);
    }

    [Fact]
    public void ThePaneListsItsOwnPanelFirstWithThePartsValues()
    {
        string html = Get("Default.aspx");
        int own = html.IndexOf("Silverlight Media Player"), appearance = html.IndexOf("Appearance");
        Assert.True(own >= 0 && own < appearance && appearance < html.IndexOf("Layout"));
        // Three checked boxes: Auto Play, Enable Captions and Muted are all on for the example
        // part.
        Assert.Equal(3, Regex.Matches(html, "type=\"checkbox\" name=\"[^\"]*\" checked=\"checked\"").Count);
        Assert.Contains("value=\"media/intro.mp4\" name=\"" + Source + "\"", html);
        Assert.Contains("value=\"media/intro.jpg\" name=\"" + Placeholder + "\"", html);
        Assert.Contains("<input type=\"text\" name=\"" + SkinSource + "\"", html);
        // Value 3 is Blitz's position in MediaSkinType (Professional 0, AudioGray 1, Basic 2,
        // Blitz 3); 6 is Console.
        Assert.Contains("<option selected=\"selected\" value=\"3\">Blitz</option>", html);
    }

    [Fact]
    public void ApplyWritesThePanelBackToThePlayer()
    {
        // Muted is not posted, so it arrives unchecked and the muted attribute disappears.
        string html = Post(AutoPlay, "on", Captions, "on", Source, "new.mp4", Skin, "6", Apply, "Apply");
        Assert.Contains("<video src=\"new.mp4\" poster=\"media/intro.jpg\" data-skin=\"Console\" autoplay=\"autoplay\" data-captions=\"on\" controls=\"controls\"", html);

        // No check box is posted, so all three are off, and the custom skin source replaces the
        // selected skin in data-skin.
        html = Post(Skin, "6", SkinSource, "skins/custom.xaml", Apply, "Apply");
        Assert.Contains("<video src=\"media/intro.mp4\" poster=\"media/intro.jpg\" data-skin=\"skins/custom.xaml\" controls=\"controls\"", html);

        // Applying an empty source leaves the part with nothing to play, so it asks for one.
        html = Post(Source, "", Apply, "Apply");
        Assert.Contains("Please select a media source for this control.", html);
        Assert.DoesNotContain("<video", html);
    }

    [Fact]
    public void PlaysTheAddressFromTheConnectedProvider()
    {
        // Fills the provider's text box and clicks Send. The expected src shows the part turns the
        // backslashes of a share path into forward slashes.
        string html = Post("Provider1$ctl00", @"\\host\share\a.wmv", "Provider1$ctl01", "Send");
        Assert.Contains("<video src=\"//host/share/a.wmv\"", html);
    }

    [Fact]
    public void ShowsTheRegistrationErrorWhenThePartMayNotConnect()
    {
        string html = Get("NoConnect.aspx");
        // The exception from RegisterInterface ends in this message in place of the player.
        Assert.Contains("An error has occurred trying to register your connection interfaces.", html);
        Assert.DoesNotContain("<video", html);
    }
}
