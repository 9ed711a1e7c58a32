/*
 * Joins a PlayerIO multiplayer room for the world saved in PlayerPrefs and keeps the Unity scene
 * in step with it. Awake authenticates and joins, and onJoin hooks onMessage and sends the login
 * message. From then on, onMessage dispatches each server message by its one-character type to
 * update the shared world, the player clones under this transform, the player list, chat and
 * menus. Update sends the local player's inputs whenever they change. Together with a background
 * counting thread, it also quits the game when frame timing falls out of step. The handlers share
 * the local player id, rank and the name tables.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PlayerIOClient;
#pragma warning disable CS0618, CS0219, CS4014

public class connection : MonoBehaviour
{
    /// <summary>
    /// Indexed by rank directly, so rank 0 is white, whereas ccodes is indexed by rank plus one;
    /// the extra first entry of ccodes covers rank -1.
    /// </summary>
    public static Color[] rankcolors = {new Color(1f, 1f, 1f, 1f), new Color(0.5f, 0f, 1f), new Color(0f, 0f, 1f), new Color(1f, 1f, 0f), new Color(1f, 0f, 0f)};
    public Connection con;
    public HandleWorld world;
    public PlayerPhysics localp;

    /// <summary>
    /// True for any name beginning with the lowercase text "guest"; the check is case-sensitive.
    /// </summary>
    public bool guest { get { return sadname.StartsWith("guest");} }
    public string ver = "0.5.0";

    public Font comicsans;
    public List<string> comicsansnames = new List<string>();
    public GameObject minimap;
    public Transform canvas;
    public bool edit;
    public bool god;
    private bool lastgod;

    private int thisid = -1;
    public byte rank;

    private bool quit;

    public guiscript gs;
    public InputField chatbox;
    public Text worldData;
    public Text worldOwner;
    public string worldowner = String.Empty;
    /// <summary>
    /// Hex colour codes for chat rich text, read as ccodes[rank + 1]: rank 0 gives "FFFFFF" and
    /// rank -1 gives "606060".
    /// </summary>
    private string[] ccodes = {"606060", "FFFFFF", "8000FF", "0000FF", "FFFF00", "FF0000"};

    public Transform playerlist;
    public Sprite[] icons;

    public string sadname = String.Empty;

    /// <summary>
    /// Input bytes last sent to the server; Update compares the current inputs against these so a
    /// movement message goes out only on a change.
    /// </summary>
    private byte[] oldinputs = new byte[5];
    public byte[] items = new byte[5];
    /// <summary>
    /// Maps server player id to name, while pranks is keyed by name, so finding a player's rank
    /// goes id to name to rank.
    /// </summary>
    public Dictionary<int, string> pnames = new Dictionary<int, string>();
    public Dictionary<string, sbyte> pranks = new Dictionary<string, sbyte>();
    /// <summary>
    /// Holds a value per player id: 2 when edit is on plus 1 when god is on, so 3 means both. Each
    /// join message resets it to 0.
    /// </summary>
    public Dictionary<int, byte> editAndGod = new Dictionary<int, byte>();

    public byte precision;
    public bool keyhit;
    public float keywait;
    public static float[] precisionValues = {1f, 2f, 5f, 10f};

    public Thread t; //For preventing the world-blocking Ctrl-C kills
    /// <summary>
    /// The watchdog thread raises this every 250 ms and Update lowers it once per 0.25 s of frame
    /// time, both through Interlocked because two threads touch it.
    /// </summary>
    public int satancounter;

    public static string toRGB(Color32 color)
    {
        // Uses two uppercase hex digits per channel and drops alpha; for example (255, 128, 0)
        // gives "FF8000".
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
    }

    public int idFromName(string name)
    {
        // Linear scan of the id table that returns the first matching id found, or -1 when no
        // player has that name.
        foreach (KeyValuePair<int, string> kp in pnames) if (kp.Value == name) return kp.Key;
        return -1;
    }

    private void Awake() //Thankfully, named the same as Start, Awake is actually ran BEFORE Start.
    {
        // The watchdog loops forever, so only OnApplicationQuit stops it.
        t = new Thread(() => watchdog());
        t.Start();
        sadname = PlayerPrefs.GetString("name");
        // Sends the saved name as the user id. On success the callback creates or joins the room
        // named by the "worldid" preference and hands the connection to onJoin; on failure a
        // message is shown through gs.
        PlayerIO.Authenticate(
            "YOUR_PLAYERIO_GAME_ID",            //Game id. Get your own at playerio.com
            "public",                                //Connection id. Default is public.
            new Dictionary<string, string> {       //Auth arguments
                //We just send the user id as a auth argument here. Not secure!
                {"userId", sadname},
            },
            null,                                               //PlayerInsight segments
            delegate(Client client) {
                client.Multiplayer.CreateJoinRoom(
                    PlayerPrefs.GetString("worldid"),       //Room id. If set to null a random roomid is used
                    "Game",                     //The room type started on the server
                    true,                               //Should the room be visible in the lobby?
                    null,
                    null,
                    onJoin);
            }, delegate(PlayerIOError error) {
                gs.displayscript = "Error when connecting. Perhaps this account is already connected?";
            }
        );
    }

    /// <summary>
    /// Counts watchdog resets taken while physics runs; until it reaches 0, a timing mismatch only
    /// arms the cooldown and never quits.
    /// </summary>
    private int joinCooldown = 5;

    void onJoin(Connection con)
    {
        con.OnMessage += onMessage;
        // Disconnects are routed through onMessage as a synthetic "ă" message so they reach the
        // same disconnect screen, except that the exact text "receivedBytes == 0" shows nothing.
        con.OnDisconnect += delegate(object sender, string message)
        {
            if (message != "receivedBytes == 0")
            {
                onMessage(sender, Message.Create("ă", "You have disconnected with the following message:\n" + message));
            }
        };
        this.con = con;
        // The login message carries the version, the saved name, align.loginpass and whether the
        // "vanish" preference equals 1.
        con.Send("Ā", ver, sadname, align.loginpass, PlayerPrefs.GetInt("vanish") == 1);
        chatbox.text = "Successfully joined room!\r\n";
    }

    void onMessage(object sender, Message m)
    {
        // Handlers read fields by position, so each case depends on the exact argument order the
        // server sends.
        switch(m.Type)
        {
            case "Ā":
                // World load: width and height arrive as ints at indices 1 and 2, and the raw
                // block bytes at index 0.
                world.worldWidth = (ushort)m.GetInt(1);
                world.worldHeight = (ushort)m.GetInt(2);
                world.mpworld = m.GetByteArray(0);
                string ownername = m.GetString(3).Replace("<","<\u009D");
                worldowner = ownername;
                if (comicsansnames.Contains(ownername)) worldOwner.font = comicsans;
                // The owner colour comes from ccodes[rank + 1] using index 4, and an empty owner
                // name leaves the label empty instead of showing "by:".
                if (ownername.Length > 0) ownername = "<color=#" + ccodes[m.GetInt(4)+1] + ">" + ownername + "</color>";
                worldOwner.text = ownername.Length > 0 ? "by: " + ownername : String.Empty;
                // The first world message only starts physics. Any later one reloads the blocks in
                // place and, unless the local player is in god mode, moves them to (1, -1).
                if (!world.physicsrunning) {world.physicsrunning = true;}
                else
                {
                    world.loadBlocks();
                    if (!localp.isgod) localp.scroll = new Vector2(1f, -1f);
                }
                break;

            case "ā":
                // The first join message that arrives while thisid is -1 is taken as the local
                // player, so the server must send the local join before any other. Later joins
                // with a different id spawn a clone.
                if (thisid != -1 && thisid != m.GetInt(0))
                {
                    // Child 0 is the template. Clones are named by player id, which is how later
                    // messages find them with transform.Find.
                    GameObject newperson = Instantiate(transform.GetChild(0).gameObject, transform);
                    newperson.name = m.GetInt(0).ToString();
                    newperson.SetActive(true);
                    TextMesh nametag = newperson.transform.GetChild(0).GetComponent<TextMesh>();
                    if (comicsansnames.Contains(m.GetString(3)))
                    {
                        nametag.font = comicsans;
                        nametag.GetComponent<MeshRenderer>().material = comicsans.material;
                    }
                    nametag.text = m.GetString(3);
                    string ccode = ccodes[m.GetInt(5)+1];
                    nametag.color = rankcolors[m.GetInt(5)];
                    PlayerPhysics pp = newperson.GetComponent<PlayerPhysics>();
                    pp.scroll = new Vector2(m.GetFloat(1), m.GetFloat(2));
                    MeshRenderer pmr = newperson.GetComponent<MeshRenderer>();
                    // Indices 6 and 9 select the body and accessory materials; index 7 is the god
                    // flag and index 8 the gravity.
                    pmr.material = gs.materials[m.GetInt(6)];
                    pmr = pmr.transform.GetChild(1).GetComponent<MeshRenderer>();
                    pmr.material = gs.accmats[m.GetInt(9)];
                    pp.isgod = m.GetBoolean(7);
                    pp.gravity = (byte)m.GetInt(8);
                    // Picks a depth offset of -0.65 + k × 0.0015 for k in 0..65 (k = 65 gives
                    // -0.5525). It retries until no child of this transform already has exactly
                    // that value, and the loop exits only once a free value is found.
                    while(true)
                    {
                        float rnd = -0.65f + ((UnityEngine.Random.Range(0, 66)) * 0.0015f);
                        bool exists = false;
                        foreach(Transform other in transform)
                        {
                            if(other.GetComponent<PlayerPhysics>().depthoffset == rnd)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if(exists)
                        {
                            continue;
                        }
                        else
                        {
                            pp.depthoffset = rnd;
                            break;
                        }
                    }
                    // Index 10 decides whether the join is announced in chat, in the rank colour.
                    if (m.GetBoolean(10)) chatbox.text += "<b><color=#" + ccode + ">" + m.GetString(3) + "</color> joined the world.</b>\r\n";
                }
                else
                {
                    // For the local player this records the id, the inventory bytes and the rank
                    // instead of spawning anything.
                    thisid = m.GetInt(0);
                    TextMesh localnametag = this.localp.transform.GetChild(0).GetComponent<TextMesh>();
                    if (comicsansnames.Contains(m.GetString(3)))
                    {
                        localnametag.font = comicsans;
                        localnametag.GetComponent<MeshRenderer>().material = comicsans.material;
                    }
                    localnametag.color = rankcolors[m.GetInt(5)];
                    localnametag.text = m.GetString(3);
                    items = m.GetByteArray(4);
                    rank = (byte)m.GetInt(5);
                }
                // The tables are upserted, so a repeated join for the same id or name overwrites
                // the entry rather than throwing as Dictionary.Add would.
                if(!pranks.ContainsKey(m.GetString(3))) pranks.Add(m.GetString(3), (sbyte)m.GetInt(5));
                else pranks[m.GetString(3)] = (sbyte)m.GetInt(5);
                if(!pnames.ContainsKey(m.GetInt(0))) pnames.Add(m.GetInt(0), m.GetString(3));
                else pnames[m.GetInt(0)] = m.GetString(3);
                if(!editAndGod.ContainsKey(m.GetInt(0))) editAndGod.Add(m.GetInt(0), 0);
                else editAndGod[m.GetInt(0)] = 0;
                // The rank doubles as the icon index in the player list.
                addToPlayerList(m.GetString(3), m.GetInt(5));
                break;

            case "Ă":
                // A leave for an unknown id is ignored. For other players the clone is destroyed
                // and the rank and name entries are removed; for the local id only the list entry
                // goes.
                if(pnames.ContainsKey(m.GetInt(0)))
                {
                    string name = pnames[m.GetInt(0)];
                    if(m.GetInt(0) != thisid && pranks.ContainsKey(pnames[m.GetInt(0)]))
                    {
                        string ccode = ccodes[pranks[name]+1];
                        GameObject player = transform.Find(m.GetInt(0).ToString()).gameObject;
                        Destroy(player);
                        pranks.Remove(name);
                        // Index 1 suppresses the leave announcement when true.
                        if (!m.GetBoolean(1)) chatbox.text += "<b><color=#" + ccode + ">" + name + "</color> left the world.</b>\r\n";
                        pnames.Remove(m.GetInt(0));
                    }
                    removeFromPlayerList(name);
                }
                break;

            case "ă":
                // The disconnect screen stops physics, shows the reason, hides the minimap and
                // cancels any drag; ban messages also end here.
                string disconnectreason = m.GetString(0);
                world.physicsrunning = false;
                gs.displayscript = disconnectreason;
                gs.rt2.gameObject.SetActive(true);
                minimap.SetActive(false);
                Dragger.dragging = false;
                break;

            case "Ą":
                // Only the local player's flags change edit and god here. Setting updatecoins and
                // marking every collected coin cell for redraw refreshes the coins after the
                // change.
                if(thisid == m.GetInt(0))
                {
                    edit = m.GetBoolean(1);
                    god = m.GetBoolean(2);
                    world.updatecoins = true;
                    for(int i = 0; i < world.collectedcoins.Length; i++)
                    {
                        if(world.collectedcoins[i])
                        {
                            world.update[i] = true;
                        }
                    }
                }
                // For example, edit on and god off gives 2, and both on gives 3.
                editAndGod[m.GetInt(0)] = (byte)((m.GetBoolean(1) ? 2 : 0) + (m.GetBoolean(2) ? 1 : 0));
                break;

            case "ą":
                // Uses the same tag splitting as the owner name. The world settings form mirrors
                // the text and both flags, and the second flag also shows or hides the minimap.
                worldData.text = m.GetString(0).Replace("<", "<\u009D");
                gs.worldsettings.GetChild(0).GetChild(2).GetComponent<InputField>().text = worldData.text;
                gs.worldsettings.GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = m.GetBoolean(1);
                gs.worldsettings.GetChild(0).GetChild(4).GetComponent<Toggle>().isOn = m.GetBoolean(2);
                minimap.SetActive(m.GetBoolean(2));
                break;

            case "Ć":
                // For a report result, child 4 replaces child 5 in the report menu, and code 0, 1
                // or 2 picks the text; any other code leaves the previous text.
                gs.reportmenu.GetChild(0).GetChild(4).gameObject.SetActive(true);
                gs.reportmenu.GetChild(0).GetChild(5).gameObject.SetActive(false);
                switch(m.GetInt(0))
                {
                    case 0:
                        gs.reportt1.text = "Failure";
                        gs.reportt2.text = "You have already reported somebody in the last 30 minutes. Slow down, bro.";
                        break;
                    case 1:
                        gs.reportt1.text = "Success";
                        gs.reportt2.text = "The report has been made successfully. The staff will investigate the case shortly.";
                        break;
                    case 2:
                        gs.reportt1.text = "Failure";
                        gs.reportt2.text = "There are currently too many reports being handled. Try again later.";
                        break;
                }
                break;

            case "ć":
                string reason = m.GetString(0);
                bool perm = m.GetBoolean(1);
                // A third field is an expiry time in DateTime.ToBinary form, and without it the
                // ban is permanent. perm only switches the wording between "have been" and "are".
                if(m.Count > 2)
                {
                    DateTime bandate = DateTime.FromBinary(m.GetLong(2)).ToLocalTime();
                    m = Message.Create("ă", perm ? "You have been banned from the game for: " + reason + "\nYour ban will be lifted at " + bandate : "You are banned from the game for: " + reason + "\nYour ban will be lifted at " + bandate);
                }
                else
                {
                    m = Message.Create("ă", perm ? "You have been permanently banned from the game for: " + reason : "You are permanently banned from the game for: " + reason);
                }
                // Rebuilds m as a disconnect message and reuses the "ă" handling.
                goto case "ă";

            case "\0":
                // Copies another player's position, inputs, gravity and velocity onto their clone
                // so its physics continues from the sender's state; the local player's own echo is
                // ignored.
                if(m.GetInt(0) != thisid)
                {
                    PlayerPhysics pp = transform.Find(m.GetInt(0).ToString()).GetComponent<PlayerPhysics>();
                    pp.scroll = new Vector2(m.GetFloat(1), m.GetFloat(2));
                    pp.inputs = m.GetByteArray(3);
                    pp.gravity = (byte)m.GetInt(4);
                    pp.velocity = new Vector2(m.GetFloat(5), m.GetFloat(6));
                }
                break;

            case "\u0001":
                if(m.GetInt(0) != thisid)
                {
                    // The cell index is x + y × width; for example x 3 and y 2 in a world 100 wide
                    // gives 203.
                    int pos = ((m.GetInt(1) + (m.GetInt(2) * world.worldWidth)));
                    bool renderbool = false;
                    // Visibility is recomputed only when block id 34 is removed or placed, and
                    // coin state is refreshed when id 16 is removed or placed.
                    if(world.world[pos].bid == 34 || m.GetInt(3) == 34) renderbool = true;
                    if(world.world[pos].bid == 16) world.updatecoins = true;
                    _Block block = world.world[pos];
                    block.bid = (ushort)m.GetInt(3);
                    // The extra data is rebuilt from scratch: id 42 takes a string and an int, and
                    // every other id takes all remaining fields as ints.
                    block.data = new List<object>();
                    switch(block.bid)
                    {
                        case 42:
                            block.data.Add(m.GetString(4));
                            block.data.Add(m.GetInt(5));
                            break;
                        default:
                        for(uint i = 4; i < m.Count; i++)
                        {
                            block.data.Add(m.GetInt(i));
                        }
                        break;
                    }
                    // The cell is marked uncollected and flagged both for redraw and for minimap
                    // redraw.
                    world.collectedcoins[pos] = false;
                    if(renderbool) world.updateVisibility();
                    world.update[pos] = true;
                    world.mapupdate[pos] = true;
                    if(m.GetInt(3) == 16) world.updatecoins = true;
                    world.mapmodified = 1;
                }
                break;

            case "\u0002":
                // The server's key state takes effect only on a change, starting the same 5-second
                // wait as HitKey and notifying the world.
                if(keyhit != m.GetBoolean(0))
                {
                    keyhit = m.GetBoolean(0);
                    keywait = m.GetBoolean(0) ? 5 : 0;
                    world.KeyUpdate();
                }
                break;

            case "\u0003":
                if(m.GetInt(0) != thisid)
                {
                    // On a skin change, index 1 sets the body material and index 2 the accessory
                    // on child 1 of the clone.
                    MeshRenderer pmr = transform.Find(m.GetInt(0).ToString()).GetComponent<MeshRenderer>();
                    pmr.material = gs.materials[m.GetInt(1)];
                    pmr = pmr.transform.GetChild(1).GetComponent<MeshRenderer>();
                    pmr.material = gs.accmats[m.GetInt(2)];
                }
                break;

            case "\u0004":
                if(pnames.ContainsKey(m.GetInt(0)))
                {
                    string name = pnames[m.GetInt(0)];
                    string ccode = ccodes[pranks[name]+1];
                    // The chat line is coloured by the sender's rank, and messages from ids not in
                    // pnames are dropped.
                    chatbox.text += "<b><color=#" + ccode + ">" + name + "</color></b>: " + m.GetString(1) + "\r\n";
                }
                break;

            case "\u0005":
                // Plain server text is appended unchanged.
                chatbox.text += m.GetString(0) + "\r\n";
                break;

            case "\u0006":
                // The light colour built from three floats goes to child 2's material and child
                // 3's Light, on either a clone or the local player.
                Color lightcol = new Color(m.GetFloat(1), m.GetFloat(2), m.GetFloat(3));
                if(m.GetInt(0) != thisid)
                {
                    transform.Find(m.GetInt(0).ToString()).GetChild(2).GetComponent<MeshRenderer>().material.color = lightcol;
                    transform.Find(m.GetInt(0).ToString()).GetChild(3).GetComponent<Light>().color = lightcol;
                }
                else
                {
                    localp.transform.GetChild(2).GetComponent<MeshRenderer>().material.color = lightcol;
                    localp.transform.GetChild(3).GetComponent<Light>().color = lightcol;
                }
                break;

            case "\u0007": //Change invisible mode
                // Unlike most handlers, this one tolerates a missing clone.
                Transform clone = transform.Find(m.GetInt(0).ToString());
                if(clone != null)
                {
                    PlayerPhysics pp = clone.GetComponent<PlayerPhysics>();
                    pp.isgod = m.GetBoolean(1);
                }
                break;

            case "٦":
                // On success, menu 4 being open means the result of a ban and any other menu means
                // a staff message. A failure always uses the ban menu.
                if(m.GetBoolean(0))
                {
                    if(gs.menuopen == 4)
                    {
                        gs.banmenu.GetChild(0).GetChild(6).gameObject.SetActive(true);
                        gs.banmenu.GetChild(0).GetChild(7).gameObject.SetActive(false);
                        gs.bant1.text = "Success";
                        gs.bant2.text = "You have successfully banned the player from the game. Note that any unban requests go to Quentor.";
                    }
                    else
                    {
                        gs.msgmenu.GetChild(0).GetChild(4).gameObject.SetActive(true);
                        gs.msgmenu.GetChild(0).GetChild(5).gameObject.SetActive(false);
                        gs.msgt1.text = "Success";
                        gs.msgt2.text = "The player should see the staff message next time they join the game.";
                    }
                }
                else
                {
                    gs.banmenu.GetChild(0).GetChild(6).gameObject.SetActive(true);
                    gs.banmenu.GetChild(0).GetChild(7).gameObject.SetActive(false);
                    gs.bant1.text = "Failure";
                    gs.bant2.text = "Somehow, you have managed to try to ban a player that is already banned. So basically, you've opened a menu that is already inaccessible to you and used it successfully. Wow.";
                }
                break;

            case "٧":
                // The staff message text is passed to gs for display.
                gs.displayStaffMsg(m.GetString(0));
                break;

            default:
                // Logs the numeric code of the type's first character.
                Debug.Log("Received unknown message " + (int)m.Type[0]);
                break;
        }
    }

    /// <summary>
    /// Every existing entry, the template included, moves down 30 units. The new entry sits at y 0
    /// above them and the list grows 30 units. A missing icon hides the image and widens the name
    /// by 25 units instead.
    /// </summary>
    public void addToPlayerList(string name, int iconID)
    {
        Transform pRef = playerlist.GetChild(0);
        foreach(Transform entry in playerlist)
        {
            entry.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -30);
        }
        GameObject newguy = Instantiate(pRef, playerlist).gameObject;
        newguy.gameObject.SetActive(true);
        newguy.name = name;
        // The entry is named after the player so removeFromPlayerList can find it, and clicking it
        // opens the player menu for that name.
        newguy.GetComponent<Button>().onClick.AddListener(delegate{gs.pMenuOpen(name);});
        Text nameguy = newguy.transform.GetChild(1).GetComponent<Text>();
        Image icon = newguy.transform.GetChild(0).GetComponent<Image>();
        if(icons[iconID] != null)
        {
            icon.sprite = icons[iconID];
        }
        else
        {
            icon.gameObject.SetActive(false);
            nameguy.GetComponent<RectTransform>().sizeDelta += new Vector2(25f, 0f);
        }
        nameguy.text = name;
        if(comicsansnames.Contains(name)) nameguy.font = comicsans;
        nameguy.color = rankcolors[iconID];
        RectTransform rt = newguy.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0);
        playerlist.GetComponent<RectTransform>().sizeDelta += new Vector2(0f, 30f);
    }

    public void removeFromPlayerList(string name)
    {
        // If the player menu shows this player, pMenuOpen is called with the same name before the
        // entry goes.
        if(gs.menupname == name) gs.pMenuOpen(name);
        Transform player = playerlist.Find(name);
        if(player != null)
        {
            float removedy = player.GetComponent<RectTransform>().anchoredPosition.y;
            Destroy(player.gameObject);
            foreach(Transform entry in playerlist)
            {
                RectTransform rt = entry.GetComponent<RectTransform>();
                // Entries below the removed one, with a lower y, move up 30 units to close the
                // gap; removing the entry at -30 lifts the one at -60 to -30. The removed entry
                // has y equal to removedy, so it is not moved.
                if(rt.anchoredPosition.y < removedy) rt.anchoredPosition += new Vector2(0f, 30f);
            }
            playerlist.GetComponent<RectTransform>().sizeDelta -= new Vector2(0f, 30f);
        }
    }

    public void HitKey()
    {
        // Toggles the key state. A hit lasts 5 seconds, counted down in Update, which then clears
        // it and calls world.KeyUpdate.
        if(!keyhit)
        {
            keyhit = true;
            keywait = 5;
        }
        else
        {
            keyhit = false;
            keywait = 0;
        }
    }

    /// <summary>
    /// upd accumulates frame time in 0.25 s steps, updTimes counts the steps, and cooldown counts
    /// steps down after a timing mismatch.
    /// </summary>
    float upd;
    float fDeltaTime;
    int updTimes;
    int cooldown;
    int fcounter;

    void watchdog()
    {
        // Adds one every 250 ms whatever the frame rate. Update subtracts one per 0.25 s of frame
        // time, so the counter stays near zero only while both keep pace.
        while(true)
        {
            Interlocked.Increment(ref satancounter);
            Thread.Sleep(250);
        }
    }

    /// <summary> Called once per frame. </summary>
    void Update()
    {
        upd += Time.deltaTime;
        // Each full 0.25 s step lowers the counter once and ticks the cooldown down.
        while(upd > 0.25f)
        {
            if(cooldown > 0) cooldown--;
            upd -= 0.25f;
            updTimes++;
            Interlocked.Decrement(ref satancounter);
            // The mismatch check runs only on the last step of a frame. The first mismatch, or any
            // while joinCooldown is above 0, sets cooldown to 10; a second one within the
            // following 10 steps (2.5 s) confirms the quit and exits.
            if(upd < 0.25f && (Math.Abs(satancounter) > 1) && world.physicsrunning)
            {
                if(cooldown == 0 || joinCooldown > 0) cooldown = 10;
                else
                {
                    gs.confirmQuit = true;
                    Application.Quit();
                }
            }
            // The counter is cleared every 10 steps, whenever physics is stopped, and right after
            // arming, so only drift within one window counts. joinCooldown drops once per clear
            // while physics runs.
            if(updTimes % 10 == 0 || !world.physicsrunning || cooldown == 10)
            {
                satancounter = 0;
                if(joinCooldown > 0 && world.physicsrunning) joinCooldown--;
            }
        }
        try
        {
            //Key cooldown
            if(keywait > Time.deltaTime)
            {
                // Counts the wait down until less than one frame remains, then clears the key and
                // notifies the world once.
                keywait -= Time.deltaTime;
            }
            else if(keywait > 0)
            {
                keyhit = false;
                keywait = 0;
                world.KeyUpdate();
            }
            // Sends one movement message when any input byte differs from the set last sent, then
            // stores the current bytes for the next frame.
            if(world.physicsrunning)
            {
                byte m = 0;
                foreach(byte b in localp.inputs)
                {
                    if(b != oldinputs[m])
                    {
                        con.Send("\0", localp.scroll.x, localp.scroll.y, localp.inputs, (int)localp.gravity, localp.velocity.x, localp.velocity.y);
                        break;
                    }
                    m++;
                }
                byte m2 = 0;
                foreach(byte b in localp.inputs)
                {
                    oldinputs[m2] = b;
                    m2++;
                }
                // God mode toggles are reported only while god is permitted, and lastgod is
                // updated only when a report is sent.
                if(localp.isgod != lastgod && god)
                {
                    con.Send("\u0005", localp.isgod);
                    lastgod = localp.isgod;
                }
            }
        }catch{}
    }

    private void OnApplicationQuit()
    {
        // Quitting goes ahead only when gs.confirmQuit is set, as the watchdog path sets it, and
        // then the connection closes and the watchdog thread is aborted. Otherwise the
        // confirmation dialog opens and the quit is cancelled.
        if(gs.confirmQuit)
        {
            if(con != null) con.Disconnect();
            t.Abort();
            t = null;
        }
        else
        {
            gs.ConfirmQuit(false);
            Application.CancelQuit();
        }
    }
}
