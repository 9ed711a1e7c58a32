/*
 * Turns pointer or touch input into block placements on a grid world. FixedUpdate projects the
 * screen point to a rounded world cell and passes it to handleBuild. handleBuild checks bounds,
 * player overlap, per-id rules and whether anything would change. It then writes the block, flags
 * the world's update arrays and sends the placement over the connection. The UI callbacks below
 * fill args, the option values copied into placed blocks of ids 34, 35 and 42.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerBuild : MonoBehaviour
{

    public bool build = true;
    public connection con;
    public HandleWorld hw;
    public RectTransform sel1_1;
    public Transform sel2;
    public Transform sel3;
    public InputField sel2_1;
    public InputField sel2_2;
    public InputField sel3_1;
    /// <summary>
    /// Backing value for blockuse, whose setter shows only the option panel for ids 34, 35 or 42.
    /// The setter then looks the id up among the first ten blockbar entries; selectedblock stays 10
    /// when the id is not among them.
    /// </summary>
    private ushort _blockuse;
    public ushort selectedblock;
    /// <summary>
    /// The first ten entries are the bar that selectedblock indexes. Awake appends ids 0 through
    /// hw.btex.Length after them, so index 10 + n holds id n.
    /// </summary>
    public List<ushort> blockbar = new List<ushort>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

    public ushort blockuse
    {
        get
        {
            return _blockuse;
        }
        set
        {
            _blockuse = value;
            sel1_1.transform.parent.gameObject.SetActive(value == 34);
            sel2.gameObject.SetActive(value == 35);
            sel3.gameObject.SetActive(value == 42);
            selectedblock = 10;
            for (ushort i = 0; i < 10; i++)
            {
                if (blockbar[i] == value)
                {
                    selectedblock = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Option values per block id, copied into a placed block's data and appended to its message.
    /// For id 42, entry 1 packs the font in bits 0-2, the rotation step in bits 3-5 and the
    /// alignment from bit 6 up.
    /// </summary>
    public Dictionary<int, object[]> args = new Dictionary<int, object[]>()
    {
        {
            34,
            new object[1] { 1 }
        },
        {
            35,
            new object[3] { 0, 0, 0 }
        },
        {
            42,
            new object[2] { string.Empty, 0 }
        }
    };

    /// <summary>
    /// A placement of a listed id is refused once getBlockCount reaches its cap.
    /// </summary>
    public Dictionary<int, int> blocklimits = new Dictionary<int, int>()
    {
        {
            42,
            500
        }
    };

    /// <summary>
    /// Holds each finger's down state from the previous FixedUpdate, indexed by fingerId + 2.
    /// </summary>
    private bool[] touches = new bool[20];
    public List<int> solidBlocks = new List<int>();
    /// <summary>
    /// Last accepted portal texts, restored when an edit fails to parse or falls outside 0 to
    /// 64999.
    /// </summary>
    private string oldtxt1 = "0";
    private string oldtxt2 = "0";

    private void Awake()
    {
        for (ushort i = 0; i <= hw.btex.Length; i++)
        {
            blockbar.Add(i);
        }
    }

    private void handleBuild(int x, int y)
    {
        // Read on every call, so id-34 blocks store the selector's current z scale.
        args[34][0] = (int)(sel1_1.localScale.z);

        if (x >= 0 && x < hw.worldWidth && y >= 0 && y < hw.worldHeight)
        {
            // Row-major index: with worldWidth 100, cell (5, 3) gives 305. The message recovers x
            // and y from it by modulo and division.
            ulong index = (ulong)(y * hw.worldWidth + x);
            PlayerPhysics physics = GetComponent<PlayerPhysics>();
            bool blocked = true;
            // blocked stays true while this player overlaps the cell by less than one unit on both
            // axes. The world y grows downward, so scroll.y is negated. Players in god mode never
            // block.
            if (physics.scroll.x >= x + 1 || physics.scroll.x <= x - 1 || -physics.scroll.y >= y + 1 || -physics.scroll.y <= y - 1 || physics.isgod)
            {
                blocked = false;
            }
            // Any other non-god player overlapping the cell blocks it again, even when the local
            // player is clear. The child named SamplePlayer is skipped.
            foreach (Transform player in con.transform)
            {
                if (!(player.name == "SamplePlayer"))
                {
                    PlayerPhysics other = player.GetComponent<PlayerPhysics>();
                    if (other.scroll.x < x + 1 && other.scroll.x > x - 1 && -other.scroll.y < y + 1 && -other.scroll.y > y - 1 && !other.isgod)
                    {
                        blocked = true;
                    }
                }
            }
            ushort id = blockuse;
            // Non-solid ids may be placed over players, except 19 and 33, which keep the overlap
            // result.
            if (hw.nonsolidids.Contains(id) && id != 19 && id != 33)
            {
                blocked = false;
            }
            if (!blocked)
            {
                // Placing or replacing id 16 makes the world recount coins.
                if (id == 16 || hw.world[index].bid == 16)
                {
                    hw.updatecoins = true;
                }
                bool visibilitychange = hw.world[index].bid == 34 || id == 34;
                bool allowed = true;
                _Block block = hw.world[index];
                if (id == 42)
                {
                    allowed &= args[42][0].ToString().Length > 0;
                }
                if (blocklimits.ContainsKey(id))
                {
                    allowed &= hw.getBlockCount(id) < blocklimits[id];
                }
                // With the same id, the stored data is compared item by item with the current
                // args. Re-placing an identical block sends nothing, while a changed option sends
                // it again.
                bool changed = block.bid != id;
                if (!changed)
                {
                    for (int i = 0; i < block.data.Count; i++)
                    {
                        if (!Equals(block.data[i], args[id][i]))
                        {
                            changed = true;
                            break;
                        }
                    }
                }
                if (allowed && changed)
                {
                    block.bid = id;
                    // Because the list is new, later UI edits to args do not reach this block's
                    // data.
                    block.data = new List<object>();
                    if (args.ContainsKey(id))
                    {
                        foreach (object option in args[id])
                        {
                            block.data.Add(option);
                        }
                    }
                    if (visibilitychange)
                    {
                        hw.updateVisibility();
                    }
                    hw.collectedcoins[index] = false;
                    hw.update[index] = true;
                    hw.mapupdate[index] = true;
                    // The payload is x, y and id, followed by each data value in args order.
                    PlayerIOClient.Message message = PlayerIOClient.Message.Create("\u0001", (int)(index % hw.worldWidth), (int)(index / hw.worldWidth), (int)id);
                    foreach (object datum in block.data)
                    {
                        message.Add(datum);
                    }
                    con.con.Send(message);
                    hw.mapmodified = 1;
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (build && hw.physicsrunning)
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            if (TouchControls.Enabled)
            {
                foreach (Touch touch in Input.touches)
                {
                    // A finger builds only if it was already down on the previous step, so a
                    // touch's first contact places nothing.
                    if (touches[touch.fingerId + 2])
                    {
                        List<RaycastResult> hits = new List<RaycastResult>();
                        pointerEventData = new PointerEventData(EventSystem.current);
                        pointerEventData.position = new Vector2(touch.position.x, touch.position.y);
                        EventSystem.current.RaycastAll(pointerEventData, hits);
                        // Touches over any UI element are ignored. The world's y grows downward,
                        // hence the negated ray origin.
                        if (hits.Count == 0 && con.edit)
                        {
                            Ray ray = Camera.main.ScreenPointToRay(pointerEventData.position);
                            int x = Mathf.RoundToInt(ray.origin.x);
                            int y = Mathf.RoundToInt(-ray.origin.y);
                            handleBuild(x, y);
                        }
                    }
                    // Records whether this finger is still down, for the next step.
                    touches[touch.fingerId + 2] = (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary);
                }
            }
            else if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject() && con.edit)
            {
                // The pointer is shifted one pixel left and two down before projecting.
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition - new Vector3(1f, 2f, 0f));
                int x = Mathf.RoundToInt(ray.origin.x);
                int y = Mathf.RoundToInt(-ray.origin.y);
                handleBuild(x, y);
            }
        }
    }

    public void SetBlock(int id)
    {
        // id is an index into blockbar, not a block id.
        blockuse = blockbar[id];
    }

    public void SetPortalId()
    {
        int result;
        if (!int.TryParse(sel2_1.text, out result))
        {
            sel2_1.text = oldtxt1;
            return;
        }
        // Out-of-range values are rejected the same way as unparsable text.
        if (result < 0 || result > 64999)
        {
            sel2_1.text = oldtxt1;
            return;
        }
        args[35][0] = result;
        oldtxt1 = sel2_1.text;
    }

    public void SetPortalDest()
    {
        int result;
        if (!int.TryParse(sel2_2.text, out result))
        {
            sel2_2.text = oldtxt2;
            return;
        }
        if (result < 0 || result > 64999)
        {
            sel2_2.text = oldtxt2;
            return;
        }
        args[35][1] = result;
        oldtxt2 = sel2_2.text;
    }

    public void SetRotation(int id)
    {
        args[35][2] = id;
        // Children 6 to 9 are the rotation buttons; the one matching id is drawn white and the
        // rest grey.
        for (int i = 6; i <= 9; i++)
        {
            sel2.GetChild(i).GetComponent<Image>().color = ((i - 6 == id) ? new Color(1f, 1f, 1f, 1f) : new Color(0.75f, 0.75f, 0.75f, 1f));
        }
    }

    public void UpdateText()
    {
        args[42][0] = sel3_1.text;
    }

    public void SetAlignment(int id)
    {
        // Keeps font and rotation in the low six bits and sets alignment from bit 6. For example,
        // value 21 with id 2 gives (21 & 63) | 128 = 149.
        args[42][1] = ((int)(args[42][1]) & 0x3F) | (id << 6);
        for (int i = 3; i <= 5; i++)
        {
            sel3.GetChild(i).GetComponent<Image>().color = ((i - 3 == id) ? new Color(1f, 1f, 1f, 1f) : new Color(0.75f, 0.75f, 0.75f, 1f));
        }
    }

    public void Rotate(int id)
    {
        // Steps wrap within 0 to 7: from step 7, id 1 gives 0, and from step 0, id -1 gives 7.
        int step = (((int)args[42][1] & 0x38) >> 3) + id;
        if (step < 0)
        {
            step += 8;
        }
        if (step > 7)
        {
            step -= 8;
        }
        // Mask 0xC7 clears bits 3-5 and keeps bits 0-2 and 6-7. Continuing from 149 with id 1, the
        // step goes 2 to 3 and the result is 133 | 24 = 157. Each step turns child 9 by -45
        // degrees.
        args[42][1] = ((int)(args[42][1]) & 0xC7) | (step << 3);
        sel3.GetChild(9).eulerAngles = new Vector3(0f, 0f, step * -45);
    }

    public void SetFont()
    {
        // Mask 0xF8 keeps bits 3-7 and clears the font bits before the dropdown index is added.
        args[42][1] = ((int)(args[42][1]) & 0xF8) | sel3.GetChild(7).GetComponent<Dropdown>().value;
    }
}
