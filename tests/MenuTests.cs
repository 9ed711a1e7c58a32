/*
 * Tests the menu scene: the constructor clears PlayerPrefs and loads the menu before each test, so
 * every test starts with the lobby connection made and the version message already sent. Tests
 * type and click through Host.Do and answer as the lobby through Host.Server. They check sent
 * messages, texts, active objects and the preferences handed to the game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    public MenuTests() { PlayerPrefs.DeleteAll(); Host.Load("menu"); }

    [Fact]
    public void ConnectsToTheLobbyAndShowsTheServerVersion()
    {
        Assert.Equal("\\u0100 s:0.7.2", Host.Sent());
        Assert.Equal("Successfully connected!", Host.Text("StatusText"));
        Host.Server("\\u0101 s:Up to date");
        Assert.False(Host.Active("UpdateNotice"));
        // The update notice appears only for the outdated reply, not for any other text.
        Host.Server("\\u0101 s:Your game is outdated\\r\\n");
        Assert.True(Host.Active("UpdateNotice"));
    }

    [Fact]
    public void LogsInOnceUntilTheServerRepliesAndLogsOut()
    {
        Host.Do("type Name bob");
        Host.Do("type Pass pw");
        Host.Do("call align clickButton4");
        // The second click sends nothing while the first login is unanswered, so only one login
        // message appears.
        Host.Do("call align clickButton4");
        Assert.Equal("\\u0100 s:0.7.2\n\\u0102 s:bob s:pw", Host.Sent());
        // Without the remember preference, the password is not stored.
        Assert.Equal("", PlayerPrefs.GetString("pass"));
        Host.Server("\\u0100 s:Wrong password");
        Assert.Equal("Wrong password", Host.Text("LoginResult"));
        // After a failure reply, clicking again is allowed, and the success reply opens the
        // logged-in panel.
        Host.Do("call align clickButton4");
        Host.Server("\\u0102 b:true");
        Assert.True(Host.Active("LoggedInPanel"));
        Assert.Equal("Hello, bob", Host.Text("Hello"));
        Host.Server("\\u0001 i:5 s:| i:1");
        Host.Server("\\u0000 x:0000000000000000000000000000000000 i:3 i:9 i:61 i:0");
        // Coins 3 of 9 are shown with the value 61 written as "1:01".
        Assert.Equal("3 / 9\r\n1:01", Host.Text("Coins"));
        Host.Do("call align logOut");
        Assert.EndsWith("\\u0103", Host.Sent());
        Assert.Equal("", Host.Text("Coins"));
        Assert.False(Host.Active("LoggedInPanel"));
    }

    [Fact]
    public void ARememberedLoginIsSentByItself()
    {
        PlayerPrefs.SetInt("remember", 1);
        PlayerPrefs.SetString("name", "ann");
        PlayerPrefs.SetString("pass", "pw");
        Host.Load("menu");
        // With remember set, loading the menu sends the stored login by itself. A click then adds
        // no third message, and logging out clears the stored password.
        Assert.Equal("\\u0100 s:0.7.2\n\\u0102 s:ann s:pw", Host.Sent());
        Host.Do("call align clickButton4");
        Assert.Equal(2, PlayerIOClient.Connection.Last.Sent.Count);
        Assert.Equal("pw", PlayerPrefs.GetString("pass"));
        Host.Do("call align logOut");
        Assert.Equal("", PlayerPrefs.GetString("pass"));
    }

    [Fact]
    public void CreatesAnAccountAndOpensThenHidesTheAlert()
    {
        Host.Do("type Name newbie");
        Host.Do("call align clickButton5");
        // Creating an account sends the typed name and an empty password.
        Assert.EndsWith("\\u0101 s:newbie s:", Host.Sent());
        Host.Server("\\u0103");
        Host.Frames(30);
        Assert.True(Host.Active("Alert1"));
        // Thirty frames after the reply, Alert1 is open with its panel at scale 0.25, and
        // HideAlert followed by thirty frames deactivates it.
        Assert.Equal(0.25f, Scenes.Object("Alert1Panel").transform.localScale.x);
        Host.Do("call align HideAlert");
        Host.Frames(30);
        Assert.False(Host.Active("Alert1"));
    }

    [Fact]
    public void TheLogInButtonNeedsThreeCharacters()
    {
        Button login = Scenes.Object("LoginButton").GetComponent<Button>();
        Host.Do("type Name ab");
        Host.Do("call align updateName");
        Assert.False(login.interactable);
        Host.Do("type Name abc");
        Host.Do("call align updateName");
        // The login button becomes interactable only at three characters: "ab" disables it and
        // "abc" enables it.
        Assert.True(login.interactable);
    }

    [Fact]
    public void TheShopNeedsCostsThenShowsACategorysItemsWithTheirProgress()
    {
        Host.Do("call align openshop");
        // Before login, opening the shop only shows a message.
        Assert.Equal("Log in to use the shop!", Host.Text("LoginResult"));
        Host.Do("type Name bob");
        Host.Do("call align clickButton4");
        Host.Server("\\u0102 b:true");
        // Costs and increments are two int lists split by a value that is not an int.
        Host.Server("\\u0001 i:100 i:200 i:300 i:400 i:500 i:600 i:700 i:800 i:900 i:1000 i:1100 i:1200 i:1300 i:1400 i:1500 i:1600 i:1700 s:| i:1 i:2 i:3 i:4 i:5 i:6 i:7 i:8 i:9 i:10 i:11 i:12 i:13 i:14 i:15 i:16 i:17");
        Host.Server("\\u0000 x:0000000000000000000000030102000000 i:1 i:2 i:3 i:3");
        Assert.True(Host.Active("ModCenterButton"));
        Host.Do("call align openshop");
        Host.Do("call align setCategory 3");
        Assert.True(Host.Active("Item11") && Host.Active("Item12") && Host.Active("Item13"));
        Assert.False(Host.Active("Item10") || Host.Active("Item1"));
        // Item n reads the nth entry (0-based) of each list: item 11 has cost 1200, and item 12
        // has increment 13.
        Assert.Equal("1164/1200 Green Coins", Host.Text("Progress11"));
        Assert.Equal("Add 13 Green Coins", Host.Text("AddCoins12"));
        Host.Do("call align gc 12");
        // Adding coins to item 12 sends 0x0 with the item number.
        Assert.EndsWith("\\u0000 i:12", Host.Sent());
        Host.Server("\\u0104 i:5");
        Assert.Equal("You've received Crown! Congratulations!", Host.Text("Alert2Text"));
    }

    [Fact]
    public void OnlineWorldsAreOrderedByPlayersAndRemovedAtZeroAndTheirButtonJoins()
    {
        Host.Server("\\u0002 i:7");
        Assert.Equal("7/45", Host.Text("LobbyOnlineText"));
        Host.Server("\\u0004 s:a i:2 s:A s:ann i:0");
        Host.Server("\\u0004 s:b i:9 s:B s:bob i:4");
        Host.Server("\\u0004 s:c i:5 s:C s:cat i:1");
        Transform list = Scenes.Object("OnlineWorlds").transform;
        // Worlds are listed by player count, highest first: B (9), C (5), A (2).
        Assert.Equal(new[] { "B", "C", "A" }, Rows(list));
        Assert.Equal("by <color=#FF0000>bob</color>", list.GetChild(1).GetChild(0).GetChild(1).GetComponent<Text>().text);
        Host.Server("\\u0004 s:b i:0 s:B s:bob i:4");
        Host.Frames(1);
        // An update with 0 players removes the row after a frame.
        Assert.Equal(new[] { "C", "A" }, Rows(list));
        Host.Server("\\u0004 s:a i:8 s:A s:ann i:0");
        // A new count of 8 moves A above C.
        Assert.Equal(new[] { "A", "C" }, Rows(list));
        Host.Server("\\u0005 s:c Cat world s:z Zed");
        Assert.Equal(new[] { "C", "Zed" }, Rows(Scenes.Object("OwnedWorlds").transform));
        Host.Do("call align wm 1");
        Host.Do("mouse 550 450 down");
        Host.Do("mouse 550 450 up");
        // Clicking the top row's button at (550, 450) on tab 1 stores that world's id and loads
        // the game. With no login, the name stored is "guest".
        Assert.Equal("game", Host.Loaded);
        Assert.Equal("a", PlayerPrefs.GetString("worldid"));
        Assert.Equal("guest", PlayerPrefs.GetString("name"));
    }

    static string[] Rows(Transform list)
    {
        var rows = new System.Collections.Generic.SortedDictionary<float, string>();
        foreach (Transform row in list)
            if (row.gameObject.activeSelf) rows.Add(-((RectTransform)row).anchoredPosition.y, row.GetChild(0).GetComponent<Text>().text);
        return new System.Collections.Generic.List<string>(rows.Values).ToArray();
    }

    [Fact]
    public void DirectJoinStoresTheWorldAndVanishAndLoadsTheGame()
    {
        Host.Do("type Name bob");
        Host.Do("type Pass pw");
        Host.Do("call align clickButton4");
        Host.Server("\\u0102 b:true");
        Scenes.Object("Vanish").GetComponent<Toggle>().isOn = true;
        Host.Do("type WorldId PWxyz");
        Host.Do("call align directJoin");
        // Direct join stores the typed world id and the vanish toggle, and closes the lobby
        // connection before loading the game.
        Assert.Equal("game", Host.Loaded);
        Assert.Equal("PWxyz", PlayerPrefs.GetString("worldid"));
        Assert.Equal(1, PlayerPrefs.GetInt("vanish"));
        Assert.False(PlayerIOClient.Connection.Last.Connected);
        Host.Load("game");
        // Making the watchdog a background thread keeps it from holding the test process open.
        Host.Script<connection>().t.IsBackground = true;
        // The game scene then joins with the stored login and the vanish flag.
        Assert.Equal("\\u0100 s:0.5.0 s:bob s:pw b:true", Host.Sent());
    }

    [Fact]
    public void RulesGrowTabsSwitchLinksOpenAndTheModCentreAndQuitWork()
    {
        Host.Do("call align OpenRules");
        Host.Frames(20);
        Assert.True(Host.Active("Rules"));
        Assert.Equal(0.25f, Scenes.Object("RulesPanel").transform.localScale.x);
        Host.Do("call align wm 2");
        Assert.True(Host.Active("OwnedWorlds"));
        Assert.False(Host.Active("News") || Host.Active("OnlineWorlds"));
        var console = new System.IO.StringWriter();
        System.IO.TextWriter stdout = System.Console.Out;
        // The engine reports opened URLs on standard output, so output is captured here and
        // restored in finally, even if a call throws.
        System.Console.SetOut(console);
        try { Host.Do("call align OpenForums"); Host.Do("call align OpenDiscord"); }
        finally { System.Console.SetOut(stdout); }
        Assert.Equal("OpenURL http://forum.example/\nOpenURL http://chat.example/invite\n", console.ToString());
        Host.Do("call align QuitGame");
        Assert.True(Engine.Quitted);
        Host.Do("call align gotoMenu");
        // QuitGame sets Engine.Quitted, and gotoMenu loads the modcenter scene.
        Assert.Equal("modcenter", Host.Loaded);
    }
}
