/*
 * Each frame builds five 0/1 input flags from keyboard axes and, on mobile, from touches on UI
 * elements whose names start with "Touch", then hands them to the sibling PlayerPhysics. Slots are
 * left, right, jump, negative vertical and positive vertical. Input is built only while movement
 * is allowed or chat is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchControls : MonoBehaviour
{
    public static bool Enabled = false;

    public static bool canTouch;
    public guiscript scr;
    private PlayerPhysics p;
    /// <summary>
    /// Per-finger "was down last frame" flags, indexed by fingerId plus 2.
    /// </summary>
    bool[] touches = new bool[20];
    private void Awake()
    {
        p = GetComponent<PlayerPhysics>();
        // The static flag is shared by every instance, so this overwrites it at each Awake.
        Enabled = Application.isMobilePlatform;
        
    }
    // Update is called once per frame
    void Update()
    {
        // With chat open but movement stopped, the axes are skipped and only touches can set
        // flags.
        if (!scr.stopmoving || scr.chatopen)
        {
            byte[] keysdown = new byte[5];
            if (!scr.stopmoving)
            {
                keysdown[0] = (byte)(Input.GetAxis("Horizontal") < 0 ? 1 : 0);
                keysdown[1] = (byte)(Input.GetAxis("Horizontal") > 0 ? 1 : 0);
                keysdown[2] = (byte)(Input.GetAxis("Jump") > 0 ? 1 : 0);
                keysdown[3] = (byte)(Input.GetAxis("Vertical") < 0 ? 1 : 0);
                keysdown[4] = (byte)(Input.GetAxis("Vertical") > 0 ? 1 : 0);
            }
            //Pressing stuff with touches
            if (Enabled)
            {
                PointerEventData touchdata = new PointerEventData(EventSystem.current);
                List<RaycastResult> allResult = new List<RaycastResult>();
                foreach (Touch touch in Input.touches)
                {
                    List<RaycastResult> result2 = new List<RaycastResult>();
                    
                    // Only a finger that was down last frame is raycast, so a touch contributes
                    // nothing on its Began frame.
                    if (touches[touch.fingerId + 2])
                    {
                        //Toggle touches on only when touched
                        touchdata = new PointerEventData(EventSystem.current);
                        touchdata.position = new Vector2(touch.position.x, touch.position.y);
                        EventSystem.current.RaycastAll(touchdata, result2);
                    }
                    // RaycastAll sorts hits nearest first; collection stops at the first non-Touch
                    // hit, ignoring controls covered by other UI.
                    for (int i = 0; i < result2.Count; i++)
                    {
                        if (result2[i].gameObject.name.StartsWith("Touch"))
                        {
                            allResult.Add(result2[i]);
                        }
                        else break;
                    }
                    // Ended or Canceled clears the flag for that finger.
                    touches[touch.fingerId + 2] = touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary;
                }
                // Touch hits only set flags to 1, so they combine with keyboard input as an OR.
                foreach (RaycastResult result in allResult)
                {
                    if (result.gameObject.name == "TouchP1")
                        keysdown[0] = 1;
                    if (result.gameObject.name == "TouchP2")
                        keysdown[1] = 1;

                    if (result.gameObject.name == "TouchP3")
                        keysdown[2] = 1;

                    if (result.gameObject.name == "TouchP4")
                        keysdown[3] = 1;

                    if (result.gameObject.name == "TouchP5")
                        keysdown[4] = 1;
                }
            }


            // Put it in movement script / physics
            // These correrspond to where each key is
            p.inputs = keysdown;
        }
    }

}
