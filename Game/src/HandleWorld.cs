/*
 * Keeps a tile world as a flat row-major array of block records, decodes it from a big-endian byte
 * stream, and mirrors each cell in a scene object, a minimap pixel and a players-overlay pixel. On
 * the frame physics first runs, Update calls DoBlocks. DoBlocks sizes every per-cell array, loads
 * or generates the cells, builds one renderer object per cell from the first child and computes
 * visibility. After that, changes travel through flags: update marks objects for UpdateBlock,
 * mapupdate with mapmodified picks the minimap pixels Update redraws, and updatecoins asks for a
 * coin recount. Visibility comes from a flood fill out of the player's cell that stops at id 34,
 * or covers everything in god mode, while key state, door and gate proximity and gravity swap
 * materials and reflag cells every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;

public class HandleWorld : MonoBehaviour
{
    /// <summary>
    /// Grid size in cells; DoBlocks sizes every per-cell array and both textures to worldWidth *
    /// worldHeight, and cell index i sits at column i % worldWidth, row i / worldWidth.
    /// </summary>
    public ushort worldWidth = 20;
    public ushort worldHeight = 20;

    /// <summary>
    /// Encoded world read by loadFromBytes; when it is empty, DoBlocks generates a bordered empty
    /// room instead.
    /// </summary>
    public byte[] mpworld = new byte[]{};
    public _Block[] world = new _Block[] { };
    /// <summary>
    /// Per-cell visible flags, written by fill or visibleAll and read by UpdateBlock.
    /// </summary>
    public bool[] visibility = new bool[] { };
    /// <summary>
    /// Cells whose scene object must be restyled; Update handles them only near the player and
    /// clears each flag it handles.
    /// </summary>
    public bool[] update = new bool[] { };
    /// <summary>
    /// Cells whose minimap pixel must be redrawn; honoured only on a frame where mapmodified is 1,
    /// and cleared by both redraw paths.
    /// </summary>
    public bool[] mapupdate = new bool[] { };
    public bool[] collectedcoins = new bool[] { };
    /// <summary>
    /// Player-overlay pixel indices still fading; FixedUpdate dims each one and drops it once
    /// transparent.
    /// </summary>
    public HashSet<int> playermapupdate = new HashSet<int>();

    /// <summary>
    /// Minimap redraw request, read and reset by Update: 0 nothing, 1 only cells flagged in
    /// mapupdate, 2 every cell.
    /// </summary>
    public ushort mapmodified = 0;

    /// <summary>
    /// Picked by the low three bits of a text block's flags byte, so eight entries cover every
    /// value.
    /// </summary>
    public Font[] textFonts = new Font[] { };

    /// <summary>
    /// Last proximity results for doors (id 19) and gates (id 33); a change triggers KeyUpdate.
    /// </summary>
    bool playerInDoor = false;
    bool playerInGate = false;

    /// <summary>
    /// Cleared at the start of every Update and refilled only on frames that recount, while
    /// coindisp keeps the last shown result.
    /// </summary>
    public uint gotcoins = 0;
    public uint maxcoins = 0;

    public bool updateall = false;

    /// <summary>
    /// Set from outside; the first true that Update sees builds the world once, tracked by
    /// physicswasrunning.
    /// </summary>
    public bool physicsrunning = false;
    bool physicswasrunning = false;

    public bool updatecoins = false;

    Color bgColor;

    /// <summary>
    /// Material i uses btex[i - 1] and bcol[i - 1], so bcol needs btex.Length entries and
    /// transparentShader needs btex.Length + 1.
    /// </summary>
    public Texture[] btex;
    public Color[] bcol;
    /// <summary>
    /// Full-frame buffer for minimap redraws when mapmodified is 2.
    /// </summary>
    public Color32[] mapColors;
    public bool[] transparentShader;
    /// <summary>
    /// One material per visible id, indexed by the value visibleid returns.
    /// </summary>
    Material[] mats;

    public Block[] blocks = new Block[] { };

    public GameObject counter;
    public GameObject particle;
    public GameObject label;

    /// <summary>
    /// Textures for material 18: index 1 while the key is hit, index 0 otherwise.
    /// </summary>
    public Texture[] textures = new Texture[2];

    public PlayerPhysics phys;
    public connection con;

    public RawImage minimapImage;
    public RawImage playersImage;

    /// <summary>
    /// One pixel per cell; the players texture is the same size and stays transparent except for
    /// player dots.
    /// </summary>
    public Texture2D minimap;
    public Texture2D players;

    public Slider mmapslider;

    public guiscript gs;

    /// <summary>
    /// Minimap colour per visible id; there must be an entry for every id that visibleid can
    /// return.
    /// </summary>
    public static Color32[] minimapColors = new Color32[]
    {
        new Color32(0,0,0,255),
        new Color32(180,180,180,255),
        new Color32(200,32,32,255),
        new Color32(220,150,32,255),
        new Color32(200,200,32,255),
        new Color32(32,200,32,255),
        new Color32(32,200,200,255),
        new Color32(32,32,200,255),
        new Color32(150,32,200,255),
        new Color32(220,32,140,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,0),
        new Color32(255,255,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(255,255,255,255),
        new Color32(150,150,150,255),
        new Color32(167,27,27,255),
        new Color32(183,125,27,255),
        new Color32(167,167,27,255),
        new Color32(27,167,27,255),
        new Color32(27,167,167,255),
        new Color32(27,27,167,255),
        new Color32(125,27,167,255),
        new Color32(183,27,116,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(0,0,0,255),
        new Color32(255,255,255,255),
        new Color32(255,255,255,255),
        new Color32(128,255,255,255),
        new Color32(134,92,41,255),
        new Color32(48,48,48,255),
        new Color32(110,110,110,255),
        new Color32(106,116,106,255),
        new Color32(64,35,17,255),
        new Color32(100,130,100,255),
        new Color32(0,0,0,255),
        new Color32(220,220,220,255),
        new Color32(220,194,168,255),
        new Color32(220,194,141,255),
        new Color32(192,164,145,255),
        new Color32(220,140,43,255),
        new Color32(194,220,168,255),
        new Color32(160,101,27,255),
        new Color32(116,67,4,255),
        new Color32(0,128,255,255),
    };

    /// <summary>
    /// Background quad that DoBlocks stretches over the whole grid.
    /// </summary>
    public Transform bg;

    public Text coindisp;

    /// <summary>
    /// Backtrack stack for fill, reallocated on each visibility pass.
    /// </summary>
    List<int> fillstack = new List<int>();

    public List<ushort> nonsolidids = new List<ushort>();

    /// <summary>
    /// Builds one material per visible id before any cell is drawn. Slot 0 is a grey tint of
    /// btex[15], and slot i &gt; 0 uses texture and colour i - 1. A transparent-flagged slot gets
    /// Transparent/Diffuse when its colour alpha is below 1 and Cutout otherwise, so a partly
    /// see-through colour blends instead of being clipped; unflagged slots use plain Diffuse.
    /// </summary>
    void Start()
    {
        Shader transparent = Shader.Find("Legacy Shaders/Transparent/Cutout/Diffuse");
        Shader normal = Shader.Find("Legacy Shaders/Diffuse");
        Shader noalpha = Shader.Find("Legacy Shaders/Transparent/Diffuse");
        mats = new Material[btex.Length + 1];
        for (int i = 0; i < mats.Length; i++)
        {
            if (i == 0)
            {
                Material mat = new Material(transparentShader[i] ? transparent : normal);
                mat.name = i.ToString();
                mat.color = new Color(.5f, .5f, .5f, 1);
                mat.mainTexture = btex[15];
                mats[i] = mat;
            }
            else
            {
                Material mat = new Material(transparentShader[i] ? bcol[i - 1].a < 1 ? noalpha : transparent : normal);
                mat.name = i.ToString();
                mat.color = bcol[i - 1];
                mat.mainTexture = btex[i - 1];
                mats[i] = mat;
            }
        }
    }

    /// <summary>
    /// Decodes big-endian 16-bit ids into world from index 0. Id 34 carries one 16-bit value, 35
    /// two 16-bit values and a byte, and 42 a length byte, that many 16-bit characters and a flags
    /// byte. Id 65535 starts a run: block id, 16-bit count, then that block's payload once.
    /// Decoding stops when world is full, fewer than two bytes remain or a record is cut short, and
    /// cells not reached keep their previous contents.
    /// </summary>
    public void loadFromBytes(byte[] dat)
    {
        int bytesindex = 0;
        int worldindex = 0;
        // The step of 2 covers the id itself; each case adds its payload size, so a record spans 2
        // bytes plus its payload.
        for (; bytesindex + 1 < dat.Length && worldindex < world.Length; bytesindex += 2)
        {
            ushort blockid = (ushort)((dat[bytesindex] << 8) + dat[bytesindex + 1]);
            // Example run: FF FF 00 01 00 03 fills three cells with id 1, and bytesindex advances
            // 4 inside plus 2 from the loop, six bytes in all. Because of this marker, 65535 can
            // never be stored as a plain id.
            if (blockid == 65535)
            {
                if (bytesindex + 5 >= dat.Length) return;
                ushort repeatBlockId = (ushort)((dat[bytesindex + 2] << 8) + dat[bytesindex + 3]);
                ushort repeatCount = (ushort)((dat[bytesindex + 4] << 8) + dat[bytesindex + 5]);
                List<object> repeatExtraData = new List<object>();
                switch (repeatBlockId)
                {
                    case 34:
                        // Payload offsets are 4 higher in run records because the run id and count
                        // sit between the marker and the data.
                        if (bytesindex + 7 >= dat.Length) return;
                        repeatExtraData.Add((dat[bytesindex + 6] << 8) + dat[bytesindex + 7]);
                        bytesindex += 2;
                        break;
                    case 35:
                        if (bytesindex + 10 >= dat.Length) return;
                        repeatExtraData.Add((dat[bytesindex + 6] << 8) + dat[bytesindex + 7]);
                        repeatExtraData.Add((dat[bytesindex + 8] << 8) + dat[bytesindex + 9]);
                        repeatExtraData.Add((int)dat[bytesindex + 10]);
                        bytesindex += 5;
                        break;
                    case 42:
                        // Run text record: len at +6, characters at +7 through +6 + 2len, flags at
                        // +7 + 2len. The loop leaves j at 2len + 1, also for len 0, so j + 1, plus
                        // 4 and the loop's 2, consumes 2len + 8 bytes.
                        if (bytesindex + 6 >= dat.Length) return;
                        int len = dat[bytesindex + 6];
                        // Requires the flags byte at +7 + 2len to exist.
                        if (bytesindex + 7 + len * 2 >= dat.Length) return;
                        string stringToLoad = string.Empty;
                        int j;
                        for (j = 1; j < len * 2; j += 2)
                        {
                            stringToLoad += (char)(dat[bytesindex + 6 + j] * 256 + dat[bytesindex + 7 + j]);
                        }
                        repeatExtraData.Add(stringToLoad);
                        repeatExtraData.Add((int)dat[bytesindex + 6 + j]);
                        bytesindex += j + 1;
                        break;
                }
                // A count larger than the remaining cells is cut at the world's end; count 0
                // writes nothing but still consumes the record.
                for (int i = 0; i < repeatCount && worldindex < world.Length; i++)
                {
                    world[worldindex] = new _Block(repeatBlockId, repeatExtraData);
                    worldindex++;
                }
                bytesindex += 4;
                continue;
            }
            List<object> extraData = new List<object>();
            switch (blockid)
            {
                case 34:
                    // Plain id-34 record: 4 bytes in all.
                    if (bytesindex + 3 >= dat.Length) return;
                    extraData.Add((dat[bytesindex + 2] << 8) + dat[bytesindex + 3]);
                    bytesindex += 2;
                    break;
                case 35:
                    // Plain id-35 record: two 16-bit values and a byte, 7 bytes in all.
                    if (bytesindex + 6 >= dat.Length) return;
                    extraData.Add((dat[bytesindex + 2] << 8) + dat[bytesindex + 3]);
                    extraData.Add((dat[bytesindex + 4] << 8) + dat[bytesindex + 5]);
                    extraData.Add((int)dat[bytesindex + 6]);
                    bytesindex += 5;
                    break;
                case 42:
                    // Plain text record: id, len byte, 2len character bytes and a flags byte.
                    // Example: len 2 puts the flags byte at +7 and advances 8 bytes.
                    if (bytesindex + 2 >= dat.Length) return;
                    int len = dat[bytesindex + 2];
                    if (bytesindex + 3 + len * 2 >= dat.Length) return;
                    string stringToLoad = string.Empty;
                    int j;
                    for (j = 1; j < len * 2; j += 2)
                    {
                        stringToLoad += (char)(dat[bytesindex + 2 + j] * 256 + dat[bytesindex + 3 + j]);
                    }
                    extraData.Add(stringToLoad);
                    extraData.Add((int)dat[bytesindex + 2 + j]);
                    bytesindex += j + 1;
                    break;
            }
            // Any other id takes no payload and gets an empty extra-data list.
            world[worldindex] = new _Block(blockid, extraData);
            worldindex++;
        }
    }

    /// <summary>
    /// Redecodes mpworld over the existing arrays, which DoBlocks must already have sized,
    /// recomputes visibility and flags every cell for restyling; the minimap gets a full redraw
    /// because updateVisibility sets mapmodified to 2.
    /// </summary>
    public void loadBlocks()
    {
        loadFromBytes(mpworld);
        updateVisibility();
        for (int b = 0; b < update.Length; b++) update[b] = true;
    }

    /// <summary>
    /// Order matters: arrays and textures are allocated first, cells are filled next, objects are
    /// created after that, and only then can updateVisibility and UpdateAllBlocks read both world
    /// and blocks.
    /// </summary>
    void DoBlocks()
    {
        world = new _Block[worldWidth * worldHeight];
        blocks = new Block[worldWidth * worldHeight];
        collectedcoins = new bool[worldWidth * worldHeight];
        visibility = new bool[worldWidth * worldHeight];
        update = new bool[worldWidth * worldHeight];
        mapupdate = new bool[worldWidth * worldHeight];

        mapColors = new Color32[worldWidth * worldHeight];

        minimap = new Texture2D(worldWidth, worldHeight, TextureFormat.RGBA32, false);
        minimap.filterMode = FilterMode.Point;
        minimapImage.texture = minimap;

        players = new Texture2D(worldWidth, worldHeight, TextureFormat.RGBA32, false);
        // The overlay starts fully transparent; the first Apply in FixedUpdate uploads it.
        Color[] blankfill = new Color[worldWidth * worldHeight];
        for (int i = 0; i < blankfill.Length; i++)
        {
            blankfill[i] = new Color(0, 0, 0, 0);
        }
        players.SetPixels(0, 0, worldWidth, worldHeight, blankfill);
        players.filterMode = FilterMode.Point;
        playersImage.texture = players;

        // With no encoded world, the outer ring gets id 1 and the inside id 0; in a 20 x 20 grid,
        // cells with x or y equal to 0 or 19 form the ring.
        if (mpworld.Length == 0)
        {
            for (uint i = 0; i < world.Length; i++)
            {
                uint x = i % worldWidth;
                uint y = i / worldWidth;
                if (x == 0 || y == 0 || x == worldWidth - 1 || y == worldHeight - 1)
                {
                    world[i] = new _Block(1);
                }
                else
                {
                    world[i] = new _Block(0);
                }
            }
        }
        else
        {
            loadFromBytes(mpworld);
        }
        ulong j = 1;
        // The first child is the template and becomes blocks[0] itself; every other cell gets a
        // clone at (j % worldWidth, -(j / worldWidth), -0.45), so rows run along negative y.
        GameObject block = transform.GetChild(0).gameObject;
        Block bl = new Block();
        bl.transform = block.transform;
        bl.renderer = block.GetComponent<MeshRenderer>();
        bl.mat = bl.renderer.material;
        blocks[0] = bl;
        while (j < (ulong)world.Length)
        {
            GameObject b = Instantiate(block);
            b.transform.SetParent(transform);
            b.transform.position = new Vector3(j % worldWidth, -Mathf.Floor(j / worldWidth), -.45f);
            b.name = j.ToString();
            Block b2 = new Block();
            b2.transform = b.transform;
            b2.renderer = b.GetComponent<MeshRenderer>();
            b2.mat = b2.renderer.material;
            blocks[j] = b2;
            // Forces a garbage collection after every 1000 clones.
            if (j % 1000 == 0) GC.Collect();
            j++;
        }
        // Centred on the grid, e.g. (9.5, -9.5) for 20 x 20, so it spans -0.5 to 19.5 on each axis
        // to match unit cells centred on integer coordinates; the texture repeats once per cell.
        bg.position = new Vector3(worldWidth / 2f - 0.5f, -worldHeight / 2f + .5f, 0);
        bg.localScale = new Vector3(worldWidth, worldHeight, 1);
        MeshRenderer mr = bg.GetComponent<MeshRenderer>();
        mr.material.mainTextureScale = new Vector2(worldWidth, worldHeight);
        updateVisibility();
        UpdateAllBlocks();
        mapmodified = 2;
    }

    /// <summary>
    /// Restyles every cell whatever its update flag; the flags themselves stay set.
    /// </summary>
    public void UpdateAllBlocks()
    {
        for (int i = 0; i < world.Length; i++)
        {
            UpdateBlock(i);
        }
    }

    /// <summary>
    /// Brings one cell's object in line with its block, visibility, the key state and door and gate
    /// proximity. vi is true when the cell is not visible. bid, the stored id, decides shape and
    /// children, while vid from visibleid picks the material.
    /// </summary>
    public void UpdateBlock(int index)
    {
        Block block = blocks[index];
        _Block handleBlock = world[index];
        Transform b = block.transform;
        MeshRenderer r = block.renderer;
        bool vi = !visibility[index];
        int bid = handleBlock.bid;
        int vid = handleBlock.visibleid(this, index);
        // Visible empty cells and visible text blocks show no tile: renderer off and depth
        // flattened. Text blocks keep a label child, and any other cell loses its child.
        if (bid == 0 || bid == 42)
        {
            if (!vi)
            {
                r.enabled = false;
                b.localScale = new Vector3(1, 1, 0.00001f);
                if (bid == 42)
                {
                    // A child of another kind, such as a door counter, is swapped for a label.
                    if (b.childCount > 0 && b.GetChild(0).name != "Text")
                    {
                        Destroy(b.GetChild(0).gameObject);
                        // Destroy waits for the end of the frame; detached now, the label below
                        // takes its place at once.
                        b.GetChild(0).SetParent(null);
                    }
                    if (b.childCount == 0)
                    {
                        var text = Instantiate(label, b).transform;
                        text.name = "Text";
                        text.localPosition = Vector3.zero;
                    }
                    TextMesh tm = b.GetChild(0).GetComponent<TextMesh>();
                    // The flags byte packs the layout: bits 7-6 anchor (1 centre, 2 right, others
                    // left), bits 5-3 rotation in -45-degree steps, bits 2-0 font. Example:
                    // 0b01010011 gives a centre anchor, rotation 2 (-90 degrees) and font 3.
                    tm.text = world[index].data[0].ToString();
                    byte t = (byte)(int)world[index].data[1];
                    int anchor = (t & 0b11000000) >> 6;
                    tm.anchor = anchor == 1 ? TextAnchor.UpperCenter : anchor == 2 ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
                    tm.alignment = anchor == 1 ? TextAlignment.Center : anchor == 2 ? TextAlignment.Right : TextAlignment.Left;
                    int rot = (t & 0b111000) >> 3;
                    b.eulerAngles = new Vector3(0, 0, rot * -45);
                    // Anchor 0 puts the label at the cell's left edge (-0.5), 1 at its centre and
                    // 2 at its right edge (+0.5), always at the top edge (+0.5).
                    tm.transform.localPosition = new Vector3(-0.5f + anchor * 0.5f, .5f, 0);
                    int font = t & 0b111;
                    tm.font = textFonts[font];
                    MeshRenderer mr = tm.GetComponent<MeshRenderer>();
                    mr.material = tm.font.material;
                }
                else
                {
                    if (b.childCount > 0)
                    {
                        Destroy(b.GetChild(0).gameObject);
                    }
                }
                return;
            }
        }
        // Reached by non-empty visible cells and by every hidden cell. Slot 15 follows the
        // background colour, so it casts no shadows.
        r.enabled = true;
        r.material = mats[vid];
        r.shadowCastingMode = vid == 15 ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
        if (!vi)
        {
            // While the player is near a door with the key not hit, or near a gate with the key
            // hit, the cell keeps its current shape, so the tile does not change under the player.
            if (!(bid == 19 && !con.keyhit && playerInDoor) && !(bid == 33 && con.keyhit && playerInGate))
            {
                // Flat tiles: ids 10-14, 16-18, 29-32 and 35, plus door 19 with the key hit and
                // gate 33 without it. Full cubes: 1-9, 15, 20-28, 34, ids above 35, door 19 with
                // the key not hit and gate 33 with it. The hidden branch below uses the same
                // split.
                if (bid > 9 && bid != 15 && !(bid == 19 && !con.keyhit) && !(bid == 33 && con.keyhit) && !(bid >= 20 && bid <= 28) && bid != 34 && bid <= 35)
                {
                    r.receiveShadows = !(bid == 19 || bid == 33 || bid == 35);
                    b.localScale = new Vector3(1, 1, 0.00001f);
                }
                else
                {
                    r.receiveShadows = false;
                    b.localScale = new Vector3(1, 1, 1);
                }
                // Id 35 turns by its third value: (data[2] + 2) × -90 degrees, e.g. 0 gives -180
                // and 1 gives -270. All other cells turn 180 degrees.
                b.eulerAngles = new Vector3(0, 0, bid == 35 ? ((int)handleBlock.data[2] + 2) * -90 : 180);
            }

            // Doors and gates carry a Counter child showing the remaining key time rounded up,
            // white on doors and black on gates, and blank when the key is not hit.
            if (bid == 19 || bid == 33)
            {
                if (b.childCount > 0 && b.GetChild(0).name != "Counter")
                {
                    Destroy(b.GetChild(0).gameObject);
                    b.GetChild(0).SetParent(null);
                }
                if (b.childCount == 0)
                {
                    var text = Instantiate(counter, b).transform;
                    text.name = "Counter";
                    text.localPosition = Vector3.zero;
                    text.GetComponent<TextMesh>().color = bid == 19 ? new Color(1, 1, 1) : new Color(0, 0, 0);
                }
                if (con.keyhit)
                {
                    // Zeroing the counter's world rotation keeps its text upright even though the
                    // parent is turned 180 degrees.
                    b.GetChild(0).eulerAngles = Vector3.zero;
                    b.GetChild(0).GetComponent<TextMesh>().text = Mathf.Ceil(con.keywait).ToString();
                }
                else
                {
                    b.GetChild(0).GetComponent<TextMesh>().text = string.Empty;
                }
            }
            else
            {
                if (b.childCount > 0)
                {
                    Destroy(b.GetChild(0).gameObject);
                }
            }
            // Outside edit mode, a visible cell whose material slot is 0 is not drawn.
            if (vid == 0 && !con.edit)
            {
                r.enabled = false;
            }
        }
        else
        {
            // Hidden cells lose their child and shadows but keep their material. Depth follows the
            // same flat and cube split, with id 0 always flat, and rotation is left alone.
            r.receiveShadows = false;
            if (b.childCount > 0)
            {
                Destroy(b.GetChild(0).gameObject);
            }
            b.localScale = new Vector3(1, 1, bid != 0 && (bid <= 9 || bid == 15 || bid == 19 && !con.keyhit || bid == 33 && con.keyhit || (bid >= 20 && bid <= 28) || bid == 34 || bid > 35) ? 1 : 0.00001f);
        }
    }

    /// <summary>
    /// Recomputes visibility and flags for restyling and minimap redraw every cell whose visibility
    /// changed, plus every id-34 cell. It then requests a full minimap redraw and a coin recount.
    /// visibility, update and mapupdate must be sized like world.
    /// </summary>
    public void updateVisibility()
    {
        
        updatecoins = true;
        if (phys.isgod)
        {
            visibleAll();
        } else
        {
            bool[] oldvisible = visibility;

            visibility = new bool[visibility.Length];
            fillstack = new List<int>(world.Length);

            // Start cell is round(scroll.x) - round(scroll.y) × worldWidth, since rows run along
            // negative y; e.g. scroll (3, -2) in a 20-wide world gives 3 + 40 = 43.
            fill(Mathf.RoundToInt(phys.scroll.x) - Mathf.RoundToInt(phys.scroll.y) * worldWidth);

            for (int i = 0; i < visibility.Length; i++)
            {
                bool oldvis = oldvisible[i];
                bool newvis = visibility[i];
                if (oldvis != newvis || world[i].bid == 34) // if it changed or it is a switch
                {
                    update[i] = true;
                    mapupdate[i] = true;
                }
            }
        }
        mapmodified = 2;
    }

    /// <summary>
    /// Marks every cell visible, flags changed and id-34 cells as the flood path does, and requests
    /// a full minimap redraw.
    /// </summary>
    public void visibleAll()
    {
        bool[] oldvisible = visibility;

        visibility = new bool[visibility.Length];
        for (int i = 0; i < visibility.Length; i++) visibility[i] = true;

        for (int i = 0; i < visibility.Length; i++)
        {
            bool oldvis = oldvisible[i];
            bool newvis = visibility[i];
            if (oldvis != newvis || world[i].bid == 34) // if it changed or it is a switch
            {
                update[i] = true;
                mapupdate[i] = true;
            }
        }
        mapmodified = 2;
    }

    /// <summary>
    /// Iterative depth-first flood over the four neighbours. fillstack is the backtrack stack.
    /// Cells with id 34 are marked visible but never expanded, so they act as boundaries. Starting
    /// on one reveals nothing.
    /// </summary>
    void fill(int sindex)
    {
        // Only id 34 stops the walk; every other id, walls included, is walked through. Neighbours
        // are tried left, right, up, then down. Each cell enters the stack once, when first
        // marked, so the stack never exceeds world.Length.
        int i = sindex;
        if (world[i].bid == 34)
        {
            return;
        }
        fillstack.Add(i);
        visibility[i] = true;
        while (true)
        {
            if (world[i].bid != 34)
            {
                // The column tests keep the walk from wrapping from one row's edge to the next
                // row.
                if (i % worldWidth > 0 && !visibility[i - 1])
                {
                    i -= 1;
                    fillstack.Add(i);
                    visibility[i] = true;
                    continue;
                }

                if (i % worldWidth < worldWidth - 1 && !visibility[i + 1])
                {
                    i += 1;
                    fillstack.Add(i);
                    visibility[i] = true;
                    continue;
                }
                if (i / worldWidth >= 1 && !visibility[i - worldWidth])
                {
                    i -= worldWidth;
                    fillstack.Add(i);
                    visibility[i] = true;
                    continue;
                }
                if (i / worldWidth < worldHeight - 1 && !visibility[i + worldWidth])
                {
                    i += worldWidth;
                    fillstack.Add(i);
                    visibility[i] = true;
                    continue;
                }
            }
            // With no unvisited neighbour, the current cell is popped and the walk resumes from
            // the new top; popping the start cell empties the stack and ends the fill.
            if (fillstack.Count > 0)
            {
                fillstack.RemoveAt(fillstack.Count - 1);
                if (fillstack.Count > 0)
                {
                    i = fillstack[fillstack.Count - 1];
                    continue;
                }
            }
            break;
        }
    }

    /// <summary>
    /// Count of FixedUpdate steps, used as the phase of the highlight pulse.
    /// </summary>
    int updcount = 0;

    /// <summary>
    /// Draws the players overlay each physics step: fades older dots, paints current positions and
    /// uploads once with Apply. It does nothing until DoBlocks has created the texture.
    /// </summary>
    void FixedUpdate()
    {
        if (players != null)
        {
            HashSet<int> playerrem = new HashSet<int>();
            foreach (int playeridx in playermapupdate)
            {
                int x = playeridx % worldWidth;
                int y = playeridx / worldWidth;
                Color oldpix = players.GetPixel(x, y);
                // Each step lowers alpha by 0.01, and a pixel is dropped only after a step that
                // began at 0.01 or less, so a full dot fades over about 100 steps. Removal waits
                // for playerrem because the set cannot change during its own foreach.
                players.SetPixel(x, y, oldpix + new Color(0, 0, 0, -0.01f));
                if (oldpix.a <= 0.01f)
                {
                    playerrem.Add(playeridx);
                }
            }
            foreach (int removerem in playerrem)
            {
                playermapupdate.Remove(removerem);
            }

            int pdx = 0;
            foreach (Transform pixe in con.transform)
            {
                if (pixe.name != "SamplePlayer")
                {
                    // Each child of the connection except the SamplePlayer template is named by a
                    // number that indexes pnames.
                    string pname = con.pnames[int.Parse(pixe.name)];
                    // A highlighted player's colour is scaled by 0.55 + 0.45 sin(updcount / 10),
                    // between 0.1 and 1. For an opaque rank colour, multiplying alpha by 10 undoes
                    // that dimming on alpha, since the texture clamps it to 1, so only the colour
                    // channels pulse.
                    players.SetPixel(Mathf.RoundToInt(pixe.position.x), Mathf.RoundToInt(-pixe.position.y), connection.rankcolors[(int)con.pranks[pname]] * ((gs.highlightedplayer == pname) ? (Mathf.Sin(updcount / 10f) * 0.45f + 0.55f) : 1) * new Color(1, 1, 1, 10));
                    pdx = Mathf.RoundToInt(pixe.position.x) + Mathf.RoundToInt(-pixe.position.y) * worldWidth;
                    if (!playermapupdate.Contains(pdx))
                    {
                        playermapupdate.Add(pdx);
                    }
                }
            }
            // The local player is drawn cyan at its scroll position and joins the fading set too.
            players.SetPixel(Mathf.RoundToInt(phys.scroll.x), Mathf.RoundToInt(-phys.scroll.y), new Color(0, 1, 1, 1));
            pdx = Mathf.RoundToInt(phys.scroll.x) + Mathf.RoundToInt(-phys.scroll.y) * worldWidth;
            if (!playermapupdate.Contains(pdx))
            {
                playermapupdate.Add(pdx);
            }
            players.Apply();
        }
        updcount++;
    }

    void Update()
    {
        // Scale factor by screen height: 1, 2 from 1080, 4 from 2160, 8 from 4320, 16 from 8640
        // rows. The minimap size is grid × (800 / Screen.width) × slider × factor; e.g. 20 × 20 at
        // 1920 × 1080 with slider 1 gives about 16.7 per side.
        int upscale = Screen.height >= 8640 ? 16 : Screen.height >= 4320 ? 8 : Screen.height >= 2160 ? 4 : Screen.height >= 1080 ? 2 : 1;
        minimapImage.GetComponent<RectTransform>().sizeDelta = new Vector2(worldWidth, worldHeight) * (800f / Screen.width) * mmapslider.value * upscale;
        // Mode 1 redraws only flagged pixels; mode 2 rebuilds mapColors and uploads it whole.
        // Collected coins show yellow in both. Each path clears mapupdate, and the request resets
        // every frame.
        if (mapmodified == 1)
        {
            for (int x = 0; x < world.Length; x++)
            {
                if (mapupdate[x])
                {
                    minimap.SetPixel(x % worldWidth, x / worldWidth, collectedcoins[x] ? new Color32(255, 255, 0, 255) : minimapColors[world[x].visibleid(this, x)]);
                }
            }
            mapupdate = new bool[mapupdate.Length];
            minimap.Apply(false);
        }
        else if (mapmodified == 2)
        {
            for (int i = 0; i < world.Length; i++)
            {
                mapColors[i] = collectedcoins[i] ? new Color32(255, 255, 0, 255) : minimapColors[world[i].visibleid(this, i)];
            }
            mapupdate = new bool[mapupdate.Length];
            minimap.SetPixels32(mapColors);
            minimap.Apply(false);
        }
        mapmodified = 0;

        // Proximity is checked every frame; entering or leaving a door or gate reflags all keyed
        // cells.
        bool pID = playerInDoor;
        bool pIG = playerInGate;
        playerInDoor = phys.checkForBlockInRadius(19);
        playerInGate = phys.checkForBlockInRadius(33);
        if (pID != playerInDoor || pIG != playerInGate)
        {
            KeyUpdate();
        }

        // Material 15 tracks the camera's background colour.
        bgColor = Camera.main.backgroundColor;
        mats[15].color = bgColor;

        gotcoins = 0;
        maxcoins = 0;
        // A change in the whole-second part of keywait reflags keyed cells so the counters show
        // the new number.
        if ((int)con.keywait != oldc)
        {
            KeyUpdate();
            oldc = (int)con.keywait;
        }
        // Key state swaps textures: material 18 between textures[0] and textures[1], while
        // materials 19 and 33 trade btex[18] and btex[32].
        mats[18].mainTexture = con.keyhit ? textures[1] : textures[0];
        mats[19].mainTexture = con.keyhit ? btex[32] : btex[18];
        mats[33].mainTexture = con.keyhit ? btex[18] : btex[32];

        // Restyling covers only a window 22 columns and 16 rows around the player, clamped to the
        // grid; flags outside it stay set until the player comes near. Example: column 5 in a
        // 20-wide world gives columns 0 to 19.
        if (physicswasrunning)
        {
            int px = (int)phys.scroll.x;
            int py = (int)-phys.scroll.y;
            int minx = px - 22;
            if (minx < 0) minx = 0;
            int maxx = px + 22;
            if (maxx > worldWidth - 1) maxx = worldWidth - 1;
            int miny = py - 16;
            if (miny < 0) miny = 0;
            int maxy = py + 16;
            if (maxy > worldHeight - 1) maxy = worldHeight - 1;
            for (int x = minx; x <= maxx; x++)
            {
                for (int y = miny; y <= maxy; y++)
                {
                    int i = x + y * worldWidth;
                    if (update[i])
                    {
                        UpdateBlock(i);
                        update[i] = false;
                    }
                }
            }
            // Counts id-16 cells and those among them collected; an exception logs the index and
            // ends the count early.
            if (updatecoins)
            {
                for (int i = 0; i < world.Length; i++)
                {
                    try
                    {
                        if (world[i].bid == 16)
                        {
                            if (collectedcoins[i])
                            {
                                gotcoins++;
                            }
                            maxcoins++;
                        }
                    }
                    catch
                    {
                        Debug.Log("index = " + i);
                        break;
                    }
                }
                coindisp.text = gotcoins + "/" + maxcoins;
                updatecoins = false;
            }
        }

        // The world is built on the first frame physics runs, and block restyling starts on the
        // next frame because physicswasrunning was still false above.
        if (physicsrunning && !physicswasrunning)
        {
            physicswasrunning = true;
            DoBlocks();
            updateVisibility();
        }

        // Gravity 0-3 picks one of two textures by gravmul and 4 a single one; btex[16] is
        // overwritten in place and fed to material 17, and other values leave it as it was.
        switch (phys.gravity)
        {
            case 0:
                btex[16] = phys.gravmul == 2 ? btex[31] : btex[13];
                break;
            case 1:
                btex[16] = phys.gravmul == 2 ? btex[29] : btex[11];
                break;
            case 2:
                btex[16] = phys.gravmul == 2 ? btex[28] : btex[10];
                break;
            case 3:
                btex[16] = phys.gravmul == 2 ? btex[30] : btex[12];
                break;
            case 4:
                btex[16] = btex[9];
                break;

        }

        mats[17].mainTexture = btex[16];
    }

    /// <summary>
    /// Flags every cell with id 18, 19 or 33 for restyling and minimap redraw; their minimap pixels
    /// change only on a frame where mapmodified is 1.
    /// </summary>
    public void KeyUpdate()
    {
        for (int i = 0; i < world.Length; i++)
        {
            ushort bid = world[i].bid;
            if (bid == 18 || bid == 19 || bid == 33)
            {
                update[i] = true;
                mapupdate[i] = true;
            }
        }
    }

    /// <summary>
    /// Whole-second part of keywait at the last check.
    /// </summary>
    int oldc;

    /// <summary>
    /// Returns indices of id-35 cells whose first value equals id, skipping index exclude; the
    /// default -1 skips none. The list is sized for the whole grid, then trimmed.
    /// </summary>
    public List<int> findPortals(int id, int exclude = -1)
    {
        List<int> res = new List<int>(worldWidth * worldHeight);
        int j = 0;
        foreach (_Block i in world)
        {
            if (i.bid == 35 && j != exclude && i.data[0].Equals(id))
            {
                res.Add(j);
            }
            j++;
        }
        res.TrimExcess();
        return res;
    }

    /// <summary>
    /// Counts cells whose stored id equals id; visible ids play no part.
    /// </summary>
    public int getBlockCount(int id)
    {
        int bc = 0;
        foreach (_Block i in world)
        {
            if (i.bid == id)
            {
                bc++;
            }
        }
        return bc;
    }
}
