/*
 * Drives a moderator screen that joins a PlayerIO room, logs in, lists incoming reports, shows a
 * chosen report with a decoded minimap, and sends ban, staff-message and delete requests. Awake
 * authenticates and stores the shared con, which every sender then uses, and every server reply
 * comes back through onMessage, which routes on the message type to fill the list, the report
 * view, the mod log or a popup result. The menuopen integer selects the popup (1 ban, 2 staff
 * message, 3 deletion notice), and Update animates each popup, the list/log slide and the text
 * sizes every frame. reportid holds the open report as its list position and is kept in step as
 * rows are removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using PlayerIOClient;

public class ModUI : MonoBehaviour
{
	public Connection con;
	public string name;
	public string wid;
    public string menuname;
	
	public Text conText, modlog, reason;
	/// <summary>
	/// Position of the open report, equal to its row's sibling index minus one under the list
	/// parent; -1 while no report is open, so deletion replies never match it.
	/// </summary>
	public int reportid = -1;
	/// <summary>
	/// Set from the minimap header in generate and read by Update every frame to size the minimap
	/// image.
	/// </summary>
	public int worldWidth, worldHeight;
	
	public Text logs;
	public Button logonButton;
	public InputField logonPass;
	public RectTransform reportMenu, reportView, reportContent, modLogs, banmenu, msgmenu, delmenu;
	public Slider mmapslider;
	public GameObject reportTemplate;
	
	/// <summary>
	/// Seconds left before the mod log may be requested again; Update counts it down, clamps it to
	/// zero and disables the refresh button while it is positive.
	/// </summary>
	private float updateWait;
	
	public Text bant1, bant2;
	public Text msgt1, msgt2;
	public Text delt;
	/// <summary>
	/// 0 means no popup, and 1, 2 and 3 select the ban, staff-message and deletion-notice popups.
	/// lastmenuopen saves the previous value so closeMenu can bring that popup back after the
	/// notice.
	/// </summary>
	public int menuopen = 0;
    public int lastmenuopen = 0;
	public bool isModLog;
	
	/// <summary>
	/// Blocks repeated login sends until a nonfatal error reply sets it back to true.
	/// </summary>
	bool canLogin = true;
	bool deletingReport = false;

	/// <summary>
	/// Hours per unit, indexed by the ban dropdown value: count 3 with index 1 gives 72 hours. The
	/// last entry makes the product negative, so AddHours puts the expiry before the current time.
	/// </summary>
	int[] banUnitHours = new int[4]{1,24,8760,-1};

	private void Awake()
	{
		// Random.Range with ints excludes the upper bound, so the id is 0 to 999998 and changes on
		// every launch.
		Dictionary<string,string> auth = new Dictionary<string, string>
		{
			{"userId",UnityEngine.Random.Range(0,999999).ToString()}
		};
		
		// Room joining runs inside the authentication success callback; either failure shows the
		// same message, and the login panel only appears after the room is joined, so logon has a
		// connection to send on.
		PlayerIO.Authenticate("YOUR_PLAYERIO_GAME_ID","public",auth,null,delegate(Client client)
		{
			conText.text = "Connecting to moderator center...";
			client.Multiplayer.CreateJoinRoom("ModRoom","ModCenter",true,null,null,delegate(Connection con)
			{
				this.con = con;
				// The handler is attached before the login panel is shown, so the login reply
				// cannot arrive unhandled.
				con.OnMessage += onMessage;
				logonPass.transform.parent.gameObject.SetActive(true);
			},delegate(PlayerIOError error)
			{
				conText.text = "Couldn't connect to moderator center; check your internet connection and restart the game.";
			});
		},delegate(PlayerIOError error)
		{
			conText.text = "Couldn't connect to moderator center; check your internet connection and restart the game.";
		});
	}
	
	public void logon()
	{
		if (canLogin)
		{
			canLogin = false;
			logonButton.transform.parent.GetChild(3).GetComponent<Text>().text = "Logging in...";
			
			name = PlayerPrefs.GetString("name");
			var pass = logonPass.text;

			// The reply is either the logon success case in onMessage or a nonfatal error, which
			// shows its text and sets canLogin back to true.
			con.Send("Ā",name,pass);
		}
	}
	
	public void openReport()
	{
		// The click handler gets no argument, so the clicked row is found by raycasting at the
		// mouse and taking the first hit named "Button"; its parent's sibling index identifies the
		// report.
		var pointer = new PointerEventData(EventSystem.current);
		var results = new List<RaycastResult>();
		pointer.position = Input.mousePosition;
		EventSystem.current.RaycastAll(pointer, results);
		
		foreach (var result in results)
		{
			if (result.gameObject.name == "Button")
			{
				reportid = result.gameObject.transform.parent.GetSiblingIndex() - 1;
				
				// The full report arrives later as the long form of the report message, which
				// onMessage uses to show reportView.
				con.Send("\0",reportid);
				
				reportMenu.gameObject.SetActive(false);
				modLogs.gameObject.SetActive(false);
				conText.text = "Loading report...";
				
				break;
			}
		}
	}
	
	public void closeReport()
	{
		// Resets zoom and scroll and hides the delete-progress and delete-confirm children (2 and
		// 3) so the next report opens clean; reportid becomes -1 before any later deletion reply
		// is compared.
		mmapslider.value = 1;
		
		reportid = -1;
		ScrollRect sr = mmapslider.transform.parent.GetChild(0).GetComponent<ScrollRect>();
		sr.normalizedPosition = new Vector2(0.5f,0.5f);
		
		reportView.gameObject.SetActive(false);
		reportMenu.gameObject.SetActive(true);
		modLogs.gameObject.SetActive(true);
		
		reportView.GetChild(0).GetChild(2).gameObject.SetActive(false);
		reportView.GetChild(0).GetChild(3).gameObject.SetActive(false);
		
		conText.text = string.Empty;
	}
	
	/// <summary>
	/// Only format byte 0 is decoded; any other value returns null. Bytes 1–4 give width and height
	/// big-endian, so 0x01,0x2C means 300. Then each 16-bit big-endian id fills one pixel, and the
	/// marker 65535 starts a run: FF FF 00 05 00 03 writes color 5 three times and consumes 6 bytes
	/// (4 skipped here plus the loop's 2).
	/// </summary>
	public Texture2D generate(byte[] bytes)
	{
		byte method = bytes[0];
		switch(method)
		{
			case 0x00:
				worldWidth = (bytes[1]*256)+bytes[2];
				worldHeight = (bytes[3]*256)+bytes[4];
				
				Texture2D tex = new Texture2D(worldWidth,worldHeight,TextureFormat.ARGB32,false);
				// Point filtering keeps each tile a sharp block when the slider scales the image
				// up.
				tex.filterMode = FilterMode.Point;
				Color[] pixels = new Color[worldWidth * worldHeight];
				
				int counter = 5;
				int pos = 0;
				for (; counter < bytes.Length; counter += 2)
				{
					ushort id = (ushort)((bytes[counter]<<8) + bytes[(counter)+1]);
					if (id == 65535)
					{
						ushort repeatid = (ushort)((bytes[counter+2]<<8) + bytes[(counter+3)]);
						ushort repeatnum = (ushort)((bytes[counter+4]<<8) + bytes[(counter+5)]);
						
						for (int i = 0; i < repeatnum; i++)
						{
							pixels[pos] = HandleWorld.minimapColors[repeatid];
							pos++;
						}
						counter += 4;
						continue;
					}
					
					pixels[pos] = HandleWorld.minimapColors[id];
					pos++;
				}
				// Pixels are written in array order, which Unity's SetPixels lays out row by row
				// from the bottom-left corner.
				tex.SetPixels(pixels);
				tex.Apply();
				return tex;
		}
		
		return null;
	}
	
	/// <summary>
	/// Clones the template as the last child, moves every row down 50 and places the new row at the
	/// top, so newer reports sit higher. Height is 10 plus 50 per row excluding the template: three
	/// reports give four children and 160.
	/// </summary>
	void menuAddReport(string f, string t, string when)
	{
		RectTransform rect = reportTemplate.transform.parent.GetComponent<RectTransform>();
		GameObject template = Instantiate<GameObject>(reportTemplate,rect);
		template.SetActive(true);
		
		foreach(RectTransform child in rect)
		{
			child.anchoredPosition += new Vector2(0,-50);
		}
		
		RectTransform thisrect = template.GetComponent<RectTransform>(); 
		thisrect.anchoredPosition = new Vector2(0,-5);
		thisrect.GetChild(0).GetComponent<Text>().text = when;
		thisrect.GetChild(1).GetComponent<Text>().text = t + "\n(by: " + f + ")";
		
		rect.sizeDelta = new Vector2(rect.sizeDelta.x,10+((rect.childCount-1)*50));
	}
	
	/// <summary>
	/// Row id sits at child id+1 because the template is child 0. Older rows (children 1 to id) lie
	/// below it and move up 50 to close the gap. The deferred Destroy leaves those indices
	/// unchanged.
	/// </summary>
	void menuRemoveReport(int id)
	{
		RectTransform rect = reportTemplate.transform.parent.GetComponent<RectTransform>();
		Destroy(rect.GetChild(id + 1).gameObject);
		
		for(int i = 1; i <= id; ++i)
		{
			rect.GetChild(i).GetComponent<RectTransform>().anchoredPosition += new Vector2(0,50);
		}
		
		rect.sizeDelta -= new Vector2(0,50);
	}
	
	void onMessage(object sender, Message m)
	{
		switch(m.Type)
		{
			case "\0": // sendreports
				// Fields 0–2 are the reporter, the reported player and a binary timestamp; exactly
				// three fields means a list entry, and anything longer is a full report.
				string f = m.GetString(0);
				string t = m.GetString(1);
				DateTime when = DateTime.FromBinary(m.GetLong(2)).ToLocalTime();
				
				if (m.Count == 3)
				{
					menuAddReport(f,t,when.ToShortDateString() + "\n" + when.ToShortTimeString());
					break;
				}

                reportView.gameObject.SetActive(true);
                reportContent.GetChild(0).GetChild(0).GetComponent<Text>().text = f;
                reportContent.GetChild(1).GetChild(0).GetComponent<Text>().text = t;

                // The two extra strings at indices 11 and 12 are optional and only shown when the
                // message has exactly 13 fields; otherwise the previous report's are cleared.
                if (m.Count == 13)
                {
                    reportContent.GetChild(0).GetChild(1).GetComponent<Text>().text = "(" + m.GetString(11) + ")";
                    reportContent.GetChild(1).GetChild(1).GetComponent<Text>().text = "(" + m.GetString(12) + ")";
                }
                else
                {
                    reportContent.GetChild(0).GetChild(1).GetComponent<Text>().text = string.Empty;
                    reportContent.GetChild(1).GetChild(1).GetComponent<Text>().text = string.Empty;
                }

                // Fields 9 and 10 are each party's world id; an empty one disables that party's
                // join button.
                var wid1 = m.GetString(9);
                var wid2 = m.GetString(10);

                var positiveButton = reportContent.GetChild(0).GetChild(2).GetComponent<Button>();
                positiveButton.interactable = wid1.Length > 0;
                // Old listeners are removed first so a reused button acts only on the report now
                // shown and not on earlier names or worlds.
                positiveButton.onClick.RemoveAllListeners();
                positiveButton.onClick.AddListener(() =>
                {
                    wid = wid1;
                    joinWorld();
                });

                var banButton = reportContent.GetChild(0).GetChild(3).GetComponent<Button>();
                banButton.onClick.RemoveAllListeners();
                banButton.onClick.AddListener(() =>
                {
                    Banmenu(f);
                });

                var staffButton = reportContent.GetChild(0).GetChild(4).GetComponent<Button>();
                staffButton.onClick.RemoveAllListeners();
                staffButton.onClick.AddListener(() =>
                {
                    Msgmenu(f);
                });

                var positiveButton2 = reportContent.GetChild(1).GetChild(2).GetComponent<Button>();
                positiveButton2.interactable = wid2.Length > 0;
                positiveButton2.onClick.RemoveAllListeners();
                positiveButton2.onClick.AddListener(() =>
                {
                    wid = wid2;
                    joinWorld();
                });

                var banButton2 = reportContent.GetChild(1).GetChild(3).GetComponent<Button>();
                banButton2.onClick.RemoveAllListeners();
                banButton2.onClick.AddListener(() =>
                {
                    Banmenu(t);
                });

                var staffButton2 = reportContent.GetChild(1).GetChild(4).GetComponent<Button>();
                staffButton2.onClick.RemoveAllListeners();
                staffButton2.onClick.AddListener(() =>
                {
                    Msgmenu(t);
                });

                reason.text = m.GetString(6);
                logs.text = m.GetString(7);

                // Field 3 is the default world for joinWorld; either join button overwrites it
                // before joining.
                wid = m.GetString(3);
                string freason = m.GetString(4);
                string reasonby = m.GetString(5);

                reportContent.GetChild(2).GetChild(1).GetComponent<Text>().text = "\"" + freason + "\" (by " + reasonby + ")";

                // Field 8 carries the encoded minimap; an unknown format yields a null texture.
                byte[] wm = m.GetByteArray(8);
                Texture2D tex = generate(wm);
                mmapslider.transform.parent.GetChild(0).GetChild(0).GetComponent<RawImage>().texture = tex;
                
                break;
			case "\x01": // modlog
				// Each line's text before the first space is parsed as a binary timestamp and
				// replaced with local time; lines that do not parse stay as they are. Replace
				// swaps every occurrence of that text within the line.
				string[] times = m.GetString(0).Split('\n');
				for(int i = 0; i < times.Length; i++)
				{
					string thisline = times[i];
					string timestring = thisline.Split(' ')[0];
					long time = 0;
					if (long.TryParse(timestring,out time))
					{
						times[i] = thisline.Replace(timestring,DateTime.FromBinary(time).ToLocalTime().ToString());
					}
				}
				string newstring = string.Empty;
				foreach(string s in times)
				{
					newstring += s + "\n";
				}
				// Drops the trailing newline from the join; an empty log splits into one empty
				// line, so the result is an empty string.
				modlog.text = newstring.Remove(newstring.Length - 1);
				break;
			case "Ā": // logonsuccess
				logonPass.transform.parent.gameObject.SetActive(false);
				reportMenu.gameObject.SetActive(true);
				modLogs.gameObject.SetActive(true);
				conText.text = string.Empty;
				reportMenu.GetChild(1).GetChild(1).GetComponent<Text>().text = "Logged in as: " + name;
				break;
			case "ā": // reportdeleted
				string who = m.GetString(0);
				// Rows after the removed one move down an index, so a larger reportid is
				// decremented to keep pointing at the same report.
				int id = m.GetInt(1);
				
				menuRemoveReport(id);
				if (reportid == id)
				{
					closeReport();
					// deletingReport suppresses the notice when this client triggered the deletion
					// itself; it is cleared once that reply is handled.
					if (!deletingReport)
					{
						// Shows the deletion notice; lastmenuopen saves whichever popup was open
						// so closeMenu can restore it.
						delt.text = "The report you were currently viewing has been deleted by " + who + ". Don't freak out, though; this means all management of the report has been done, and no further action is required. Close this notification to get back to what you were doing.";
					    lastmenuopen = menuopen;
                        menuopen = 3;
					}
					deletingReport = false;
				} else if (reportid > id)
				{
					reportid--;
				}
				break;
			case "Ă": // nonfatalerror
				logonButton.transform.parent.GetChild(3).GetComponent<Text>().text = m.GetString(0);
				canLogin = true;
				break;
			case "ă": // fatalerror
				conText.text = m.GetString(0);
				// Starts at 1, so child 0 stays active and every other child is hidden.
				for(int i = 1; i < transform.childCount; ++i)
				{
					transform.GetChild(i).gameObject.SetActive(false);
				}
				break;
			
			case "٦": // banfinish
				// On success, menuopen decides whether the result goes to the ban or the
				// staff-message popup; on failure the ban popup always shows the result. Child 6
				// is the result panel and child 7 the progress panel shown by banSend.
				if (m.GetBoolean(0))
				{
					if (menuopen == 1)
					{
						banmenu.GetChild(0).GetChild(6).gameObject.SetActive(true);
                        banmenu.GetChild(0).GetChild(7).gameObject.SetActive(false);
						bant1.text = "Success";
						bant2.text = "You have successfully banned the player from the game. Note that any unban requests go to Jordan Miles.";
					} else
					{
						msgmenu.GetChild(0).GetChild(4).gameObject.SetActive(true);
                        msgmenu.GetChild(0).GetChild(5).gameObject.SetActive(false);
						msgt1.text = "Success";
						msgt2.text = "The player should see the staff message next time they join the game.";
					}
				} else
				{
					banmenu.GetChild(0).GetChild(6).gameObject.SetActive(true);
                    banmenu.GetChild(0).GetChild(7).gameObject.SetActive(false);
					bant1.text = "Failure";
					bant2.text = "That player is already banned.";
				}
				break;
		}
	}
	
	public void gotoMenu()
	{
		// con stays null if the room was never joined.
		if (con != null) con.Disconnect();
		SceneManager.LoadScene("menu");
	}
	
	public void joinWorld()
	{
		// The world id and vanish flag are passed to the game scene through PlayerPrefs.
		PlayerPrefs.SetString("worldid",wid);
		PlayerPrefs.SetInt("vanish",1);
		con.Disconnect();
		SceneManager.LoadScene("game");
	}
	
	public void updateModLog()
	{
		// Exact zero works because Update clamps the countdown to 0; the 10-second wait starts
		// when the request is sent.
		if (updateWait == 0)
		{
			modlog.text = "Loading...";
			con.Send("\x02");
			updateWait = 10;
		}
	}
	
	public void switchModLog()
	{
		// Toggles only while the panel rests at one end, so a click during a slide is ignored.
		if (reportMenu.anchoredPosition.x == -800 ||
            reportMenu.anchoredPosition.x == 0)
		{
			isModLog = !isModLog;
			if (isModLog)
			{
				updateModLog();
			}
		}
	}

    // update updateates - a pun i'm proud of
	void Update()
	{
        // dude epic minimap
        var mmap = mmapslider.transform.parent.GetChild(0).GetChild(0).GetComponent<RectTransform>();
        // Scales world size by 800/Screen.width and the slider: 200 wide on a 1600-pixel screen at
        // slider 1 gives 100.
        mmap.sizeDelta = new Vector2(worldWidth, worldHeight) * (800f / Screen.width) * mmapslider.value;

        var modlogrect = modlog.transform.parent.GetComponent<RectTransform>();
        modlogrect.sizeDelta = new Vector2(modlogrect.sizeDelta.x, modlog.preferredHeight + 15);

        var reasonrect = reason.GetComponent<RectTransform>();
        reasonrect.sizeDelta = new Vector2(reasonrect.sizeDelta.x, reason.preferredHeight);

        var logsrect = logs.GetComponent<RectTransform>();
        logsrect.sizeDelta = new Vector2(logsrect.sizeDelta.x, logs.preferredHeight);

        var modButton = modLogs.GetChild(1).GetChild(1).GetComponent<Button>();
        modButton.interactable = (updateWait == 0);

        if (updateWait > 0)
		{
			updateWait -= Time.deltaTime;
		} else
		{
			updateWait = 0;
		}
		
		// At 1600 units per second, the 800-unit slide between list and log takes half a second.
		float speed = Time.deltaTime * 1600;
		
		if (isModLog)
		{
			if(reportMenu.anchoredPosition.x - speed > -800)
			{
				reportMenu.anchoredPosition -= new Vector2(speed,0);
			} else
			{
				reportMenu.anchoredPosition = new Vector2(-800,10);
			}
		} else
		{
			if(reportMenu.anchoredPosition.x + speed < 0)
			{
				reportMenu.anchoredPosition += new Vector2(speed,0);
			} else
			{
				reportMenu.anchoredPosition = new Vector2(0,10);
			}
		}
		
		// The log panel stays 800 to the right of the report list, so both slide together.
		modLogs.anchoredPosition = reportMenu.anchoredPosition + new Vector2(800,0);
		
		// popups
		bool tempbool = (menuopen == 1);
		RectTransform tempmenu = banmenu.GetChild(0).GetComponent<RectTransform>();
		if (tempbool)
		{
			banmenu.gameObject.SetActive(true);
			
			if (tempmenu.localScale.x + Time.deltaTime*5 < 1)
			{
				tempmenu.localScale += new Vector3(Time.deltaTime*5,Time.deltaTime*5,0);
			} else
			{
				tempmenu.localScale = new Vector2(1,1);
			}
		} else
		{
			if (tempmenu.localScale.x - Time.deltaTime*5 > 0)
			{
				tempmenu.localScale -= new Vector3(Time.deltaTime*5,Time.deltaTime*5,0);
			} else
			{
				tempmenu.localScale = new Vector2(0,0);
				banmenu.gameObject.SetActive(false);
			}
		}
		banmenu.GetComponent<Image>().color = new Color(0,0,0,tempmenu.localScale.x/2);
		
		tempbool = (menuopen == 2);
		tempmenu = msgmenu.GetChild(0).GetComponent<RectTransform>();
		if (tempbool)
		{
			msgmenu.gameObject.SetActive(true);
			
			if (tempmenu.localScale.x + Time.deltaTime*5 < 1)
			{
				tempmenu.localScale += new Vector3(Time.deltaTime*5,Time.deltaTime*5,0);
			} else
			{
				tempmenu.localScale = new Vector2(1,1);
			}
		} else
		{
			if (tempmenu.localScale.x - Time.deltaTime*5 > 0)
			{
				tempmenu.localScale -= new Vector3(Time.deltaTime*5,Time.deltaTime*5,0);
			} else
			{
				tempmenu.localScale = new Vector2(0,0);
				msgmenu.gameObject.SetActive(false);
			}
		}
		msgmenu.GetComponent<Image>().color = new Color(0,0,0,tempmenu.localScale.x/2);
		
		tempbool = (menuopen == 3);
		tempmenu = delmenu.GetChild(0).GetComponent<RectTransform>();
		if (tempbool)
		{
			delmenu.gameObject.SetActive(true);
			
			if (tempmenu.localScale.x + Time.deltaTime*5 < 1)
			{
				tempmenu.localScale += new Vector3(Time.deltaTime*5,Time.deltaTime*5,0);
			} else
			{
				tempmenu.localScale = new Vector2(1,1);
			}
		} else
		{
			if (tempmenu.localScale.x - Time.deltaTime*5 > 0)
			{
				tempmenu.localScale -= new Vector3(Time.deltaTime*5,Time.deltaTime*5,0);
			} else
			{
				tempmenu.localScale = new Vector2(0,0);
				delmenu.gameObject.SetActive(false);
			}
		}
		delmenu.GetComponent<Image>().color = new Color(0,0,0,tempmenu.localScale.x/2);
	}
	
	public void Banmenu(string name)
	{
		menuname = name;
		// Toggles: an active popup closes (0), otherwise the ban popup opens with its fields
		// cleared.
		menuopen = byte.Parse((banmenu.gameObject.activeSelf) ? "0" : "1");
		if (menuopen == 1)
		{
			banmenu.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = "Ban player (" + menuname + ")";
			banmenu.GetChild(0).GetChild(1).GetComponent<InputField>().text = string.Empty;
			banmenu.GetChild(0).GetChild(2).GetComponent<InputField>().text = string.Empty;
		}
	}
	
	public void Msgmenu(string name)
	{
		menuname = name;
		menuopen = byte.Parse((msgmenu.gameObject.activeSelf) ? "0" : "2");
		if (menuopen == 2)
		{
            msgmenu.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = "Send staff message to " + menuname;
			msgmenu.GetChild(0).GetChild(1).GetComponent<InputField>().text = string.Empty;
		}
	}
	
	public void Bantype()
	{
		InputField reason = banmenu.GetChild(0).GetChild(1).GetComponent<InputField>();
		InputField numdays = banmenu.GetChild(0).GetChild(2).GetComponent<InputField>();
		Button confirm = banmenu.GetChild(0).GetChild(4).GetComponent<Button>();

		// Minus signs are stripped, and confirm is enabled only for a count above zero and a
		// reason of more than 5 characters, which is what lets banSend call long.Parse.
		numdays.text = numdays.text.Replace("-",string.Empty);
		uint n = 0;
		confirm.interactable = (uint.TryParse(numdays.text,out n) && n > 0 && reason.text.Length > 5);
	}
	
	public void banConfirm()
	{
		GameObject banConfirm = banmenu.GetChild(0).GetChild(5).gameObject;
		GameObject banConfirmed = banmenu.GetChild(0).GetChild(6).gameObject;
		
		// Toggles the confirm panel, but never shows it while a result is displayed; the result
		// panel is always hidden, so banClose clears both.
		banConfirm.SetActive(!(banConfirm.activeSelf || banConfirmed.activeSelf));
		banConfirmed.SetActive(false);
	}
	
	public void banClose()
	{
		banConfirm();
		menuopen = 0;
	}
	
	public void banSend()
	{
		InputField reason = banmenu.GetChild(0).GetChild(1).GetComponent<InputField>();
		InputField ndays = banmenu.GetChild(0).GetChild(2).GetComponent<InputField>();
		Dropdown ntype = banmenu.GetChild(0).GetChild(3).GetComponent<Dropdown>();
		
		long days = long.Parse(ndays.text);
        // For example, 2 with dropdown index 1 expires 48 hours from now, sent as a binary
        // DateTime.
        long expires = DateTime.UtcNow.AddHours(days * banUnitHours[ntype.value]).ToBinary();
		
		con.Send("٦",menuname,reason.text,expires);
		
        banmenu.GetChild(0).GetChild(5).gameObject.SetActive(false);
        banmenu.GetChild(0).GetChild(7).gameObject.SetActive(true);
	}

    public void msgType()
    {
        InputField message = msgmenu.GetChild(0).GetChild(1).GetComponent<InputField>();
        Button confirm = msgmenu.GetChild(0).GetChild(2).GetComponent<Button>();
        
        // Same gate as the reason field: more than 5 characters.
        confirm.interactable = (message.text.Length > 5);
    }

	public void msgConfirm()
	{
		GameObject msgConfirm = msgmenu.GetChild(0).GetChild(3).gameObject;
		GameObject msgConfirmed = msgmenu.GetChild(0).GetChild(4).gameObject;
		
		msgConfirm.SetActive(!(msgConfirm.activeSelf || msgConfirmed.activeSelf));
		msgConfirmed.SetActive(false);
	}
	
	public void msgClose()
	{
		msgConfirm();
		menuopen = 0;
	}

	public void msgSend()
	{
		InputField message = msgmenu.GetChild(0).GetChild(1).GetComponent<InputField>();
		
		con.Send("٧",menuname,message.text);
		
		msgmenu.GetChild(0).GetChild(3).gameObject.SetActive(false);
		// Child 5 is the progress panel; the result reply with menuopen 2 shows child 4 and hides
		// it.
		msgmenu.GetChild(0).GetChild(5).gameObject.SetActive(true);
	}
	
	public void delConfirm()
	{
		GameObject delConfirm = reportView.GetChild(0).GetChild(3).gameObject;			
		delConfirm.SetActive(!delConfirm.activeSelf);
	}
	
	public void delClose()
	{
		delConfirm();
		menuopen = 0;
	}
	
	public void delSend()
	{
		// Set before sending so the deletion reply for this report skips the notice; the reply
		// handler clears it.
		deletingReport = true;
		con.Send("\x01",reportid);
		
		reportView.GetChild(0).GetChild(3).gameObject.SetActive(false);
		reportView.GetChild(0).GetChild(2).gameObject.SetActive(true);
	}

    public void closeMenu()
    {
        // Restores the popup that was open before the deletion notice replaced it.
        menuopen = lastmenuopen;
    }
}
