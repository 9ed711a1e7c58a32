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
    private ushort _blockuse;
    public ushort selectedblock;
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
            // 10 means the block is not in the first ten bar slots, so no slot is highlighted.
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

    public Dictionary<int, int> blocklimits = new Dictionary<int, int>()
    {
        {
            42,
            500
        }
    };

    private bool[] touches = new bool[20];
    public List<int> solidBlocks = new List<int>();
    private string oldtxt1 = "0";
    private string oldtxt2 = "0";

    private void Awake()
    {
        // The bar has ten default slots plus hw.btex.Length + 1 ids (the bound uses <=). SetBlock
        // indexes into this list.
        for (ushort i = 0; i <= hw.btex.Length; i++)
        {
            blockbar.Add(i);
        }
    }

    private void handleBuild(int x, int y)
    {
        args[34][0] = (int)(sel1_1.localScale.z);

        if (x >= 0 && x < hw.worldWidth && y >= 0 && y < hw.worldHeight)
        {
            ulong num = (ulong)(y * hw.worldWidth + x);
            PlayerPhysics component = GetComponent<PlayerPhysics>();
            bool flag = true;
            // flag stays true (block the build) while this player overlaps the cell by less than
            // one unit on both axes. The world y grows downward, so scroll.y is negated. Players
            // in god mode never block.
            if (component.scroll.x >= (float)(x + 1) || component.scroll.x <= (float)(x - 1) || (0f - component.scroll.y) >= (float)(y + 1) || (0f - component.scroll.y) <= (float)(y - 1) || component.isgod)
            {
                flag = false;
            }
            // Any other non-god player overlapping the cell blocks the build, even when the local
            // player does not.
            foreach (Transform item in con.transform)
            {
                if (!(item.name == "SamplePlayer"))
                {
                    PlayerPhysics component2 = item.GetComponent<PlayerPhysics>();
                    if (component2.scroll.x < (float)(x + 1) && component2.scroll.x > (float)(x - 1) && (0f - component2.scroll.y) < (float)(y + 1) && (0f - component2.scroll.y) > (float)(y - 1) && !component2.isgod)
                    {
                        flag = true;
                    }
                }
            }
            ushort num2 = blockuse;
            // Non-solid blocks can be placed under players, except ids 19 and 33, which still
            // count as blocking.
            if (hw.nonsolidids.Contains(num2) && num2 != 19 && num2 != 33)
            {
                flag = false;
            }
            if (!flag)
            {
                // Placing or removing block 16 sets the coin refresh flag.
                if (num2 == 16 || hw.world[num].bid == 16)
                {
                    hw.updatecoins = true;
                }
                bool flag2 = hw.world[num].bid == 34 || num2 == 34;
                bool flag3 = true;
                _Block block = hw.world[num];
                if (num2 == 42)
                {
                    flag3 &= args[42][0].ToString().Length > 0;
                }
                if (blocklimits.ContainsKey(num2))
                {
                    flag3 &= hw.getBlockCount(num2) < blocklimits[num2];
                }
                // A rewrite happens only when the id or the stored options change, so holding the
                // button does not resend the same block every tick. The loop assumes args has an
                // entry for this id with at least as many items as block.data, whenever data is
                // not empty.
                bool flag4 = block.bid != num2;
                if (!flag4)
                {
                    for (int i = 0; i < block.data.Count; i++)
                    {
                        if (!Equals(block.data[i], args[(int)num2][i]))
                        {
                            flag4 = true;
                            break;
                        }
                    }
                }
                if (flag3 && flag4)
                {
                    block.bid = num2;
                    // The options are copied into a new list, so later edits to args do not change
                    // blocks that are already placed.
                    block.data = new List<object>();
                    if (args.ContainsKey(num2))
                    {
                        foreach (object item2 in args[(int)num2])
                        {
                            block.data.Add(item2);
                        }
                    }
                    if (flag2)
                    {
                        hw.updateVisibility();
                    }
                    hw.collectedcoins[num] = false;
                    hw.update[num] = true;
                    hw.mapupdate[num] = true;
                    // x and y are rebuilt from the flat index, and the options are appended after
                    // the id in the same order as in args.
                    PlayerIOClient.Message message = PlayerIOClient.Message.Create("\u0001", new object[3]
                    {
                    (int)(num % hw.worldWidth),
                    (int)(num / hw.worldWidth),
                    (int)(num2)
                    });
                    foreach (object datum in block.data)
                    {
                        message.Add(new object[1]
                        {
                        datum
                        });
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
                Touch[] touches = Input.touches;
                foreach (Touch touch in touches)
                {
                    // Builds only when the finger was already down on the previous tick, so the
                    // first contact frame of a touch never places a block. The offset of 2 with 20
                    // slots limits fingerId to 0 to 17.
                    if (this.touches[touch.fingerId + 2])
                    {
                        List<RaycastResult> list = new List<RaycastResult>();
                        pointerEventData = new PointerEventData(EventSystem.current);
                        pointerEventData.position = new Vector2(touch.position.x, touch.position.y);
                        EventSystem.current.RaycastAll(pointerEventData, list);
                        if (list.Count == 0 && con.edit)
                        {
                            Ray ray = Camera.main.ScreenPointToRay((Vector3)pointerEventData.position);
                            int x = Mathf.RoundToInt(ray.origin.x);
                            // The grid row grows downward while world y grows upward, so y is
                            // negated before rounding.
                            int num = Mathf.RoundToInt(0f - ray.origin.y);
                            handleBuild(x, num);
                        }
                    }
                    this.touches[touch.fingerId + 2] = (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary);
                }
            }
            else if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject() && con.edit)
            {
                // Shifts the mouse position by a small pixel offset before the ray is cast.
                Ray ray2 = Camera.main.ScreenPointToRay(Input.mousePosition - new Vector3(1f, 2f, 0f));
                int x2 = Mathf.RoundToInt(ray2.origin.x);
                int num2 = Mathf.RoundToInt(0f - ray2.origin.y);
                handleBuild(x2, num2);
            }
        }
    }

    public void SetBlock(int id)
    {
        blockuse = blockbar[id];
    }

    public void SetPortalId()
    {
        int result;
        // Bad input or input out of range (0 to 64999) restores the last accepted text, so args
        // always holds a valid value.
        if (!int.TryParse(sel2_1.text, out result))
        {
            sel2_1.text = oldtxt1;
            return;
        }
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
        // Replaces only the top bits (6 and up) with the alignment and keeps the low six bits for
        // font and rotation. Example: 0x0B with id 2 gives 0x8B.
        args[42][1] = ((int)(args[42][1]) & 0x3F) | (id << 6);
        for (int i = 3; i <= 5; i++)
        {
            sel3.GetChild(i).GetComponent<Image>().color = ((i - 3 == id) ? new Color(1f, 1f, 1f, 1f) : new Color(0.75f, 0.75f, 0.75f, 1f));
        }
    }

    public void Rotate(int id)
    {
        // Bits 3 to 5 hold a rotation step from 0 to 7. Adding id and wrapping mod 8 handles id
        // values of -1 and +1. Example: step 0 with id -1 becomes 7.
        int num = (((int)args[42][1] & 0x38) >> 3) + id;
        if (num < 0)
        {
            num += 8;
        }
        if (num > 7)
        {
            num -= 8;
        }
        // 0xC7 clears only bits 3 to 5, so font and alignment survive. Any bits above 7 are
        // dropped here, unlike in SetAlignment.
        args[42][1] = ((int)(args[42][1]) & 0xC7) | (num << 3);
        // Each step is 45 degrees, and the value is negated so the preview turns clockwise as the
        // step rises.
        sel3.GetChild(9).eulerAngles = new Vector3(0f, 0f, num * -45);
    }

    public void SetFont()
    {
        // The low three bits hold the font, so the dropdown index is assumed to fit in 0 to 7.
        args[42][1] = ((int)(args[42][1]) & 0xF8) | sel3.GetChild(7).GetComponent<Dropdown>().value;
    }
}
