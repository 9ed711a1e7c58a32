using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game scene's menus: the disconnected panel, the player menu, the staff message popup and
/// the quit confirmation, plus the flags the movement, chat and minimap code read.
/// </summary>
public class guiscript : MonoBehaviour
{
    public bool stopmoving, chatopen, godlighton;
    public string highlightedplayer = string.Empty;
    public string menupname = string.Empty;
    // 4 is the ban menu; connection routes a "٦" reply by it.
    public int menuopen;
    public bool confirmQuit;
    public Material[] materials, accmats;
    public RectTransform rt2, worldsettings, reportmenu, banmenu, msgmenu;
    public Text reportt1, reportt2, bant1, bant2, msgt1, msgt2;
    // Child 0 of each panel is its text.
    public RectTransform playermenu, staffmenu, quitmenu;

    /// <summary>
    /// Shown in the disconnected panel's text.
    /// </summary>
    public string displayscript = string.Empty;

    void Update()
    {
        rt2.GetChild(0).GetComponent<Text>().text = displayscript;
    }

    /// <summary>
    /// Opens the player menu for that player and highlights them on the minimap; called again
    /// with the same name it closes the menu and clears both.
    /// </summary>
    public void pMenuOpen(string name)
    {
        if (menupname == name)
        {
            menupname = highlightedplayer = string.Empty;
            playermenu.gameObject.SetActive(false);
            return;
        }
        menupname = highlightedplayer = name;
        playermenu.GetChild(0).GetComponent<Text>().text = name;
        playermenu.gameObject.SetActive(true);
    }

    public void displayStaffMsg(string msg)
    {
        staffmenu.GetChild(0).GetComponent<Text>().text = msg;
        staffmenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// False opens the quit confirmation; true, its yes, quits for real so that connection
    /// disconnects and ends its watchdog thread.
    /// </summary>
    public void ConfirmQuit(bool quit)
    {
        if (quit)
        {
            confirmQuit = true;
            Application.Quit();
        }
        else
        {
            quitmenu.gameObject.SetActive(true);
        }
    }
}
