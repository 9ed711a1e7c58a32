/*
 * Drives a lobby menu: it signs in to PlayerIO under a random user id, joins a lobby room, and
 * handles each server message in onMessage, which updates the login panels, coin display, shop
 * progress and two world lists. Buttons in the scene call the public methods. These send requests
 * on the shared connection, or load another scene after storing the chosen world, the vanish flag
 * and the name in PlayerPrefs. Update animates the shop, rules and two alert panels each frame
 * toward the open or closed scale that their boolean flags select. The shop needs costs and
 * increments to have arrived before openshop, and items to be filled by the "\0" message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PlayerIOClient;

public class align : MonoBehaviour
{
    /// <summary>
    /// Null until onJoin assigns it; gc, clickButton4, clickButton5 and logOut send on it directly,
    /// so they need the lobby join to have finished.
    /// </summary>
    public Connection con;
    /// <summary>
    /// Read every frame by Update, which grows a panel while its flag is true and shrinks it, then
    /// deactivates it, once the flag is false.
    /// </summary>
    public bool shopopen, rulesopen, alert1open, alert2open;
    public RectTransform shopMenu, shopContent, p2, p3, tp2, tp3;
    public RectTransform templator;
    public GameObject rules, alert1, alert2;
    public Toggle toggle, vanishJoin;
    public InputField djoin;
    public InputField name, pass;
    /// <summary>
    /// Cleared when a login or account request is sent and set again when the server answers on "Ā"
    /// or "Ă", so no second request goes out while one is pending; it also gates joinWorld.
    /// </summary>
    private bool allowlogin = true;
    /// <summary>
    /// Set in Awake when remembered credentials were loaded; onJoin then logs in automatically once
    /// a connection exists.
    /// </summary>
    private bool willlogin;
    /// <summary>
    /// Gates the coin and shop refresh in the "\0" handler, and decides whether joinWorld
    /// overwrites the stored name with "guest".
    /// </summary>
    private bool loggedin;
    // The password of this session's login, kept in memory for the game scene's join; it is
    // stored in the preferences only when the login is remembered.
    public static string loginpass = string.Empty;
    /// <summary>
    /// Per-item progress counts, indexed like the shop rows; replaced wholesale by the byte array
    /// of the "\0" message. A zero hides that item's row in setCategory.
    /// </summary>
    private byte[] items = new byte[7];
    private List<int> costs = new List<int>();
    private List<int> increments = new List<int>();
    /// <summary>
    /// Item indices shown on each of the four shop tabs; category1 is also the fallback for any
    /// category number other than 1 to 3.
    /// </summary>
    private List<int> category1 = new List<int> { 1, 2, 4, 6, 7, 8, 9, 14, 15, 16 };
    private List<int> category2 = new List<int> { 3 };
    private List<int> category3 = new List<int> { 0, 5 };
    private List<int> category4 = new List<int> { 10, 11, 12, 13 };                 // World sizes
    public int category;
    public Text rulestext, statustext;
    /// <summary>
    /// Indexed by the integer in the "Ą" message; the order lines up with the category lists, e.g.
    /// indices 10 to 13 are the world sizes of category4.
    /// </summary>
    private string[] itemnames = new string[]
    {
        "Cat Ears", "Blue Gravity", "Border Block", "Evil Smiley", "Brick Pack", "Crown", "Portal",
        "2x Gravity", "Timed Switches", "Vision Blockers", "Small World", "Medium World", "Large World",
        "Larger World", "Tundrum Pack 1", "Soil Pack", "Text"
    };

    /// <summary>
    /// Rows of the public world list; each WorldData keeps the world id, player count and the
    /// instantiated row transform.
    /// </summary>
    private List<WorldData> onlineworlds = new List<WorldData>();
    private List<WorldData> ownedworlds = new List<WorldData>();

    /// <summary>
    /// Tints the tab buttons, shows only the rows of the chosen category whose count is above zero,
    /// stacks them 100 units apart and sizes the scroll content. Example: category 2 filters {0,
    /// 5}; with items[0] = 0 and items[5] = 3 only row 5 shows, at y = 0, with a content height of
    /// 100.
    /// </summary>
    public void setCategory(int id)
    {
        category = id;
        // Tab i is shopMenu child i + 3; the selected tab is full white and the others grey.
        for (int i = 0; i < 4; i++)
            shopMenu.GetChild(i + 3).GetComponent<Image>().color = (i == category) ? new Color(1, 1, 1) : new Color(0.75f, 0.75f, 0.75f);
        int placecount = 0;
        List<int> filter = category1;
        switch (category)
        {
            case 1:
                filter = category2; break;
            case 2:
                filter = category3; break;
            case 3:
                filter = category4; break;
        }
        // Child p of shopContent is the row for item p, so item indices double as child indices.
        for (int p = 0; p < shopContent.childCount; p++)
        {
            Transform t = shopContent.GetChild(p);
            if (t != null)
            {
                // placecount counts the rows already shown, so each new visible row goes one
                // 100-unit slot lower.
                if (filter.Contains(p) && items[p] > 0)
                {
                    t.gameObject.SetActive(true);
                    t.GetComponent<RectTransform>().localPosition = new Vector3(0, -placecount * 100, 0);
                    placecount++;
                }
                else
                    t.gameObject.SetActive(false);
            }
        }
        shopContent.sizeDelta = new Vector2(shopContent.sizeDelta.x, placecount * 100);
        for (int p = 0; p < shopContent.childCount; p++)
        {
            int value = items[p];
            if (filter.Contains(p))
            {
                Transform t = shopContent.GetChild(p);
                if (t != null)
                {
                    if (value > 0)
                    {
                        // Coins still needed. Example: cost 500, increment 50, value 4 gives left
                        // = 500 − 200 = 300, a bar scale of 0.6 and the label "300/500 Green
                        // Coins".
                        int left = costs[p] - value * increments[p];
                        // The row's second child holds the bar panel (fill image, label) and the
                        // button panel (button label).
                        Transform data = t.GetChild(1);
                        Transform barpanel = data.GetChild(0), buttonpanel = data.GetChild(1);
                        barpanel.GetChild(0).GetComponent<RectTransform>().localScale = new Vector2((float)left / costs[p], 1);
                        barpanel.GetChild(1).GetComponent<Text>().text = left + "/" + costs[p] + " Green Coins";
                        buttonpanel.GetChild(0).GetComponent<Text>().text = "Add " + increments[p] + " Green Coins";
                    }
                    else
                    {
                        // A zero-count row that is still active gets hidden here, and it and every
                        // later row are moved up one 100-unit slot.
                        if (t.gameObject.activeSelf)
                        {
                            t.gameObject.SetActive(false);
                            for (int i = p; i < shopContent.childCount; i++)
                            {
                                if (shopContent.GetChild(i) != null)
                                {
                                    RectTransform rt = shopContent.GetChild(i).GetComponent<RectTransform>();
                                    rt.localPosition = rt.localPosition + new Vector3(0, 100, 0);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void Awake()
    {
        // The user id is a random number from 0 to 998,999 (Range's int maximum is exclusive). On
        // success a lobby room with a random id is created or joined and onJoin takes over; both
        // kinds of failure show the same status text.
        PlayerIO.Authenticate("YOUR_GAME_ID", "public", new Dictionary<string, string> { { "userId", UnityEngine.Random.Range(0, 999999).ToString() }, }, null,
            delegate (Client client)
            {
                statustext.text = "Connecting to lobby servers...";
                client.Multiplayer.CreateJoinRoom(UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString(), "Lobby", true, null, null, onJoin, delegate (PlayerIOError e)
                {
                    statustext.text = "Couldn't connect to lobby servers; check your internet connection and restart the game.";
                });
            },
            delegate (PlayerIOError error)
            {
                statustext.text = "Couldn't connect to lobby servers; check your internet connection and restart the game.";
            });
        // Remembered credentials only fill the fields here; the login itself waits for onJoin,
        // because con is still null.
        if (PlayerPrefs.GetInt("remember", 0) == 1)
        {
            name.text = PlayerPrefs.GetString("name", string.Empty);
            pass.text = PlayerPrefs.GetString("pass", string.Empty);
            willlogin = true;
        }
    }

    public void HideAlert()
    {
        // Also closes the rules panel; Update then shrinks all three to zero.
        alert1open = alert2open = rulesopen = false;
    }

    public void OpenRules()
    {
        rulesopen = true;
    }

    public void OpenForums()
    {
        Application.OpenURL("http://forum.example/");
    }

    public void OpenDiscord()
    {
        Application.OpenURL("http://chat.example/invite");
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void gc(int i)
    {
        // Sends the given number on the "\0" message type over the lobby connection.
        con.Send("\0", i);
    }

    public void wm(int i)
    {
        // Switches among three world-list tabs. cats is mod child 0 itself, so for tab 0 only its
        // category panel is toggled; for tabs 1 and 2 the matching mod child and scroll rect
        // follow too, and tab button i2 + 3 is tinted.
        Transform mod = transform.GetChild(0).GetChild(1), cats = mod.GetChild(0);
        for (int i2 = 0; i2 < 3; i2++)
        {
            bool active = i2 == i;
            Transform go = cats.GetChild(i2);
            go.gameObject.SetActive(active);
            if (i2 > 0)
            {
                mod.GetChild(i2).gameObject.SetActive(active);
                go.GetComponent<ScrollRect>().enabled = active;
            }
            mod.GetChild(i2 + 3).GetComponent<Image>().color = (active) ? new Color(1, 1, 1) : new Color(0.75f, 0.75f, 0.75f);
        }
    }

    void Update()
    {
        // Once any touch is seen, canTouch is set and never cleared here.
        if (Input.touchCount > 0)
            TouchControls.canTouch = true;
        float delta = Time.deltaTime;
        if (shopopen)
        {
            shopMenu.parent.gameObject.SetActive(true);
            // The shop grows at 2 units per second up to 0.4. At 60 fps (delta ≈ 0.0167) it takes
            // about 12 frames to open or close.
            if (shopMenu.localScale.x + delta * 2 < 2 * 0.2f)
                shopMenu.localScale += new Vector3(delta * 2, delta * 2, 0);
            else
                shopMenu.localScale = new Vector2(2 * 0.2f, 2 * 0.2f);
        }
        else
        {
            if (shopMenu.localScale.x - delta * 2 > 0)
                shopMenu.localScale -= new Vector3(delta * 2, delta * 2, 0);
            else
            {
                shopMenu.localScale = new Vector2(0, 0);
                // The parent with the backdrop is deactivated only once the scale reaches exactly
                // zero.
                shopMenu.parent.gameObject.SetActive(false);
            }
        }
        // The backdrop alpha follows the scale: 0.4 × 2 × 0.625 = 0.5 when fully open, 0 when
        // closed.
        shopMenu.parent.GetComponent<Image>().color = new Color(0, 0, 0, shopMenu.localScale.x * 2 * 0.625f);
        RectTransform rt = rules.transform.GetChild(0).GetComponent<RectTransform>();
        // Rules, alert1 and alert2 grow at 1 unit per second up to 0.25; their backdrop alpha is
        // scale × 2, so 0.5 when fully open.
        if (rulesopen)
        {
            rules.SetActive(true);
            if (rt.localScale.x + delta < 2 * 0.125f)
            {
                // While the panel grows, its scroll view is held at the top (a normalized position
                // near 1).
                rules.transform.GetChild(0).GetChild(1).GetComponent<ScrollRect>().verticalNormalizedPosition = 0.9999999f;
                rt.localScale += new Vector3(delta, delta, 0);
            }
            else
                rt.localScale = new Vector2(2 * 0.125f, 2 * 0.125f);
        }
        else
        {
            if (rt.localScale.x - delta > 0)
                rt.localScale -= new Vector3(delta, delta, 0);
            else
            {
                rt.localScale = new Vector2(0, 0);
                rules.SetActive(false);
            }
        }
        rules.GetComponent<Image>().color = new Color(0, 0, 0, rt.localScale.x * 2);

        rt = alert1.transform.GetChild(0).GetComponent<RectTransform>();
        if (alert1open)
        {
            alert1.SetActive(true);
            if (rt.localScale.x + delta < 2 * 0.125f)
            {
                rt.localScale += new Vector3(delta, delta, 0);
            }
            else
                rt.localScale = new Vector2(2 * 0.125f, 2 * 0.125f);
        }
        else
        {
            if (rt.localScale.x - delta > 0)
                rt.localScale -= new Vector3(delta, delta, 0);
            else
            {
                rt.localScale = new Vector2(0, 0);
                alert1.SetActive(false);
            }
        }
        alert1.GetComponent<Image>().color = new Color(0, 0, 0, rt.localScale.x * 2);

        rt = alert2.transform.GetChild(0).GetComponent<RectTransform>();
        if (alert2open)
        {
            alert2.SetActive(true);
            if (rt.localScale.x + delta < 2 * 0.125f)
            {
                rules.transform.GetChild(0).GetChild(1).GetComponent<ScrollRect>().verticalNormalizedPosition = 0.9999999f;
                rt.localScale += new Vector3(delta, delta, 0);
            }
            else
                rt.localScale = new Vector2(2 * 0.125f, 2 * 0.125f);
        }
        else
        {
            if (rt.localScale.x - delta > 0)
                rt.localScale -= new Vector3(delta, delta, 0);
            else
            {
                rt.localScale = new Vector2(0, 0);
                alert2.SetActive(false);
            }
        }
        alert2.GetComponent<Image>().color = new Color(0, 0, 0, rt.localScale.x * 2);

        rt = rulestext.GetComponent<RectTransform>();
        // Keeps the rules text box 5 units taller than its preferred height, so the scroll content
        // always fits the text.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, rulestext.preferredHeight + 5);
    }
    
    public void updateName()
    {
        // The login button (tp2 child 5) is usable only for names of three or more characters.
        tp2.GetChild(5).GetComponent<Button>().interactable = name.text.Length >= 3;
    }

    public void openshop()
    {
        // Costs stay empty until the cost message arrives or after logOut; the hint then goes to
        // the login result label (tp2 child 6).
        if (costs.Count > 0)
        {
            shopopen = true;
            setCategory(category);
        }
        else
            tp2.GetChild(6).GetComponent<Text>().text = "Log in to use the shop!";
    }

    public void closeshop()
    {
        shopopen = false;
    }

    public void joinWorld(string id)
    {
        // Ignored while a login request is pending. The world id and vanish choice are left in
        // PlayerPrefs for the game scene; a logged-in player keeps the name their login stored.
        if (allowlogin)
        {
            if (con != null) con.Disconnect();
            PlayerPrefs.SetString("worldid", id);
            PlayerPrefs.SetInt("vanish", vanishJoin.isOn ? 1 : 0);
            if (!loggedin)
                PlayerPrefs.SetString("name", "guest");
            SceneManager.LoadScene("game");
        }
    }

    public void directJoin()
    {
        joinWorld(djoin.text);
    }

    public void gotoMenu()
    {
        if (con != null) con.Disconnect();
        SceneManager.LoadScene("modcenter");
    }

    public void clickButton4()
    {
        // Sends a login request on "Ă". The password reaches PlayerPrefs only when the remember
        // toggle is on, but loginpass always keeps it for this session.
        if (allowlogin)
        {
            PlayerPrefs.SetString("name", name.text);
            PlayerPrefs.SetString("pass", toggle.isOn ? pass.text : string.Empty);
            loginpass = pass.text;
            PlayerPrefs.SetInt("remember", toggle.isOn ? 1 : 0);
            con.Send("Ă", name.text, pass.text);
            allowlogin = false;
        }
    }

    public void clickButton5()
    {
        // Same flow as clickButton4, but the request goes out on the "ā" message type.
        if (allowlogin)
        {
            PlayerPrefs.SetString("name", name.text);
            PlayerPrefs.SetString("pass", toggle.isOn ? pass.text : string.Empty);
            loginpass = pass.text;
            PlayerPrefs.SetInt("remember", toggle.isOn ? 1 : 0);
            con.Send("ā", name.text, pass.text);
            allowlogin = false;
        }
    }

    public void logOut()
    {
        // Tells the server, swaps back to the login panel, hides the coin display and clears
        // costs, so openshop refuses until the next cost message. Owned world rows are destroyed;
        // online rows stay.
        con.Send("ă");
        loggedin = false;
        tp2.gameObject.SetActive(true);
        tp3.gameObject.SetActive(false);
        Transform coins = transform.GetChild(5).GetChild(1);
        coins.GetComponent<Text>().text = string.Empty;
        coins.GetChild(0).GetComponent<RectTransform>().localScale = new Vector2(0, 0);
        costs.Clear();
        increments.Clear();
        PlayerPrefs.SetInt("remember", 0);
        PlayerPrefs.SetString("pass", string.Empty);
        foreach (WorldData currentworld in ownedworlds)
            Destroy(currentworld.tr.gameObject);
        ownedworlds.Clear();
    }

    private void onJoin(Connection con)
    {
        // Handlers are attached before con is stored and anything is sent, so no reply can arrive
        // unhandled.
        con.OnMessage += onMessage;
        con.OnDisconnect += delegate (object sender, string message)
        {
            Debug.Log("rip, reason: " + message);
        };
        this.con = con;
        statustext.text = "Successfully connected!";
        // Sends the client version string; the reply on "ā" becomes the status text.
        con.Send("Ā", "0.7.2");
        if (willlogin)
        {
            // Auto-login with the fields Awake filled from PlayerPrefs; allowlogin is cleared just
            // as in clickButton4.
            PlayerPrefs.SetString("name", name.text);
            PlayerPrefs.SetString("pass", pass.text);
            loginpass = pass.text;
            con.Send("Ă", PlayerPrefs.GetString("name"), PlayerPrefs.GetString("pass"));
            willlogin = false;
            allowlogin = false;
        }
    }
    
    public void updateButton()
    {
        StartCoroutine("update");
    }

    IEnumerator update()
    {
        // Runs updater.exe, which sits one folder above the data folder (two on macOS, out of
        // Contents and the .app bundle), then quits. The yield only makes this a valid coroutine.
        string path = Application.dataPath;
        string exepath = path;
        if (Application.platform == RuntimePlatform.OSXPlayer)
            path += "/../../";
        else
            path += "/../";
        // Resolved now: the old version's data folder in this path is removed before the new
        // version starts.
        path = System.IO.Path.GetFullPath(path);
        // The second argument drops the last five characters of dataPath, e.g. a path ending in
        // "Game_Data" becomes one ending in "Game".
        System.Diagnostics.Process.Start(path + "/updater.exe", "\"" + path + "\" \"" + exepath.Remove(exepath.Length - 5) + "\"");
        Application.Quit();
        yield return null;
    }

    private void onMessage(object sender, Message m)
    {
        switch (m.Type)
        {
            case "Ā":  // Result of login attempt
                Text loginresult = tp2.GetChild(6).GetComponent<Text>();
                loginresult.text = m.GetString(0);
                allowlogin = true;
                break;
            case "ā":  // Server version
                statustext.text = m.GetString(0);
                // The update button (child 3, child 1) appears only when the status text equals
                // that exact string, line break included.
                transform.GetChild(3).GetChild(1).gameObject.SetActive(m.GetString(0) == "Your game is outdated\r\n");
                break;
            case "Ă":  // Login complete
                allowlogin = true;
                // allowlogin is restored whatever the result; on false the login panel stays as it
                // is.
                if (m.GetBoolean(0))
                {
                    loggedin = true;
                    tp2.gameObject.SetActive(false);
                    tp3.gameObject.SetActive(true);
                    Text loggedintext = tp3.GetChild(0).GetComponent<Text>();
                    loggedintext.text = "Hello, " + PlayerPrefs.GetString("name");
                }
                break;
            case "ă":  // Account creation complete
                alert1open = true;
                break;
            // Field 0 is the item byte array; fields 1 and 2 are shown as "a / b"; field 3 is a
            // number of seconds shown as m:ss (125 → "2:05"); field 4 of 3 or more shows two tp3
            // buttons. Any missing field throws, is logged, and skips the rest.
            case "\0":
                try
                {
                    if (loggedin)
                    {
                        string text = m.GetInt(1) + " / " + m.GetInt(2) + "\r\n" + Math.Floor((double)m.GetInt(3) / 60) + ":"
                            + (((m.GetInt(3) % 60) < 10) ? "0" : string.Empty) + (m.GetInt(3) % 60);
                        Transform coins = transform.GetChild(5).GetChild(1).GetChild(0);
                        RectTransform rt = coins.GetComponent<RectTransform>();
                        // The coin icon sits at −108 and moves right for smaller first numbers:
                        // −94 below 100 and −80 below 10.
                        rt.anchoredPosition = new Vector2(-108, 0);
                        if (m.GetInt(1) < 100)
                            rt.anchoredPosition = new Vector2(-94, 0);
                        if (m.GetInt(1) < 10)
                            rt.anchoredPosition = new Vector2(-80, 0);
                        items = m.GetByteArray(0);
                        setCategory(category);
                        coins.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
                        Text coinText = coins.parent.GetComponent<Text>();
                        coinText.text = text;
                    }
                    tp3.GetChild(2).gameObject.SetActive(m.GetInt(4) >= 3);
                    tp3.GetChild(3).gameObject.SetActive(m.GetInt(4) >= 3);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                break;
            // Integers are read as costs until the first field that is not an int, that field is
            // skipped as a separator, and the rest become increments. Example: [500, 300, "", 50,
            // 30] gives costs {500, 300} and increments {50, 30}. Both lists are appended to, not
            // replaced.
            case "\u0001":  // Coin costs
                uint total = 0;
                for (; total < m.Count; total++)
                {
                    try
                    {
                        costs.Add(m.GetInt(total));
                    }
                    catch
                    {
                        break;
                    }
                }
                total++;
                for (; total < m.Count; total++)
                {
                    try
                    {
                        increments.Add(m.GetInt(total));
                    }
                    catch
                    {
                        break;
                    }
                }
                break;
            case "Ą":
                // The integer indexes itemnames, and alert2 then opens through Update.
                alert2.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = "You've received " + itemnames[m.GetInt(0)] + "! Congratulations!";
                alert2open = true;
                break;
            case "\u0002":
                Text onlineTextLobby = p2.GetChild(0).GetChild(0).GetComponent<Text>();
                // Online counts are shown against a fixed room size of 45, as in the world rows.
                onlineTextLobby.text = m.GetInt(0) + "/45";
                transform.GetChild(4).GetChild(0).gameObject.SetActive(true);
                break;
            case "\u0003":
                Text onlineTextRoomlist = p3.GetChild(0).GetChild(0).GetComponent<Text>();
                onlineTextRoomlist.text = m.GetInt(0) + "/45";
                break;
            // Fields: id (0), player count (1), name (2), owner (3), owner rank (4). A known world
            // with a count above zero is refreshed; one with zero loses its row; an unknown world
            // with players gets a new row from templator. Owned rows with that id get their name
            // and count, then both lists are sorted and laid out again.
            case "\u0004":
            {
                Transform privateWorldsListP2 = templator.parent.parent.GetChild(1);
                string wid = m.GetString(0);
                string wname = m.GetString(2);
                string wownername = m.GetString(3);
                int pcount = m.GetInt(1);
                int prank = m.GetInt(4);
                bool exists = false;
                List<WorldData> deleteworlds = new List<WorldData>();
                foreach (WorldData currentworld in onlineworlds)
                {
                    if (currentworld.wid == wid)
                    {
                        exists = true;
                        if (pcount > 0)
                        {
                            currentworld.pcount = pcount;
                            Transform tr = currentworld.tr.GetChild(0);
                            tr.GetComponent<Text>().text = wname;
                            tr.GetChild(0).GetComponent<Text>().text = pcount + "/45";
                            tr.GetChild(1).GetComponent<Text>().text = "by <color=#" + connection.toRGB(connection.rankcolors[prank]) + ">" + wownername + "</color>";
                        }
                        else
                        {
                            float posy = currentworld.tr.GetComponent<RectTransform>().anchoredPosition.y;
                            Destroy(currentworld.tr.gameObject);
                            deleteworlds.Add(currentworld);
                            // Rows lower than the removed one (smaller y) move up one 60-unit
                            // slot; placeWorlds re-lays them all afterwards in any case.
                            foreach (WorldData updateworld in onlineworlds)
                            {
                                RectTransform rt = updateworld.tr.GetComponent<RectTransform>();
                                if (rt.anchoredPosition.y < posy)
                                    rt.anchoredPosition += new Vector2(0, 60);
                            }
                        }
                    }
                }
                if (!exists && pcount > 0)
                {
                    Transform createpage = Instantiate(templator.gameObject, privateWorldsListP2).transform;
                    createpage.gameObject.SetActive(true);
                    createpage.GetChild(0).GetComponent<Text>().text = wname;
                    createpage.GetChild(0).GetChild(0).GetComponent<Text>().text = pcount + "/45";
                    createpage.GetChild(0).GetChild(1).GetComponent<Text>().text = "by <color=#" + connection.toRGB(connection.rankcolors[prank]) + ">" + wownername + "</color>";
                    RectTransform rt = createpage.GetComponent<RectTransform>();
                    rt.anchoredPosition = new Vector2(0, onlineworlds.Count * -60);
                    rt.localScale = new Vector3(1, 1, 1);
                    Button joinpage = createpage.GetChild(1).GetComponent<Button>();
                    joinpage.onClick.AddListener(delegate { joinWorld(wid); });
                    onlineworlds.Add(new WorldData(wid, wname, pcount, createpage));
                }
                // Removal waits until the loop ends, because changing onlineworlds while
                // enumerating it would throw.
                foreach (WorldData deleteworld in deleteworlds)
                    onlineworlds.Remove(deleteworld);
                foreach (WorldData currentworld in ownedworlds)
                {
                    if (currentworld.wid == wid)
                    {
                        exists = true;
                        currentworld.pcount = pcount;
                        Transform tr = currentworld.tr.GetChild(0);
                        tr.GetComponent<Text>().text = wname;
                        tr.GetChild(0).GetComponent<Text>().text = pcount + "/45";
                    }
                }
                placeWorlds();
                break;
            }
            // Each field is "id name", where the name is everything after the first space, e.g.
            // "abc My World" gives wid "abc" and wname "My World". A world that is online copies
            // its public row; any other world gets a template row without the owner label and a
            // count of 0. Rows are added to ownedworlds, not replacing it.
            case "\u0005":
                Transform privateWorldsListP3 = templator.parent;
                RectTransform content = privateWorldsListP3.GetComponent<RectTransform>();
                uint oldcount = (uint)ownedworlds.Count;
                content.sizeDelta = new Vector2(content.sizeDelta.x, (oldcount + m.Count) * 60);
                for (uint index = 0; index < m.Count; index++)
                {
                    string[] texts = m.GetString(index).Split(' ');
                    string wid = texts[0];
                    string wname = m.GetString(index).Remove(0, wid.Length + 1);
                    bool exists = false;
                    foreach (WorldData currentworld in onlineworlds)
                    {
                        if (currentworld.wid == wid)
                        {
                            exists = true;
                            Transform createpage = Instantiate(currentworld.tr.gameObject, privateWorldsListP3).transform;
                            createpage.gameObject.SetActive(true);
                            content = createpage.GetComponent<RectTransform>();
                            content.localScale = new Vector3(1, 1, 1);
                            createpage.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { joinWorld(wid); });
                            ownedworlds.Add(new WorldData(wid, wname, currentworld.pcount, createpage));
                        }
                    }
                    if (!exists)
                    {
                        Transform createpage = Instantiate(templator.gameObject, privateWorldsListP3).transform;
                        createpage.gameObject.SetActive(true);
                        createpage.GetChild(0).GetComponent<Text>().text = wname;
                        Destroy(createpage.GetChild(0).GetChild(1).gameObject);
                        content = createpage.GetComponent<RectTransform>();
                        content.localScale = new Vector3(1, 1, 1);
                        Button joinpage = createpage.GetChild(1).GetComponent<Button>();
                        joinpage.onClick.AddListener(delegate { joinWorld(wid); });
                        ownedworlds.Add(new WorldData(wid, wname, 0, createpage));
                    }
                }
                placeWorlds();
                break;
        }
    }

    void orderWorlds(List<WorldData> wlist)
    {
        // Groups worlds by player count, then rebuilds the list from 45 down to 0, keeping arrival
        // order within a count; only counts from 0 to 45 end up in the rebuilt list.
        Dictionary<int, List<WorldData>> order = new Dictionary<int, List<WorldData>>();
        foreach (WorldData w in wlist)
        {
            if (order.ContainsKey(w.pcount))
                order[w.pcount].Add(w);
            else
                order.Add(w.pcount, new List<WorldData> { w });
        }
        List<WorldData> order2 = new List<WorldData>();
        for (int i = 45; i >= 0; i--)
        {
            if (order.ContainsKey(i))
                foreach (WorldData w in order[i])
                    order2.Add(w);
        }
        wlist.Clear();
        wlist.AddRange(order2);
    }

    void placeWorlds()
    {
        // Both lists are sorted, then their rows are placed 60 units apart starting at y = 0, and
        // each content height is set to count × 60. Example: three worlds land at 0, −60 and −120
        // with a height of 180.
        orderWorlds(onlineworlds);
        Transform privateWorldsListP2 = templator.parent.parent.GetChild(1);
        RectTransform content = privateWorldsListP2.GetComponent<RectTransform>();
        content.sizeDelta = new Vector2(content.sizeDelta.x, onlineworlds.Count * 60);
        float currenty = 0;
        foreach (WorldData currentworld in onlineworlds)
        {
            currentworld.tr.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currenty);
            currenty -= 60;
        }
        orderWorlds(ownedworlds);
        privateWorldsListP2 = templator.parent.parent.GetChild(2);
        content = privateWorldsListP2.GetComponent<RectTransform>();
        content.sizeDelta = new Vector2(content.sizeDelta.x, ownedworlds.Count * 60);
        currenty = 0;
        foreach (WorldData currentworld in ownedworlds)
        {
            currentworld.tr.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currenty);
            currenty -= 60;
        }
    }
}
