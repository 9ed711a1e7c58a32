// The start's scene code for the game scene (see Scenes.cs). World objects are plain Transforms in
// world units; the camera is orthographic, 16 units high, following the local player.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The ids that are not always solid (UpdateBlock draws them flat).</summary>
    public static readonly ushort[] NonSolid = { 0, 10, 11, 12, 13, 14, 16, 17, 18, 19, 29, 30, 31, 32, 33, 35, 42, 51 };

    /// <summary>A world object (plain Transform) under parent.</summary>
    public static GameObject W(Transform parent, string name, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent == null) go.SetActive(false);
        else go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>A player: smiley MeshRenderer with name tag, accessory, light mesh and Light.</summary>
    static PlayerPhysics Player(Transform parent, string name, HandleWorld hw, connection con, guiscript gs)
    {
        GameObject p = W(parent, name, 1, -1, -0.7f);
        p.AddComponent<MeshRenderer>();
        W(p.transform, "NameTag").AddComponent<TextMesh>().gameObject.AddComponent<MeshRenderer>();
        W(p.transform, "Accessory").AddComponent<MeshRenderer>();
        W(p.transform, "LightMesh").AddComponent<MeshRenderer>();
        W(p.transform, "Glow").AddComponent<Light>();
        PlayerPhysics pp = p.AddComponent<PlayerPhysics>();
        pp.hw = hw; pp.con = con; pp.scr = gs;
        return pp;
    }

    static Material[] Materials(int n) { return Enumerable.Range(0, n).Select(i => new Material((Shader)null) { name = i.ToString() }).ToArray(); }

    static GameObject Game()
    {
        GameObject root = W(null, "GameScene");
        Transform r = root.transform;
        GameObject cam = W(r, "Main Camera", 1, -1, -10);
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioSource>();
        var hw = W(r, "World").AddComponent<HandleWorld>();
        var con = W(r, "Players").AddComponent<connection>();
        // The canvas's children are placed in screen pixels.
        Transform c = N(r, "Canvas", 0, 0, 800, 600).transform;
        var gs = c.gameObject.AddComponent<guiscript>();

        // The world: the block template first, then the prefabs and the background.
        W(hw.transform, "Block", 0, 0, -0.45f).AddComponent<MeshRenderer>();
        Transform prefabs = W(r, "Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        hw.counter = W(prefabs, "Counter");
        hw.counter.AddComponent<TextMesh>();
        hw.counter.AddComponent<MeshRenderer>();
        hw.label = W(prefabs, "Label");
        hw.label.AddComponent<TextMesh>();
        hw.label.AddComponent<MeshRenderer>();
        hw.bg = W(r, "Background").transform;
        hw.bg.gameObject.AddComponent<MeshRenderer>();
        hw.btex = Enumerable.Range(0, 51).Select(i => (Texture)new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "block" + i }).ToArray();
        hw.bcol = Enumerable.Range(0, 51).Select(i => new Color(1, 1, 1, i == 50 ? 0.5f : 1)).ToArray();
        hw.transparentShader = Enumerable.Range(0, 52).Select(i => NonSolid.Contains((ushort)i)).ToArray();
        hw.textures = new Texture[] { new Texture2D(1, 1, TextureFormat.RGBA32, false), new Texture2D(1, 1, TextureFormat.RGBA32, false) };
        hw.textFonts = Enumerable.Range(0, 8).Select(i => new Font { name = "font" + i }).ToArray();
        hw.nonsolidids = NonSolid.ToList();
        hw.con = con;
        hw.gs = gs;
        GameObject minimap = N(c, "Minimap", 740, 60, 100, 100);
        hw.minimapImage = Add<RawImage>(minimap.transform, "MinimapImage", 0, 0, 20, 20);
        hw.playersImage = Add<RawImage>(minimap.transform, "PlayersImage", 0, 0, 20, 20);
        hw.mmapslider = Add<Slider>(c, "MinimapSlider", 740, 120, 100, 10);
        hw.mmapslider.value = 1;
        hw.coindisp = Add<Text>(c, "Coins", 740, 580, 100, 30);
        N(hw.coindisp.transform, "CoinIcon").AddComponent<RotateScript>().rot = new Vector3(0, 90, 0);

        // The players: the hidden template first; the local player under the camera.
        PlayerPhysics sample = Player(con.transform, "SamplePlayer", hw, con, gs);
        sample.multiplayerversion = true;
        sample.gameObject.SetActive(false);
        PlayerPhysics local = Player(cam.transform, "Player", hw, con, gs);
        local.transform.localPosition = new Vector3(0, 0, 9.3f);
        local.inspect = Add<Text>(c, "Inspect", 400, 540, 300, 40);
        hw.phys = local;
        con.world = hw;
        con.localp = local;
        con.gs = gs;
        con.minimap = minimap;
        con.comicsans = new Font { name = "Comic Sans" };
        con.chatbox = Add<InputField>(c, "Chat", 150, 560, 300, 80);
        con.worldData = Add<Text>(c, "WorldTitle", 400, 585, 300, 30);
        con.worldOwner = Add<Text>(c, "WorldOwner", 400, 565, 300, 20);
        con.playerlist = N(c, "PlayerList", 700, 450, 160, 30).transform;
        GameObject entry = Hidden(N(con.playerlist, "PlayerEntry", 0, 0, 160, 30));
        entry.AddComponent<Button>();
        Add<Image>(entry.transform, "RankIcon", -70, 0, 20, 20);
        Add<Text>(entry.transform, "PlayerName", 10, 0, 120, 30);
        con.icons = new Sprite[] { null, new Sprite(), new Sprite(), new Sprite(), new Sprite() };

        PlayerBuild build = local.gameObject.AddComponent<PlayerBuild>();
        build.con = con;
        build.hw = hw;
        build.solidBlocks = Enumerable.Range(1, 50).Where(i => i < 10 || i >= 20 && i <= 28 || i > 35 && i != 42 && i < 51).ToList();
        local.gameObject.AddComponent<TouchControls>().scr = gs;
        Transform sel1 = Hidden(N(c, "VisionOptions", 60, 300, 80, 80)).transform;
        build.sel1_1 = Add<RawImage>(sel1, "BlockSlot", 0, 0, 40, 40).GetComponent<RectTransform>();
        build.sel2 = Hidden(N(c, "PortalOptions", 60, 300, 100, 200)).transform;
        build.sel2_1 = Add<InputField>(build.sel2, "PortalId");
        build.sel2_2 = Add<InputField>(build.sel2, "PortalTarget");
        for (int i = 2; i < 6; i++) N(build.sel2, "PortalLabel" + i);
        for (int i = 0; i < 4; i++) Add<Image>(build.sel2, "PortalRotation" + i, -30 + 20 * i, -80, 18, 18);
        build.sel3 = Hidden(N(c, "TextOptions", 60, 300, 100, 200)).transform;
        build.sel3_1 = Add<InputField>(build.sel3, "SignText");
        for (int i = 1; i < 3; i++) N(build.sel3, "TextLabel" + i);
        for (int i = 0; i < 3; i++) Add<Image>(build.sel3, "Alignment" + i, -30 + 30 * i, -40, 25, 18);
        N(build.sel3, "FontLabel");
        Add<Dropdown>(build.sel3, "Font");
        N(build.sel3, "RotateButtons");
        N(build.sel3, "RotationPreview");

        // The palette (block id in each icon's z scale) and the hotbar.
        Transform palette = N(c, "Content", 400, 40, 800, 60).transform;
        for (int id = 1; id <= 51; id++)
        {
            GameObject icon = Add<Image>(palette, "Image" + id, -390 + 15 * ((id - 1) % 52), 0, 14, 28).gameObject;
            icon.transform.localScale = new Vector3(1, 1, id);
            Add<RawImage>(icon.transform, "Icon").texture = id < 51 ? hw.btex[id] : null;
        }
        Transform bar = N(c, "Panel", 400, 100, 320, 32).transform;
        for (int i = 0; i < 10; i++) Add<RawImage>(bar, "Image" + i, -135 + 30 * i, 0, 28, 28);
        var drag = Add<RawImage>(c, "DragIcon", 0, 0, 28, 28).gameObject.AddComponent<Dragger>();
        drag.bld = build;
        string[] touch = { "TouchP1", "TouchP2", "TouchP3", "TouchP4", "TouchP5" };
        for (int i = 0; i < 5; i++) Add<Image>(c, touch[i], i < 2 ? 40 + 60 * i : 580 + 60 * (i - 2), 170, 50, 50);

        // guiscript's panels; child 0 of each holds what its code reaches.
        gs.materials = Materials(8);
        gs.accmats = Materials(6);
        gs.rt2 = (RectTransform)Hidden(N(c, "Disconnected", 400, 300, 400, 200)).transform;
        Add<Text>(gs.rt2, "DisconnectedText");
        gs.worldsettings = (RectTransform)Hidden(N(c, "WorldSettings")).transform;
        Transform ws = N(gs.worldsettings, "WorldSettingsPanel").transform;
        N(ws, "WorldSettingsTitle");
        N(ws, "TitleLabel");
        Add<InputField>(ws, "TitleField");
        Add<Toggle>(ws, "VisibleToggle");
        Add<Toggle>(ws, "MinimapToggle");
        gs.reportmenu = Panel(c, "ReportMenu", 6, out gs.reportt1, out gs.reportt2);
        gs.banmenu = Panel(c, "BanMenu", 8, out gs.bant1, out gs.bant2);
        gs.msgmenu = Panel(c, "MsgMenu", 6, out gs.msgt1, out gs.msgt2);
        gs.playermenu = (RectTransform)Hidden(N(c, "PlayerMenu", 400, 300, 200, 100)).transform;
        Add<Text>(gs.playermenu, "PlayerMenuName");
        gs.staffmenu = (RectTransform)Hidden(N(c, "StaffMessage", 400, 300, 300, 150)).transform;
        Add<Text>(gs.staffmenu, "StaffMessageText");
        gs.quitmenu = (RectTransform)Hidden(N(c, "QuitConfirm", 400, 300, 300, 150)).transform;
        Add<Text>(gs.quitmenu, "QuitQuestion").text = "Do you really want to quit?";
        return root;
    }

    /// <summary>A hidden pop-up whose panel (child 0) has n children; the last two are the
    /// result view (holding the two result texts) and the form.</summary>
    static RectTransform Panel(Transform c, string name, int n, out Text t1, out Text t2)
    {
        var menu = (RectTransform)Hidden(N(c, name, 400, 300, 400, 300)).transform;
        Transform panel = N(menu, name + "Panel").transform;
        for (int i = 0; i < n - 2; i++) N(panel, name + "Part" + i);
        Transform result = Hidden(N(panel, name + "Result")).transform;
        t1 = Add<Text>(result, name + "Result1");
        t2 = Add<Text>(result, name + "Result2");
        N(panel, name + "Form");
        return menu;
    }
}
