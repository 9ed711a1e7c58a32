/*
 * Drives the game scene end to end: each test builds a TestWorld, joins it as player 1, then
 * interleaves simulated frames, scripted user input (Host.Do) and server messages (Host.Server).
 * It asserts on what the client sends, on UI texts, on world cells and on the local PlayerPhysics.
 * Cells are indexed y * width + x, and the default TestWorld is 10 wide, so world[63] is column 3,
 * row 6. World rows map to negative y in the scene, so row 6 sits at y -6.
 */
using System.Linq;
using PlayerIOClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Looked up on every use, so it always reads the Player object of the scene that is currently
    /// loaded.
    /// </summary>
    static PlayerPhysics Local { get { return Scenes.Object("Player").GetComponent<PlayerPhysics>(); } }

    /// <summary>Screen pixel over world cell x, row y, with the camera where the player is.</summary>
    static string Over(int x, int y)
    {
        // The camera follows the player, so the pixel for a cell depends on where the player
        // stands when this is called.
        Vector3 cam = Camera.main.transform.position;
        // Takes the screen centre as (400, 300) and a cell as 37.5 pixels, with the row negated to
        // match world y. For example, a cell at the camera's own position gives (401, 302).
        return (400 + (x - cam.x) * 37.5f + 1) + " " + (300 + (-y - cam.y) * 37.5f + 2);
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It gives the game
    /// scene a fresh name and world id to join with, which are checked in the join message and the
    /// room id.
    /// </summary>
    public GameTests() { PlayerPrefs.DeleteAll(); align.loginpass = string.Empty; PlayerPrefs.SetString("name", "me"); PlayerPrefs.SetString("worldid", "PW1"); }

    [Fact]
    public void JoinsTheRoomAndBuildsTheWorldFromItsBytes()
    {
        PlayerPrefs.SetInt("vanish", 1);
        // Block 16 at column 4, row 3 lands in cell 3 * 10 + 4 = 34. The 10 x 8 world has 80
        // cells.
        HandleWorld hw = new TestWorld().Set(4, 3, 16).Join();
        Assert.Equal("PW1", Connection.Last.RoomId);
        Assert.Equal("Game", Connection.Last.RoomType);
        // With the vanish preference set to 1, the join message ends in b:true.
        Assert.StartsWith("\\u0100 s:0.5.0 s:me s: b:true", Host.Sent());
        Assert.StartsWith("Successfully joined room!", Host.Script<connection>().chatbox.text);
        Assert.Equal("by: <color=#8000FF>alice</color>", Host.Text("WorldOwner"));
        Assert.Equal(80, hw.world.Length);
        // The block object is named after its cell index and sits at (x, -row) with z -0.45.
        Assert.Equal(new Vector3(4, -3, -0.45f).ToString(), Scenes.Object("34").transform.position.ToString());
        Assert.Equal(1f, hw.blocks[1].transform.localScale.z);
        // The border block keeps a z scale of 1, while the block-16 cell is flattened to 0.00001.
        Assert.Equal(0.00001f, hw.blocks[34].transform.localScale.z);
        Assert.Equal("0/1", Host.Text("Coins"));
        // Minimap pixels use world x and row directly: (0, 0) is a border cell and (4, 3) is the
        // block-16 cell.
        Assert.Equal(new Color(180 / 255f, 180 / 255f, 180 / 255f, 1), hw.minimap.GetPixel(0, 0));
        Assert.Equal((Color)HandleWorld.minimapColors[16], hw.minimap.GetPixel(4, 3));
        Host.Frames(20);
        Assert.True(Local.scroll.y < -1.5f);
        // A second world message replaces the world. It is 10 x 8 with block 2 at cell 55, and it
        // has an empty owner, which clears the owner label. Afterwards the player is back at (1,
        // -1).
        Host.Server("\\u0100 x:" + new TestWorld().Set(5, 5, 2).Hex + " i:10 i:8 s: i:0");
        Assert.Equal("", Host.Text("WorldOwner"));
        Assert.Equal(2, hw.world[55].bid);
        Assert.Equal(new Vector2(1, -1), Local.scroll);
    }

    [Fact]
    public void WithoutBytesTheWorldIsABorder()
    {
        HandleWorld hw = new TestWorld(6, 5).Join();
        Host.Server("\\u0100 x: i:6 i:5 s: i:0");
        // An empty byte string on a 6-wide world gives the border pattern: row 0 is six 1s, and
        // row 1 starts 1, 0, 0, 0, 0, 1.
        Assert.Equal(new ushort[] { 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 1 }, hw.world.Take(12).Select(b => b.bid).ToArray());
    }

    [Fact]
    public void ThePlayerFallsLandsWalksAndStopsAtTheWall()
    {
        new TestWorld().Join();
        Host.Frames(200);
        // The floor is the border on row 7, so the player comes to rest on row 6.
        Assert.Equal(new Vector2(1, -6), Local.scroll);
        Host.Do("axis Horizontal 1");
        Host.Frames(1);
        // Holding right produces a move message whose five hex input bytes have the second byte
        // set to 1.
        Assert.Matches(@"\\u0000 f:1\S* f:-6 x:0001000000 i:0 f:\S+ f:\S+$", Host.Sent());
        Host.Frames(150);
        // The right wall is the border at column 9, so walking stops at column 8.
        Assert.Equal(new Vector2(8, -6), Local.scroll);
        Assert.Equal(new Color(0, 1, 1, 1), Host.Script<HandleWorld>().players.GetPixel(8, 6));
        Host.Do("axis Horizontal 0");
        Host.Frames(1);
        Assert.Matches(@"x:0000000000 i:0 f:0 f:\S+$", Host.Sent());
    }

    [Fact]
    public void JumpingLiftsThePlayerOffTheFloor()
    {
        new TestWorld().Join();
        Host.Frames(200);
        Host.Do("axis Jump 1");
        Host.Frames(10);
        Assert.True(Local.scroll.y > -5.8f);
    }

    [Fact]
    public void TouchButtonsMoveThePlayerAndAHeldTouchBuildsOnATouchPlatform()
    {
        // The platform and touch settings are static engine state, so the finally block restores
        // them. Otherwise they would leak into later tests, which run one at a time.
        Engine.SetPlatform(RuntimePlatform.Android, true, Application.dataPath);
        try
        {
            HandleWorld hw = new TestWorld().Join();
            // Message 0x104 for player id 1 with the first flag true is what allows building.
            // Without it, no place message is sent.
            Host.Server("\\u0104 i:1 b:true b:false");
            Host.Frames(200);
            Host.Do("touch 100 170 down");
            Host.Frames(1);
            // A touch at (100, 170) sets the same second input byte that holding right sets.
            Assert.Equal(new byte[] { 0, 1, 0, 0, 0 }, Local.inputs);
            Host.Do("touch 100 170 up");
            Host.Do("call PlayerBuild SetBlock 4");
            Host.Do("touch " + Over(3, 3) + " down");
            Host.Frames(2);
            Host.Do("touch " + Over(3, 3) + " up");
            Assert.Equal(4, hw.world[33].bid);
        }
        finally
        {
            Engine.SetTouches();
            Engine.SetPlatform(RuntimePlatform.LinuxPlayer, false, Application.dataPath);
            TouchControls.Enabled = false;
        }
    }

    [Fact]
    public void ACoinIsCollectedOnce()
    {
        HandleWorld hw = new TestWorld().Set(1, 6, 16).Join();
        Host.Frames(200);
        // The coin at column 1, row 6 is cell 61, right where the player lands.
        Assert.True(hw.collectedcoins[61]);
        Assert.Equal("1/1", Host.Text("Coins"));
        Assert.True(Camera.main.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void ArrowsSetTheGravity()
    {
        var w = new TestWorld();
        // A column of block 12 under the spawn leaves the player at the top row with gravity 1,
        // instead of falling to the floor.
        for (int y = 1; y < 7; y++) w.Set(1, y, 12);
        w.Join();
        Host.Frames(100);
        Assert.Equal(1, Local.gravity);
        Assert.Equal(new Vector2(1, -1), Local.scroll);
    }

    [Fact]
    public void TheKeyOpensDoorsForFiveSecondsWithTheCountdown()
    {
        // Key at cell 61, door (19) at cell 65, and block 33 at cell 66 next to it.
        HandleWorld hw = new TestWorld().Set(1, 6, 18).Set(5, 6, 19).Set(6, 6, 33).Join();
        connection con = Host.Script<connection>();
        Assert.Equal(1f, hw.blocks[65].transform.localScale.z);
        // The loop waits up to 400 frames for the fall onto the key.
        for (int i = 0; i < 400 && !con.keyhit; i++) Host.Frames(1);
        Host.Frames(2);
        // The key hit is reported with the key's cell index.
        Assert.Contains("\\u0002 i:61", Host.Sent());
        Assert.True(con.keyhit);
        Assert.Equal(0.00001f, hw.blocks[65].transform.localScale.z);
        // The door flattens, but the block-33 cell next to it keeps its full size.
        Assert.Equal(1f, hw.blocks[66].transform.localScale.z);
        Assert.Equal("5", hw.blocks[65].transform.GetChild(0).GetComponent<TextMesh>().text);
        // Setting keywait to 0.01 ends the five-second countdown within two frames, without
        // running that many frames.
        con.keywait = 0.01f;
        Host.Frames(2);
        Assert.False(con.keyhit);
        Assert.Equal(1f, hw.blocks[65].transform.localScale.z);
        // A door changed to a sign has its label in place of the countdown.
        Host.Server("\\u0001 i:2 i:5 i:6 i:42 s:Hi i:0");
        Host.Frames(2);
        Assert.Equal("Hi", hw.blocks[65].transform.GetChild(0).GetComponent<TextMesh>().text);
    }

    [Fact]
    public void APortalCarriesThePlayerToItsTargetTurningTheVelocity()
    {
        new TestWorld().Set(1, 4, 35, 0, 1, 0, 2, 0).Set(6, 3, 35, 0, 2, 0, 1, 1).Join();
        // Stops as soon as the player has been carried to column 4 or beyond, or after 300 frames.
        for (int i = 0; i < 300 && Local.scroll.x < 4; i++) Host.Frames(1);
        // The player ends on row 3, the row of the second portal, and is moving left.
        Assert.Equal(-3, Local.scroll.y, 1);
        Assert.True(Local.velocity.x < 0);
    }

    [Fact]
    public void WaterSlowsTheFall()
    {
        var w = new TestWorld();
        for (int y = 1; y < 7; y++) w.Set(1, y, 51);
        w.Join();
        Host.Frames(200);
        // The column of block 51 under the spawn leaves the player in water type 1. The fall speed
        // stays above -0.5.
        Assert.Equal(1, Local.watertype);
        Assert.True(Local.velocity.y > -0.5f);
    }

    [Fact]
    public void VisionBlockersBoundWhatIsSeenAndShowTheirDisguise()
    {
        var w = new TestWorld();
        // This builds a full column of block 34 at column 4, each cell with extra byte 5.
        for (int y = 0; y < 8; y++) w.Set(4, y, 34, 0, 5);
        HandleWorld hw = w.Join();
        // On row 1, cells 13 and 14 are visible but cell 15, past the column, is not. The blocker
        // shows its extra byte 5 in place of its own id.
        Assert.True(hw.visibility[13] && hw.visibility[14]);
        Assert.False(hw.visibility[15]);
        Assert.Equal(5, hw.world[14].visibleid(hw, 14));
        Assert.Equal(15, hw.world[15].visibleid(hw, 15));
        // Without the god flag from the server, pressing g leaves god mode off.
        Host.Do("key g");
        Assert.False(Local.isgod);
    }

    [Fact]
    public void GodModeTogglesFlightRevealsTheMapAndIsReported()
    {
        var w = new TestWorld();
        for (int y = 0; y < 8; y++) w.Set(4, y, 34, 0, 5);
        // Passing god: true makes Join send message 0x104 with the third flag true, which is what
        // lets g take effect.
        HandleWorld hw = w.Join(god: true);
        Host.Do("key g");
        Host.Frames(1);
        Assert.True(Local.isgod);
        // In god mode every cell becomes visible, the blocker shows its real id 34, and the switch
        // is sent as 0x5 b:true.
        Assert.True(hw.visibility.All(v => v));
        Assert.Equal(34, hw.world[14].visibleid(hw, 14));
        Assert.EndsWith("\\u0005 b:true", Host.Sent());
    }

    [Fact]
    public void BuildingPlacesTheSelectedBlockOnceAndNotUnderThePlayer()
    {
        HandleWorld hw = new TestWorld().Join();
        Host.Frames(200);
        Host.Do("call PlayerBuild SetBlock 2");
        // Pressing the mouse before build permission sends no place message.
        Host.Do("mouse " + Over(3, 6) + " down");
        Assert.DoesNotContain("\\u0001", Host.Sent());
        Host.Server("\\u0104 i:1 b:true b:false");
        Host.Frames(5);
        Assert.Equal(2, hw.world[63].bid);
        // The button stays down over five frames, yet exactly one place message is sent. Sent
        // messages hold the real control character, while Host.Sent shows it escaped.
        Assert.Single(Connection.Last.Sent, m => m.Type == "\u0001");
        Assert.EndsWith("\\u0001 i:3 i:6 i:2", Host.Sent());
        Host.Do("mouse " + Over(1, 6) + " down");
        Host.Frames(3);
        // The player stands in cell 61, so block 2 is not placed there.
        Assert.Equal(0, hw.world[61].bid);
        Host.Do("call PlayerBuild SetBlock 26");
        Host.Frames(3);
        // Selecting 26 while the button is still held puts 16 into the player's own cell.
        Assert.Equal(16, hw.world[61].bid);
        Host.Do("mouse " + Over(1, 6) + " up");
    }

    [Fact]
    public void HoldingTheMouseSendsABlockWithOptionsOnce()
    {
        HandleWorld hw = new TestWorld().Join();
        Host.Server("\\u0104 i:1 b:true b:false");
        Host.Frames(200);
        Host.Do("call PlayerBuild SetBlock 44");
        Host.Do("mouse " + Over(3, 3) + " down");
        Host.Frames(10);
        Host.Do("mouse " + Over(3, 3) + " up");
        // With selection 44, the cell receives id 34, and holding the button for ten frames still
        // sends one message.
        Assert.Equal(34, hw.world[33].bid);
        Assert.Single(Connection.Last.Sent, m => m.Type == "\u0001");
    }

    [Fact]
    public void BlockOptionsAreCheckedSetAndSent()
    {
        HandleWorld hw = new TestWorld().Join();
        PlayerBuild b = Host.Script<PlayerBuild>();
        Host.Do("call PlayerBuild SetBlock 45");
        Assert.True(Host.Active("PortalOptions") && !Host.Active("TextOptions"));
        Host.Do("type PortalId 70000");
        // An id of 70000 is refused and the field is reset to "0".
        Host.Do("call PlayerBuild SetPortalId");
        Assert.Equal("0", Scenes.Object("PortalId").GetComponent<InputField>().text);
        Host.Do("type PortalTarget 12");
        Host.Do("call PlayerBuild SetPortalDest");
        Host.Do("call PlayerBuild SetRotation 3");
        // Options set while 45 is selected are stored under key 35.
        Assert.Equal(new object[] { 0, 12, 3 }, b.args[35]);
        Host.Do("call PlayerBuild SetBlock 52");
        Assert.True(Host.Active("TextOptions"));
        Host.Do("call PlayerBuild SetAlignment 2");
        Host.Do("call PlayerBuild Rotate -1");
        Scenes.Object("Font").GetComponent<Dropdown>().value = 3;
        Host.Do("call PlayerBuild SetFont");
        // 0x80 | 7 << 3 | 3 = 128 + 56 + 3 = 187, which is the value sent with the sign below.
        Assert.Equal(0x80 | 7 << 3 | 3, b.args[42][1]);
        Host.Server("\\u0104 i:1 b:true b:false");
        Host.Frames(200);
        Host.Do("mouse " + Over(3, 3) + " down");
        Host.Frames(3);
        // With the sign selected, pressing on a cell places nothing until UpdateText sends the
        // text.
        Assert.Equal(0, hw.world[33].bid);
        Host.Do("type SignText Hello");
        Host.Do("call PlayerBuild UpdateText");
        Host.Frames(3);
        Assert.EndsWith("\\u0001 i:3 i:3 i:42 s:Hello i:187", Host.Sent());
        Host.Do("mouse 0 0 up");
    }

    [Fact]
    public void DraggingAPaletteBlockFillsASlotTheDisguiseOrTheSelection()
    {
        new TestWorld().Join();
        PlayerBuild b = Host.Script<PlayerBuild>();
        // 400 - 390 + 15 * 4 = 70: icons are 15 pixels apart starting at x 10, so this is the
        // fifth icon.
        float iconX = 400 - 390 + 15 * 4;
        Host.Do("mouse " + iconX + " 40 down");
        Assert.False(b.build);
        Host.Do("mouse 445 100 down");
        Host.Do("mouse 445 100 up");
        // Dropping the icon at (445, 100) puts 5 into blockbar slot 6 and turns build on.
        Assert.Equal(5, b.blockbar[6]);
        Assert.True(b.build);
        Host.Do("call PlayerBuild SetBlock 2");
        Host.Do("call PlayerBuild SetBlock 44");
        Host.Do("mouse " + iconX + " 40 down");
        Host.Do("mouse 60 300 up");
        // With 44 selected, dropping at (60, 300) sets the disguise shown in sel1_1 to 5.
        Assert.Equal(5f, b.sel1_1.localScale.z);
        Host.Do("mouse " + (iconX + 15 * 10) + " 40 down");
        Host.Do("mouse 60 300 up");
        // The icon 150 pixels further along, dropped on the same spot, leaves the disguise at 5.
        Assert.Equal(5f, b.sel1_1.localScale.z);
        Host.Do("mouse " + (iconX + 15 * 10) + " 40 down");
        Host.Do("mouse 400 300 up");
        // Dropping that icon at the screen centre selects block 15 instead.
        Assert.Equal(15, b.blockuse);
    }

    [Fact]
    public void OtherPlayersJoinMoveChatChangeAndLeave()
    {
        HandleWorld hw = new TestWorld().Join();
        connection con = Host.Script<connection>();
        // Player id 2 joins at (3, -6). Its first child is the name label coloured by rank 4, and
        // its second child carries accessory material 3.
        Host.Server("\\u0101 i:2 f:3 f:-6 s:bob x:00 i:4 i:2 b:false i:0 i:3 b:true");
        Transform bob = con.transform.Find("2");
        Assert.Equal("bob", bob.GetChild(0).GetComponent<TextMesh>().text);
        Assert.Equal(connection.rankcolors[4], bob.GetChild(0).GetComponent<TextMesh>().color);
        Assert.Same(Host.Script<guiscript>().accmats[3], bob.GetChild(1).GetComponent<MeshRenderer>().sharedMaterial);
        Assert.EndsWith("<b><color=#FF0000>bob</color> joined the world.</b>\r\n", con.chatbox.text);
        Host.Server("\\u0000 i:2 f:5 f:-6 x:0000000000 i:0 f:0 f:0");
        Host.Frames(3);
        // After the move message and three frames, player 2 is at x 5 to one decimal place.
        Assert.Equal(5, bob.position.x, 1);
        Host.Server("\\u0004 i:2 s:hi all");
        Assert.EndsWith("<b><color=#FF0000>bob</color></b>: hi all\r\n", con.chatbox.text);
        Host.Server("\\u0005 s:* system");
        Host.Server("\\u0003 i:2 i:5 i:1");
        Assert.Same(Host.Script<guiscript>().materials[5], bob.GetComponent<MeshRenderer>().sharedMaterial);
        Host.Server("\\u0006 i:2 f:1 f:0 f:0");
        Assert.Equal(new Color(1, 0, 0), bob.GetChild(3).GetComponent<Light>().color);
        // The light colour message changes only player 2's light, not the local player's.
        Assert.NotEqual(new Color(1, 0, 0), Local.transform.GetChild(3).GetComponent<Light>().color);
        Host.Server("\\u0007 i:2 b:true");
        Assert.True(bob.GetComponent<PlayerPhysics>().isgod);
        // A block placed by player 2 at column 3, row 2 is cell 23. The new coin raises the total
        // to 0/1.
        Host.Server("\\u0001 i:2 i:3 i:2 i:16");
        Assert.Equal(16, hw.world[23].bid);
        Host.Frames(1);
        Assert.Equal("0/1", Host.Text("Coins"));
        Host.Server("\\u0105 s:My <b>world b:true b:false");
        Assert.Equal("My <\u009Db>world", Host.Text("WorldTitle"));
        Assert.False(Host.Active("Minimap"));
        Scenes.Object("bob").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("bob", Host.Script<guiscript>().highlightedplayer);
        // Clicking player 2's list button highlights that player. Its pixel on the players texture
        // starts at red 1 and then changes from frame to frame.
        Assert.Equal(1, hw.players.GetPixel(Mathf.RoundToInt(bob.position.x), 6).r);
        Host.Frames(10);
        float pulse = hw.players.GetPixel(Mathf.RoundToInt(bob.position.x), 6).r;
        Host.Frames(10);
        Assert.NotEqual(pulse, hw.players.GetPixel(Mathf.RoundToInt(bob.position.x), 6).r);
        Host.Server("\\u0102 i:2 b:false");
        Host.Frames(1);
        // Leaving removes the player object and the list entry, and clears the highlight.
        Assert.Null(con.transform.Find("2"));
        Assert.Null(con.playerlist.Find("bob"));
        Assert.Equal("", Host.Script<guiscript>().highlightedplayer);
        Assert.EndsWith("<b><color=#FF0000>bob</color> left the world.</b>\r\n", con.chatbox.text);
    }

    [Fact]
    public void ModerationRepliesAndDisconnectsShowTheirTexts()
    {
        new TestWorld().Join();
        guiscript gs = Host.Script<guiscript>();
        Host.Server("\\u0106 i:1");
        Assert.Equal("Success", gs.reportt1.text);
        gs.menuopen = 4;
        // With menuopen 4 the 0x666 reply goes to bant1. With 0, a success goes to msgt1 and a
        // failure goes to bant1.
        Host.Server("\\u0666 b:true");
        Assert.Equal("Success", gs.bant1.text);
        gs.menuopen = 0;
        Host.Server("\\u0666 b:true");
        Assert.Equal("Success", gs.msgt1.text);
        Host.Server("\\u0666 b:false");
        Assert.Equal("Failure", gs.bant1.text);
        Host.Server("\\u0667 s:Be nice");
        Assert.Equal("Be nice", Host.Text("StaffMessageText"));
        Assert.True(Host.Active("StaffMessage"));
        Host.Server("\\u0107 s:griefing b:true");
        Host.Frames(1);
        Assert.Equal("You have been permanently banned from the game for: griefing", Host.Text("DisconnectedText"));
        Assert.True(Host.Active("Disconnected"));
        Assert.False(Host.Script<HandleWorld>().physicsrunning || Host.Active("Minimap"));
        // A later dropped connection does not overwrite the ban text.
        Host.Do("drop receivedBytes == 0");
        Assert.Equal("You have been permanently banned from the game for: griefing", Host.Text("DisconnectedText"));
    }

    [Fact]
    public void ATemporaryBanAndADroppedConnectionShowTheirReasons()
    {
        new TestWorld().Join();
        // The lift time travels as the long from DateTime.ToBinary.
        Host.Server("\\u0107 s:spam b:false l:" + new System.DateTime(2030, 1, 2, 3, 4, 5, System.DateTimeKind.Utc).ToBinary());
        Host.Frames(1);
        Assert.StartsWith("You are banned from the game for: spam\nYour ban will be lifted at ", Host.Text("DisconnectedText"));
        Host.Do("drop Server restarting");
        Assert.Equal("You have disconnected with the following message:\nServer restarting", Host.Text("DisconnectedText"));
    }

    [Fact]
    public void ClosingTheWindowAsksAndConfirmingQuitsAndEndsTheWatchdog()
    {
        new TestWorld().Join();
        connection con = Host.Script<connection>();
        // Keeps the watchdog thread so the test can check that it ends within 2 seconds of
        // confirming.
        System.Threading.Thread watchdog = con.t;
        // Closing the window only shows QuitConfirm. Nothing quits until ConfirmQuit true is
        // called.
        Host.Do("quit");
        Assert.False(Engine.Quitted);
        Assert.True(Host.Active("QuitConfirm"));
        Host.Do("call guiscript ConfirmQuit true");
        Assert.True(Engine.Quitted);
        Assert.False(Connection.Last.Connected);
        Assert.True(watchdog.Join(2000));
    }

    [Fact]
    public void FramesThatStallPastTheCooldownQuitTheGame()
    {
        new TestWorld().Join();
        // Calling Engine.Frame directly skips Host.Frames' sleeping, so simulated time runs ahead
        // of the real clock. The watchdog then quits within 400 frames (8 simulated seconds) and
        // clears t.
        for (int i = 0; i < 400 && !Engine.Quitted; i++) Engine.Frame(0.02f);
        Assert.True(Engine.Quitted);
        Assert.Null(Host.Script<connection>().t);
    }

    [Fact]
    public void RotateScriptTurnsByItsRateEachSecond()
    {
        new TestWorld().Join();
        Transform icon = Scenes.Object("CoinIcon").transform;
        float before = icon.eulerAngles.y;
        Host.Frames(25);
        // 25 frames of 0.02 s are 0.5 s, so a 45-degree turn means 90 degrees per second.
        Assert.Equal(45, icon.eulerAngles.y - before, 1);
    }
}
