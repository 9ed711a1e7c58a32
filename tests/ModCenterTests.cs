/*
 * Drives the moderator center scene through a test host: fake server messages go in with
 * Host.Server, user actions go in with Host.Do, and the tests check the texts, panels, sent
 * messages and saved preferences that result. Each test starts from cleared preferences with the
 * name "mod" and a freshly loaded "modcenter" scene. Most tests first log on and fill the report
 * list, then open a report before banning, messaging, deleting or reading the moderator log. Ui
 * gives direct access to the scene's ModUI for state the screen does not show, such as the open
 * report, the open menu and the parsed world width.
 */
using System;
using System.Linq;
using PlayerIOClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ModCenterTests
{
    /// <summary>
    /// A full report reply, reused by several tests. Its trailing empty field leaves the second
    /// side without a world, so only the first join button works unless a test replaces that field.
    /// </summary>
    const string Report = "\\u0000 s:cat s:dan l:5249492354775807000 s:PW1 s:spam s:eve s:He spammed s:log lines x:000003000200010002ffff00000004 s:PWcat s:";

    static ModUI Ui { get { return Host.Script<ModUI>(); } }

    /// <summary>
    /// xUnit makes a new instance for every test, so this constructor resets the preferences and
    /// reloads the scene before each one. The name saved here is the one sent with the password and
    /// shown after logon.
    /// </summary>
    public ModCenterTests()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("name", "mod");
        Host.Load("modcenter");
    }

    /// <summary>
    /// Answers the logon, then sends three report rows. Later assertions expect the list to show
    /// the last row received at the top.
    /// </summary>
    static void LogOn()
    {
        Host.Server("\\u0100");
        Host.Server("\\u0000 s:ann s:bob l:5249492354775807000");
        Host.Server("\\u0000 s:cat s:dan l:5249492354775807000");
        Host.Server("\\u0000 s:eve s:fay l:5249492354775807000");
    }

    /// <summary>
    /// Child 0 of the list is skipped, so only report rows are counted. The rest are sorted from
    /// top to bottom by anchored y, and the first text line of each row's second child is returned.
    /// With LogOn's three rows this yields fay, dan, bob.
    /// </summary>
    static string[] Titles()
    {
        Transform list = Scenes.Object("ReportList").transform;
        return list.Cast<Transform>().Skip(1).OrderByDescending(r => ((RectTransform)r).anchoredPosition.y).Select(r => r.GetChild(1).GetComponent<Text>().text.Split('\n')[0]).ToArray();
    }

    [Fact]
    public void ConnectsAndLogsOnOnceUntilTheServerAnswers()
    {
        Assert.Equal("ModRoom", Connection.Last.RoomId);
        Assert.Equal("ModCenter", Connection.Last.RoomType);
        Assert.True(Host.Active("LogonPanel"));
        // The second logon call, made before any answer arrives, must not send anything: Host.Sent
        // shows a single logon message.
        Host.Do("type Password secret");
        Host.Do("call ModUI logon");
        Host.Do("call ModUI logon");
        Assert.Equal("\\u0100 s:mod s:secret", Host.Sent());
        Assert.Equal("Logging in...", Host.Text("LogonStatus"));
        // A refusal shows the server's text and allows a new logon, which the call below then
        // makes.
        Host.Server("\\u0102 s:Wrong password");
        Assert.Equal("Wrong password", Host.Text("LogonStatus"));
        Host.Do("call ModUI logon");
        Host.Server("\\u0100");
        Assert.True(Host.Active("ReportMenu") && !Host.Active("LogonPanel"));
        Assert.Equal("Logged in as: mod", Host.Text("LoggedInAs"));
        Host.Server("\\u0103 s:Server closed");
        Assert.Equal("Server closed", Host.Text("ConText"));
        Assert.False(Host.Active("ReportMenu"));
    }

    [Fact]
    public void ARefusedConnectionIsShownAndTheMenuButtonStillLeaves()
    {
        // The refusal is static, so it is cleared in finally to keep it from reaching later tests.
        PlayerIO.Refusal = "offline";
        try { Host.Load("modcenter"); }
        finally { PlayerIO.Refusal = null; }
        Assert.StartsWith("Couldn't connect to moderator center", Host.Text("ConText"));
        Host.Do("call ModUI gotoMenu");
        Assert.Equal("menu", Host.Loaded);
    }

    [Fact]
    public void AClickedReportOpensWithItsPlayersReasonAndMinimap()
    {
        LogOn();
        Assert.Equal(new[] { "fay", "dan", "bob" }, Titles());
        Host.Do("mouse 700 405 down");
        Host.Do("mouse 700 405 up");
        // The click on that row asks the server for report 1 and shows a loading text until the
        // reply arrives.
        Assert.EndsWith("\\u0000 i:1", Host.Sent());
        Assert.Equal("Loading report...", Host.Text("ConText"));
        // A report with two extra name fields shows the second one in brackets. The plain report
        // that follows clears that text.
        Host.Server(Report + " s:Cat s:Dan");
        Assert.Equal("(Dan)", Host.Text("Extra1"));
        Host.Server(Report);
        Assert.Equal("", Host.Text("Extra1"));
        Assert.True(Host.Active("ReportView"));
        Assert.Equal("dan", Host.Text("Name1"));
        Assert.Equal("\"spam\" (by eve)", Host.Text("ReasonLine"));
        var map = (Texture2D)Scenes.Object("ReportMinimap").GetComponent<RawImage>().texture;
        Assert.Equal((Color)HandleWorld.minimapColors[1], map.GetPixel(0, 0));
        Assert.Equal((Color)HandleWorld.minimapColors[0], map.GetPixel(2, 1));
        // The report's second world id is empty, so only the first side can be joined.
        Assert.False(Scenes.Object("Join1").GetComponent<Button>().interactable);
        Scenes.Object("Join0").GetComponent<Button>().onClick.Invoke();
        // The scene change happens a frame after the click. Joining saves the world id and turns
        // vanish on.
        Host.Frames(1);
        Assert.Equal("game", Host.Loaded);
        Assert.Equal("PWcat", PlayerPrefs.GetString("worldid"));
        Assert.Equal(1, PlayerPrefs.GetInt("vanish"));
    }

    [Fact]
    public void EachSidesButtonsInTheReportViewActOnThatSide()
    {
        LogOn();
        Host.Do("mouse 700 405 down");
        Host.Do("mouse 700 405 up");
        // Both sides now have a world id, so each side's join button can be checked against its
        // own world.
        Host.Server(Report.Replace("s:PWcat s:", "s:PWcat s:PWdan"));
        Host.Do("mouse 600 400 down");
        Host.Do("mouse 600 400 up");
        Assert.Equal("Ban player (dan)", Host.Text("BanMenuTitle"));
        Host.Do("call ModUI banClose");
        // Closing a menu takes frames, so each click waits 20 frames before going to the next
        // button.
        Host.Frames(20);
        Host.Do("mouse 700 450 down");
        Host.Do("mouse 700 450 up");
        Assert.Equal("Send staff message to cat", Host.Text("MsgMenuTitle"));
        Host.Do("call ModUI msgClose");
        Host.Frames(20);
        Host.Do("mouse 500 400 down");
        Host.Do("mouse 500 400 up");
        Host.Frames(1);
        Assert.Equal("game", Host.Loaded);
        Assert.Equal("PWdan", PlayerPrefs.GetString("worldid"));
    }

    [Fact]
    public void GenerateDecodesRunsAndRejectsOtherHeaders()
    {
        // The expected pixels show that a run entry expands into repeated pixels (colour 16 twice)
        // between single entries.
        Texture2D tex = Ui.generate(new byte[] { 0, 0, 4, 0, 1, 0, 2, 0xFF, 0xFF, 0, 16, 0, 2, 0, 9 });
        Assert.Equal(4, Ui.worldWidth);
        Assert.Equal(new Color[] { HandleWorld.minimapColors[2], HandleWorld.minimapColors[16], HandleWorld.minimapColors[16], HandleWorld.minimapColors[9] },
            Enumerable.Range(0, 4).Select(x => tex.GetPixel(x, 0)).ToArray());
        // A first byte other than 0 makes generate return null.
        Assert.Null(Ui.generate(new byte[] { 1, 0, 4, 0, 1 }));
    }

    [Fact]
    public void DeletingAReportRemovesItsRowAndClosesOrShiftsTheOpenReport()
    {
        LogOn();
        Host.Do("mouse 700 405 down");
        Host.Do("mouse 700 405 up");
        Host.Server(Report);
        // Report 0 is deleted while report 1 is open. The row goes away and the open report's id
        // moves down to 0.
        Host.Server("\\u0101 s:other i:0");
        Host.Frames(1);
        Assert.Equal(new[] { "fay", "dan" }, Titles());
        Assert.Equal(0, Ui.reportid);
        // Deleting 0 again now hits the open report. It closes (reportid -1) and the notice naming
        // the other moderator appears once the frames have run.
        Host.Server("\\u0101 s:other i:0");
        Host.Frames(1);
        Assert.Equal(-1, Ui.reportid);
        Assert.Contains("deleted by other", Ui.delt.text);
        Host.Frames(20);
        Assert.True(Host.Active("DelMenu"));
        Host.Do("call ModUI closeMenu");
        Assert.Equal(0, Ui.menuopen);
        Host.Frames(20);
        Host.Do("mouse 700 455 down");
        Host.Do("mouse 700 455 up");
        Host.Server(Report);
        // The confirmation step comes before delSend, which sends the delete request for report 0.
        Host.Do("call ModUI delConfirm");
        Host.Do("call ModUI delSend");
        Assert.EndsWith("\\u0001 i:0", Host.Sent());
        // The moderator's own deletion empties the list but opens no notice: menuopen stays 0.
        Host.Server("\\u0101 s:mod i:0");
        Host.Frames(1);
        Assert.Empty(Titles());
        Assert.Equal(0, Ui.menuopen);
    }

    [Fact]
    public void AfterAnOwnDeletionAnotherModeratorsDeletionShowsTheNotice()
    {
        LogOn();
        Host.Do("mouse 700 405 down");
        Host.Do("mouse 700 405 up");
        Host.Server(Report);
        // A deletion of its own is confirmed first, so that a later deletion by someone else can
        // be seen still opening the notice menu (menuopen 3).
        Host.Do("call ModUI delSend");
        Host.Server("\\u0101 s:mod i:1");
        Host.Frames(20);
        Host.Do("mouse 700 455 down");
        Host.Do("mouse 700 455 up");
        Host.Server(Report);
        Host.Server("\\u0101 s:other i:1");
        Host.Frames(1);
        Assert.Contains("deleted by other", Ui.delt.text);
        Assert.Equal(3, Ui.menuopen);
    }

    [Fact]
    public void BansNeedAWholeLengthAndAReasonAndSendTheExpiry()
    {
        LogOn();
        Host.Do("call ModUI Banmenu dan");
        Assert.Equal("Ban player (dan)", Host.Text("BanMenuTitle"));
        Button confirm = Scenes.Object("BanConfirm").GetComponent<Button>();
        Host.Do("type BanReason short");
        // Bantype drops the minus sign, turning "-2" into "2". The reason "short" still keeps
        // confirm disabled, while "griefing" passes.
        Host.Do("type BanLength -2");
        Host.Do("call ModUI Bantype");
        Assert.Equal("2", Scenes.Object("BanLength").GetComponent<InputField>().text);
        Assert.False(confirm.interactable);
        Host.Do("type BanReason griefing");
        // A length of 0 is refused even with a valid reason.
        Host.Do("type BanLength 0");
        Host.Do("call ModUI Bantype");
        Assert.False(confirm.interactable);
        Host.Do("type BanLength 2");
        Host.Do("call ModUI Bantype");
        Assert.True(confirm.interactable);
        // Unit 1 with length 2 gives an expiry about 48 hours ahead (2 × 24). The range ends at 48
        // because the expiry is computed before this check reads the clock.
        Scenes.Object("BanUnit").GetComponent<Dropdown>().value = 1;
        Host.Do("call ModUI banConfirm");
        Host.Do("call ModUI banSend");
        Message sent = Connection.Last.Sent.Last();
        Assert.Equal("dan", sent.GetString(0));
        Assert.Equal("griefing", sent.GetString(1));
        // The expiry is sent as a DateTime binary long, decoded here with FromBinary.
        Assert.InRange((DateTime.FromBinary(sent.GetLong(2)) - DateTime.UtcNow).TotalHours, 47.9, 48);
        // A false result means the player was already banned and shows in the second result text.
        // A true result shows Success in the first.
        Host.Server("\\u0666 b:false");
        Assert.Equal("That player is already banned.", Host.Text("BanResult2"));
        Host.Server("\\u0666 b:true");
        Assert.Equal("Success", Host.Text("BanResult1"));
        Host.Do("call ModUI banClose");
        Host.Frames(20);
        Assert.False(Host.Active("BanMenu"));
    }

    [Fact]
    public void StaffMessagesNeedSixCharactersAndAreSent()
    {
        LogOn();
        Host.Do("call ModUI Msgmenu dan");
        Host.Frames(20);
        Assert.True(Host.Active("MsgMenu"));
        // Five characters keep confirm disabled. The sixth character enables it.
        Host.Do("type StaffMessage hello");
        Host.Do("call ModUI msgType");
        Assert.False(Scenes.Object("MsgConfirm").GetComponent<Button>().interactable);
        Host.Do("type StaffMessage hello!");
        Host.Do("call ModUI msgType");
        Assert.True(Scenes.Object("MsgConfirm").GetComponent<Button>().interactable);
        Host.Do("call ModUI msgConfirm");
        Host.Do("call ModUI msgSend");
        Assert.EndsWith("\\u0667 s:dan s:hello!", Host.Sent());
        Host.Server("\\u0666 b:true");
        Assert.Equal("Success", Host.Text("MsgResult1"));
        Host.Do("call ModUI msgClose");
        Assert.Equal(0, Ui.menuopen);
    }

    [Fact]
    public void TheModeratorLogSlidesInIsAskedForAtMostEveryTenSecondsAndShowsLocalTimes()
    {
        LogOn();
        Host.Do("call ModUI switchModLog");
        // After 30 frames the report menu has slid fully to -800, and the log has been requested
        // once.
        Host.Frames(30);
        Assert.Equal(-800, Ui.reportMenu.anchoredPosition.x);
        Assert.Equal("\\u0002", Host.Sent().Split('\n').Last());
        Assert.False(Scenes.Object("Refresh").GetComponent<Button>().interactable);
        // An update asked for right away sends nothing more, and the refresh button stays disabled
        // while the wait runs.
        Host.Do("call ModUI updateModLog");
        Assert.Single(Connection.Last.Sent, m => m.Type == "\u0002");
        long t = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc).ToBinary();
        // A leading binary time is shown as local time. A line without one is kept as it is.
        Host.Server("\\u0001 s:" + t + " banned dan\\nno time here");
        Assert.Equal(DateTime.FromBinary(t).ToLocalTime() + " banned dan\nno time here", Host.Text("ModLog"));
        // Switching again slides the report menu back to 0. Going to the menu also closes the
        // connection.
        Host.Do("call ModUI switchModLog");
        Host.Frames(30);
        Assert.Equal(0, Ui.reportMenu.anchoredPosition.x);
        Host.Do("call ModUI gotoMenu");
        Assert.Equal("menu", Host.Loaded);
        Assert.False(Connection.Last.Connected);
    }
}
