/*
 * Simulates a one-block-wide player on a grid world, where scroll holds the position in block
 * units with x as the column and y as the negated row. FixedUpdate runs SimPhysics in about 10 /
 * dtmul substeps. Each substep reads the block under the player's centre to set gravity direction,
 * water and special effects, moves by velocity, and then resolves contacts through FloorAbove and
 * Walls. Those two probe cells through the check helpers and PosInBlock, sharing contact flags as
 * fields and cell indexes as out values so later checks can reuse earlier results. Update only
 * handles on-screen visibility and the god-mode key.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPhysics : MonoBehaviour
{
    //Control variables
    public Vector2 scroll = new Vector2(1, -1);
    /// <summary>
    /// Position after the last substep that did not end inside a solid block; SimPhysics restores
    /// it when the player is stuck.
    /// </summary>
    public Vector2 lastvalidscroll = new Vector2(1, -1);
    /// <summary>
    /// Contact flags, cleared and recomputed in each substep by FloorAbove and Walls; grounded,
    /// hitabove, hitleft and hitright are also read by the opposite-side code to block a jump away
    /// from one surface while another is touching.
    /// </summary>
    public bool grounded;
    public bool hitleft;
    public bool hitright;
    public bool hitabove;
    /// <summary>
    /// When true, this instance skips the g key, the god permission check, the camera parent, coin
    /// pickup, block 18, the inspect text and the block 34 entry refresh, and takes its z from
    /// depthoffset.
    /// </summary>
    public bool multiplayerversion;
    /// <summary>
    /// God mode: every check helper reports no contact, overlapping a solid block is ignored,
    /// gravity is forced to 4 and portals do not fire.
    /// </summary>
    public bool isgod;

    //External objects
    public connection con;
    public guiscript scr;
    /// <summary>
    /// Shown only in single-player god mode while standing on block 35; hidden at the start of each
    /// substep otherwise.
    /// </summary>
    public Text inspect;
    /// <summary>
    /// World offset of the cell under the centre in the previous substep; blocks 18 and 35 act only
    /// when this differs, so they fire once on entry rather than every substep.
    /// </summary>
    private int oldboffset;

    //Physics calculating
    public Vector2 velocity = new Vector2(0, 0);
    /// <summary>
    /// Pull direction chosen by the block under the player: 0 pulls velocity.y toward -10, 1 toward
    /// +10, 2 pulls velocity.x toward -10, 3 toward +10, and 4 applies no pull.
    /// </summary>
    public byte gravity = 0;
    /// <summary>
    /// 1 while the centre is on block 51, 0 otherwise; it enables upward drift, input-driven motion
    /// on both axes and the drag at the end of SimPhysics, and turns off friction.
    /// </summary>
    public byte watertype = 0;
    /// <summary>
    /// Substep size taken from connection.precisionValues each tick; a smaller value means more,
    /// shorter substeps.
    /// </summary>
    float dtmul = 1;
    /// <summary>
    /// Scales the gravity pull; blocks 29 to 32 set it to 2, the other gravity blocks to 1.
    /// </summary>
    public float gravmul = 1;
    /// <summary>
    /// z position used instead of -0.7 when multiplayerversion is set.
    /// </summary>
    public float depthoffset = 0;
    /// <summary>
    /// False until the first FixedUpdate with physics running, which only sets it, so simulation
    /// starts one tick later.
    /// </summary>
    bool simPhysics = false;
    /// <summary>
    /// This class only reads it; a value above zero counts as held. Index 2 triggers jumps off a
    /// surface, 3 raises velocity.y and 4 lowers it where gravity or water allows free vertical
    /// motion.
    /// </summary>
    public byte[] inputs = new byte[5]; //Left, right, up, down, shift
    /// <summary>
    /// Block id under the centre in the previous substep, used to detect entering and leaving block
    /// 34.
    /// </summary>
    ushort oldblock;

    //Simplified references
    public HandleWorld hw; // hw.world.Length is equal to number of blocks
    /// <summary>
    /// Offsets into this array are row * worldWidth + column.
    /// </summary>
    private _Block[] world { get { return hw.world; } }
    /// <summary>
    /// This object's MeshRenderer, cached in Start and toggled or given shadows every frame and
    /// substep.
    /// </summary>
    private MeshRenderer render;

    // Use this for initialization
    void Start()
    {
        render = (MeshRenderer)GetComponent(typeof(MeshRenderer));
    }

    void Update()
    {
        // Objects named SamplePlayer are never simulated or hidden.
        if (hw.physicsrunning && transform.name != "SamplePlayer")
        {
            //Hide player if not on screen
            var off = Mathf.Floor(scroll.x + 0.5f) - Mathf.Floor(scroll.y + 0.5f) * hw.worldWidth;
            // An offset outside the visibility array throws, and the empty catch leaves the
            // player's visibility as it was.
            try
            {
                var vis = hw.visibility[(int)off];

                transform.GetChild(0).gameObject.SetActive(vis);
                transform.GetChild(1).gameObject.SetActive(vis);
                transform.GetChild(2).gameObject.SetActive(vis);
                // Child 3 appears only in god mode with scr.godlighton set, and never while the
                // cell is hidden.
                transform.GetChild(3).gameObject.SetActive(vis && isgod && scr.godlighton);
                render.enabled = vis;

            }
            catch
            {

            }

            // The g key works only for the local player and only while scr.stopmoving is clear;
            // Godmode adds its own chat and permission checks.
            if (!scr.stopmoving && !multiplayerversion)
            {
                if (Input.GetKeyDown("g"))
                {
                    Godmode();

                }
            }
        }
    }

    void FixedUpdate()
    {
        if (hw.physicsrunning && transform.name != "SamplePlayer")
        {

            if (!multiplayerversion)
            {
                // God mode is dropped as soon as con.god is cleared, so it cannot outlast the
                // permission.
                if (isgod && !con.god)
                {
                    isgod = false;
                }
            }
            if (simPhysics)
            {
                // Read every tick, so a change to con.precision applies from the next FixedUpdate.
                dtmul = connection.precisionValues[con.precision];
                if (!multiplayerversion)
                {
                    // The parent follows the player at z -10, using the position left by the
                    // previous tick's last substep.
                    transform.parent.position = new Vector3(transform.position.x, transform.position.y, -10);
                }

                // Runs about 10 / dtmul substeps of velocity * 0.01 * dtmul each: dtmul 1 gives 10
                // substeps and dtmul 2 gives 5 (i = 0, 2, 4, 6, 8), both moving velocity * 0.1 per
                // tick.
                for (float i = 0f; i < 10f; i += dtmul)
                {
                    SimPhysics();
                }

            }
            else
            {
                // The first tick with physics running only arms the simulation.
                simPhysics = true;
            }
        }
    }

    //(offset is in blocks)
    void checkGrounded(float offset, float size, bool ingrounded, out bool grounded, long inindex, out long index)
    {
        // The in and out pairs let callers chain checks: when ingrounded is already true the
        // earlier result and index pass straight through, which is why callers set the flag false
        // before a fresh probe. Otherwise three points are tested at scroll.x + offset and that ±
        // size, 0.505 below the centre plus the next vertical step. Size 0.499 spans nearly the
        // full block width; size 0 tests only the centre column.
        grounded = false;
        index = 0;

        if (isgod)
        {
            return;
        }

        if (!ingrounded)
        {
            //Left, middle, right
            float tx = (scroll.x + offset);
            float ty = (scroll.y - 0.505f + velocity.y * 0.01f * (dtmul));
            if (PosInBlock(new Vector3(tx, ty)) || PosInBlock(new Vector3(tx - size, ty)) || PosInBlock(new Vector3(tx + size, ty)))
            {
                // The row below the player: scroll.y -3.2 gives round(3.2) + 1 = 4, and FloorAbove
                // then snaps scroll.y to -4 + 1 = -3.
                index = Mathf.RoundToInt(-scroll.y) + 1;
                grounded = true;
            }
        }
        else
        {
            grounded = true;
            index = inindex;
        }
    }

    //(offset is in blocks)
    void checkAbove(float offset, float size, bool incollision, out bool collision, long inindex, out long index)
    {
        // Mirror of checkGrounded for the block above: the probe sits 0.505 above the centre plus
        // the next vertical step.
        collision = false;
        index = 0;

        if (isgod)
        {
            return;
        }

        if (!incollision)
        {
            //Left, middle, right
            float tx = (scroll.x + offset);
            float ty = (scroll.y + 0.505f + velocity.y * 0.01f * (dtmul));
            if (PosInBlock(new Vector3(tx, ty)) || PosInBlock(new Vector3(tx - size, ty)) || PosInBlock(new Vector3(tx + size, ty)))
            {
                // The row above: scroll.y -3.2 gives round(3.2) - 1 = 2, and callers snap scroll.y
                // to -2 - 1 = -3, just below it.
                index = Mathf.RoundToInt(-scroll.y) - 1;
                collision = true;
            }
        }
        else
        {
            collision = true;
            index = inindex;
        }

    }


    //(offset is in blocks)
    void checkWall(float offset, float size, bool right, bool incollision, out bool collision, long inindex, out long index)
    {
        // Same pattern along x: right picks the side through rmul, the probe sits 0.505 to that
        // side plus the next horizontal step, and the three points spread along y by ± size.
        collision = false;
        index = 0;

        if (isgod)
        {
            return;
        }

        if (!incollision)
        {
            //Left, middle, right
            int rmul = right ? 1 : -1;
            float tx = (scroll.x + 0.505f * rmul + velocity.x * 0.01f * (dtmul));
            float ty = (scroll.y + offset);
            if (PosInBlock(new Vector3(tx, ty)) || PosInBlock(new Vector3(tx, ty - size)) || PosInBlock(new Vector3(tx, ty + size)))
            {
                // The neighbouring column on the probed side: scroll.x 5.3 probing left gives 5 -
                // 1 = 4, and Walls snaps scroll.x to 4 + 1 = 5.
                index = Mathf.RoundToInt(scroll.x) + rmul;
                collision = true;
            }
        }
        else
        {
            collision = true;
            index = inindex;
            return;
        }

    }

    /// <summary>
    /// Resolves vertical contact after the move: the first half handles the floor and the downward
    /// pull, the second the ceiling and the upward pull. Of the crossing bits in change, only 4 (a
    /// column crossed) is used here, to drop or climb into one-block holes.
    /// </summary>
    void FloorAbove(byte change)
    {
        long index = 0;
        // grounded is rebuilt on each call; the floor probe runs only while falling, or at rest
        // under downward gravity.
        grounded = false;
        if (velocity.y < 0 || (velocity.y == 0 && gravity == 0))
        {
            checkGrounded(0, 0.499f, grounded, out grounded, index, out index);
        }
        // The bottom edge acts as a floor: index worldHeight snaps scroll.y to -worldHeight + 1,
        // the last row. The exact-equality clause keeps a player resting there grounded under
        // gravity 0 or 1.
        if (scroll.y + velocity.y * 0.01f * (dtmul) < -hw.worldHeight + 1 || (gravity < 2 && scroll.y + velocity.y * 0.01f == -hw.worldHeight + 1))
        {
            grounded = true;
            index = hw.worldHeight;
        }

        // Only a floor met while not rising is resolved; a rising player passes through this
        // block.
        if (grounded && velocity.y <= 0)
        {


            // Downward gravity or water: stand on the floor, jump at 2.3 with input 2 unless
            // hitabove is set, or stop.
            if (gravity == 0 || watertype != 0)
            {
                scroll = new Vector2(scroll.x, -index + 1);
                if (inputs[2] > 0 && !hitabove)
                {
                    velocity = new Vector2(velocity.x, 2.3f);
                }
                else
                {
                    velocity = new Vector2(velocity.x, 0);
                    grounded = false;
                    // Recheck with size 0, only the column under the centre. If it is open while a
                    // column was just crossed and the cells 0.75 to both sides are solid, the
                    // player is over a one-block hole, so x snaps to the column and y drops 0.02
                    // to fall in.
                    checkGrounded(0, 0, grounded, out grounded, index, out index);
                    if ((change & 4) > 0 && !grounded)
                    {
                        checkGrounded(0.75f, 0, grounded, out grounded, index, out index);
                        if (grounded)
                        {
                            grounded = false;
                            checkGrounded(-0.75f, 0, grounded, out grounded, index, out index);
                            if (grounded)
                            {
                                scroll = new Vector2(Mathf.Round(scroll.x), scroll.y - 0.02f);
                                velocity.x = 0;
                            }
                        }
                    }
                }

            }
            else if (gravity == 1)
            {
                // Upward gravity with a floor beneath: left or right input slides the player 0.02
                // per substep along the floor, but only while nothing is directly above and the
                // side cell is open.
                bool collide = false;
                scroll = new Vector2(scroll.x, -index + 1);
                velocity = new Vector2(velocity.x, 0);
                checkAbove(0, 0.499f, collide, out collide, index, out index);
                if (inputs[0] > 0)
                {
                    hitleft = false;
                    checkWall(0, 0f, false, hitleft, out hitleft, index, out index);
                    if (!hitleft && !collide)
                    {
                        scroll.x -= 0.02f;
                        scroll.y = Mathf.Round(scroll.y);
                    }
                }
                if (inputs[1] > 0)
                {
                    hitright = false;
                    checkWall(0, 0f, true, hitright, out hitright, index, out index);
                    if (!hitright && !collide)
                    {
                        scroll.x += 0.02f;
                        scroll.y = Mathf.Round(scroll.y);
                    }
                }
            }
            else
            {
                // Sideways or no gravity: input 4 with a column crossing lets the player sink
                // 0.025 into a one-block hole below, unless already on the bottom row.
                scroll = new Vector2(scroll.x, -index + 1);
                velocity = new Vector2(velocity.x, 0);
                if (inputs[4] > 0 && (change & 4) > 0)
                {
                    grounded = false;
                    checkGrounded(0, 0, grounded, out grounded, index, out index);
                    if (!grounded)
                    {
                        checkGrounded(-0.75f, 0, grounded, out grounded, index, out index);
                        if (grounded)
                        {
                            grounded = false;
                            checkGrounded(0.75f, 0, grounded, out grounded, index, out index);
                            if (grounded && scroll.y > -hw.worldHeight + 1)
                            {
                                scroll.x = Mathf.Round(scroll.x);
                                scroll.y -= 0.025f;
                            }
                        }
                    }
                }
            }

        }

        #region Downforce

        // Downward pull of -0.00125 * (vy / 2 + 5) * gravmul * dtmul, which shrinks to zero as vy
        // nears -10; at vy 0 and gravmul 1 it is -0.00625 per unit of dtmul.
        if (gravity == 0)
        {
            if (watertype == 0)
            {
                if (velocity.y > -10)
                {
                    velocity += new Vector2(0, (-0.00125f) * ((velocity.y * 0.5f) + 5) * gravmul * (dtmul));
                }
            }
            else
            {
                // In water the factor (vy / 2 - 2.5) is negative below vy 5, so the step is
                // upward: +0.00125 at vy 0, drifting toward 5.
                if (velocity.y < 5)
                {
                    velocity += new Vector2(0, (-0.0005f) * ((velocity.y * 0.5f) - 2.5f) * gravmul * (dtmul));
                }
            }
        }

        // Input 3 accelerates upward by 0.008 * (1 - vy / 3.2), which is 0.008 at rest and 0.004
        // at vy 1.6, with the result capped at 3; the water variant 0.005 * (1 - vy / 2) levels
        // off near 2.
        if (gravity > 1 || watertype != 0)
        {
            if (inputs[3] > 0)
            {
                if (velocity.y < 3)
                {
                    velocity += new Vector2(0, gravmul == 2 && gravity == 4 || watertype != 0 ? 0.005f * (1 - velocity.y / 2) : 0.008f * (1 - velocity.y / 3.2f)) * (dtmul); //Shift
                }
                else
                {
                    velocity = new Vector2(velocity.x, 3);
                }

                // A downward speed that would carry the player below the bottom row is zeroed.
                if (velocity.y < 0 && scroll.y + velocity.y * 0.01f < -hw.worldHeight + 1)
                {
                    velocity.y = 0;
                }
            }
        }
        #endregion

        // Reset only here, so the floor code above still read the previous ceiling result.
        hitabove = false;

        #region UpForce
        // The ceiling probe runs while rising, or at rest under upward gravity.
        if (velocity.y > 0 || (velocity.y == 0 && gravity == 1))
        {
            checkAbove(0, 0.499f, hitabove, out hitabove, index, out index);

        }
        // The top edge acts as a ceiling: index -1 snaps scroll.y to 1 - 1 = 0, row 0.
        if ((scroll.y + velocity.y * 0.005f > 0) || (gravity < 2 && scroll.y + velocity.y * 0.01f == 0))
        {
            hitabove = true;
            index = -1;
        }


        if (hitabove && velocity.y >= 0)
        {

            // Upward gravity or water mirrors the floor case: stay under the ceiling, jump
            // downward at -2.3 with input 2 unless grounded, or stop and slip up into a one-block
            // hole found by the 0.8 probes while crossing a column.
            if (gravity == 1 || watertype != 0)
            {
                scroll = new Vector2(scroll.x, -index - 1);
                if (inputs[2] > 0 && !grounded)
                {
                    velocity = new Vector2(velocity.x, -2.3f);
                }
                else
                {
                    velocity = new Vector2(velocity.x, 0);
                    hitabove = false;
                    checkAbove(0, 0, hitabove, out hitabove, index, out index);
                    if ((change & 4) > 0 && !hitabove)
                    {
                        checkAbove(0.8f, 0, hitabove, out hitabove, index, out index);
                        if (hitabove)
                        {
                            hitabove = false;
                            checkAbove(-0.8f, 0, hitabove, out hitabove, index, out index);
                            if (hitabove)
                            {
                                scroll = new Vector2(Mathf.Round(scroll.x), scroll.y + 0.02f);
                                velocity.x = 0;
                            }
                        }
                    }
                }
            }
            else if (gravity == 0)
            {
                // Downward gravity but a ceiling hit while rising: vy is zeroed and, unless
                // something is also below, left or right input slides the player 0.02 along the
                // ceiling.
                bool collide = false;
                scroll = new Vector2(scroll.x, -index - 1);
                velocity = new Vector2(velocity.x, 0);
                checkGrounded(0, 0.499f, collide, out collide, index, out index);
                if (inputs[0] > 0 && !collide)
                {
                    hitleft = false;
                    checkWall(0, 0f, false, hitleft, out hitleft, index, out index);
                    if (!hitleft)
                    {
                        scroll.x -= 0.02f;
                        scroll.y = Mathf.Round(scroll.y);
                    }
                }
                if (inputs[1] > 0 && !collide)
                {
                    hitright = false;
                    checkWall(0, 0f, true, hitright, out hitright, index, out index);
                    if (!hitright)
                    {
                        scroll.x += 0.02f;
                        scroll.y = Mathf.Round(scroll.y);
                    }
                }
            }
            else
            {
                // Sideways or no gravity: input 3 with a column crossing climbs 0.025 into a
                // one-block hole above, unless already at row 0.
                scroll = new Vector2(scroll.x, -index - 1);
                velocity = new Vector2(velocity.x, 0);
                if (inputs[3] > 0 && velocity.y >= 0 && (change & 4) > 0)
                {
                    hitabove = false;
                    checkAbove(0, 0f, hitabove, out hitabove, index, out index);
                    if (!hitabove)
                    {
                        checkAbove(0.8f, 0, hitabove, out hitabove, index, out index);
                        if (hitabove)
                        {
                            hitabove = false;
                            checkAbove(-0.8f, 0, hitabove, out hitabove, index, out index);
                            if (hitabove && scroll.y < 0)
                            {
                                scroll.x = Mathf.Round(scroll.x);
                                scroll.y += 0.025f;
                            }
                        }
                    }
                }
            }
        }

        // Upward pull, the mirror of the downward one, approaching vy +10.
        if (gravity == 1)
        {
            if (velocity.y < 10)
            {
                velocity += new Vector2(0, (-0.00125f) * ((velocity.y * 0.5f) - 5) * gravmul * (dtmul));
            }
        }

        // Input 4 is the downward mirror of input 3 above, capped at -3.
        if (gravity > 1 || watertype != 0)
        {
            if (inputs[4] > 0)
            {
                if (velocity.y > -3)
                {
                    velocity += new Vector2(0, gravmul == 2 && gravity == 4 || watertype != 0 ? -0.005f * (1 - -velocity.y / 2) : -0.008f * (1 - -velocity.y / 3.2f)) * (dtmul); //Shift
                }
                else
                {
                    velocity = new Vector2(velocity.x, -3);
                }

                if (velocity.y < 0 && scroll.y + velocity.y * 0.01f > 0)
                {
                    velocity.y = 0;
                }
            }
        }
        #endregion



    }

    #region Walls

    /// <summary>
    /// Horizontal counterpart of FloorAbove, run as a left-wall pass then a right-wall pass. Bits 1
    /// and 2 of change (a row crossed moving down or up) gate slipping into one-block gaps in a
    /// wall, and gravity 2 and 3 take the roles that 0 and 1 have in FloorAbove.
    /// </summary>
    void Walls(byte change)
    {

        #region Right leftwall
        long index = 0;
        hitleft = false;
        bool walltouch = false;
        // The left probe runs while moving left, or at rest when gravity pulls left or input 0 or
        // 2 is held.
        if (velocity.x < 0 || (velocity.x == 0 && (gravity == 2 || inputs[0] > 0 || inputs[2] > 0)))
        {
            checkWall(0, 0.499f, false, hitleft, out hitleft, index, out index);
        }

        // Column 0 is a hard wall: position and speed are clamped, and walltouch tells the
        // branches below not to snap to index, which may not come from a probe.
        if (scroll.x + velocity.x * 0.005f * (dtmul) <= 0)
        {
            velocity.x = 0;
            scroll.x = 0;
            walltouch = true;
            hitleft = true;
        }

        if (hitleft && velocity.x <= 0)
        {

            // Left gravity or water: rest against the wall, push off right at 2.3 with input 2
            // unless hitright is set from the previous pass, or stop and slide 0.02 into a
            // one-block gap at the centre row when a row was just crossed and the rows 0.8 above
            // and below are solid.
            if (gravity == 2 || watertype != 0)
            {
                if (!walltouch)
                {
                    scroll = new Vector2(index + 1, scroll.y);
                }
                if (inputs[2] > 0 && !hitright)
                {
                    velocity = new Vector2(2.3f, velocity.y);
                }
                else
                {
                    velocity = new Vector2(0, velocity.y);
                    hitleft = false;
                    checkWall(0, 0f, false, hitleft, out hitleft, index, out index);
                    if (((change & 1) > 0) || ((change & 2) > 0))
                    {
                        if (!hitleft)
                        {
                            checkWall(0.8f, 0, false, hitleft, out hitleft, index, out index);
                            if (hitleft)
                            {
                                hitleft = false;
                                checkWall(-0.8f, 0, false, hitleft, out hitleft, index, out index);
                                if (hitleft)
                                {
                                    velocity.y = 0;
                                    scroll = new Vector2(scroll.x - 0.02f, Mathf.Round(scroll.y));
                                }
                            }
                        }
                    }

                }
            }
            else if (gravity < 2 || gravity == 4)
            {


                // Downward, upward or no gravity: at a left wall, holding input 0 while crossing a
                // row slips the player into a one-block gap in it.
                if (!walltouch)
                {
                    velocity = new Vector2(0, velocity.y);
                    scroll = new Vector2(index + 1, scroll.y);
                    if (inputs[0] > 0)
                    {
                        if (((change & 1) > 0) || ((change & 2) > 0))
                        {
                            hitleft = false;
                            checkWall(0, 0, false, hitleft, out hitleft, index, out index);

                            if (!hitleft)
                            {
                                checkWall(0.8f, 0, false, hitleft, out hitleft, index, out index);
                                if (hitleft)
                                {
                                    hitleft = false;
                                    checkWall(-0.8f, 0, false, hitleft, out hitleft, index, out index);
                                    if (hitleft)
                                    {
                                        scroll.x -= 0.02f;
                                        scroll.y = Mathf.Round(scroll.y);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Right gravity while touching the left wall: inputs 3 and 4 move the player up or
                // down 0.02 along the wall, blocked by a cell directly above or below or by a
                // right wall found with size 0.499.
                bool collision = false;
                if (!walltouch)
                {
                    scroll = new Vector2(index + 1, scroll.y);
                }
                velocity = new Vector2(0, velocity.y);
                checkWall(0, 0.499f, true, collision, out collision, index, out index);

                if (inputs[3] > 0)
                {
                    hitabove = false;
                    checkAbove(0, 0f, hitabove, out hitabove, index, out index);
                    if (!hitabove && !collision)
                    {
                        scroll.x = Mathf.Round(scroll.x);
                        scroll.y += 0.02f;
                    }
                }
                if (inputs[4] > 0)
                {
                    grounded = false;
                    checkGrounded(0, 0, grounded, out grounded, index, out index);
                    if (!grounded && !collision)
                    {
                        scroll.x = Mathf.Round(scroll.x);
                        scroll.y -= 0.02f;
                    }
                }
            }
        }

        // Leftward pull toward vx -10, with the same formula as the downward pull.
        if (gravity == 2)
        {
            if (velocity.x > -10)
            {
                velocity += new Vector2((-0.00125f) * ((velocity.x * 0.5f) + 5) * gravmul * (dtmul), 0);
            }

        }

        // Input 0 accelerates left with the same curve and -3 cap that input 4 uses vertically.
        if (gravity < 2 || gravity == 4 || watertype != 0)
        {
            if (inputs[0] > 0)
            {
                if (velocity.x > -3)
                {
                    velocity += new Vector2(gravmul == 2 && gravity == 4 || watertype != 0 ? -0.005f * (1 - -velocity.x / 2) : -0.008f * (1 - -velocity.x / 3.2f), 0) * (dtmul); //Shift
                }
                else
                {
                    velocity = new Vector2(-3, velocity.y);
                }
            }
        }
        #endregion

        #region Right rightwall
        // The right pass mirrors the left one and resets its own flags and index.
        index = 0;
        walltouch = false;
        hitright = false;
        if (velocity.x > 0 || (velocity.x == 0 && (gravity == 3 || inputs[1] > 0 || inputs[2] > 0)))
        {
            checkWall(0, 0.499f, true, hitright, out hitright, index, out index);
        }

        // The last column, worldWidth - 1, is the right-hand hard wall.
        if (scroll.x + velocity.x * 0.005f >= hw.worldWidth - 1)
        {
            velocity.x = 0;
            scroll.x = hw.worldWidth - 1;
            walltouch = true;
            hitright = true;
        }

        if (hitright && velocity.x >= 0)
        {

            if (gravity == 3 || watertype != 0)
            {
                if (!walltouch)
                {
                    scroll = new Vector2(index - 1, scroll.y);
                }
                // hitleft here comes from the left pass of this same call.
                if (inputs[2] > 0 && !hitleft)
                {
                    velocity = new Vector2(-2.3f, velocity.y);
                }
                else
                {
                    velocity = new Vector2(0, velocity.y);
                    hitright = false;
                    checkWall(0, 0f, true, hitright, out hitright, index, out index);
                    if (((change & 1) > 0) || ((change & 2) > 0))
                    {
                        if (!hitright)
                        {
                            checkWall(0.8f, 0, true, hitright, out hitright, index, out index);
                            if (hitright)
                            {
                                hitright = false;
                                checkWall(-0.8f, 0, true, hitright, out hitright, index, out index);
                                if (hitright)
                                {
                                    velocity.y = 0;
                                    scroll = new Vector2(scroll.x + 0.02f, Mathf.Round(scroll.y));
                                }
                            }
                        }
                    }
                }
            }
            else if (gravity < 2 || gravity == 4)
            {

                if (!walltouch)
                {
                    velocity = new Vector2(0, velocity.y);
                    scroll = new Vector2(index - 1, scroll.y);
                    if (inputs[1] > 0)
                    {
                        if (((change & 1) > 0) || ((change & 2) > 0))
                        {
                            hitright = false;
                            checkWall(0, 0, true, hitright, out hitright, index, out index);

                            if (!hitright)
                            {
                                checkWall(0.8f, 0, true, hitright, out hitright, index, out index);
                                if (hitright)
                                {
                                    hitright = false;
                                    checkWall(-0.8f, 0, true, hitright, out hitright, index, out index);
                                    if (hitright)
                                    {
                                        scroll.x += 0.02f;
                                        scroll.y = Mathf.Round(scroll.y);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {

                bool collision = false;

                if (!walltouch)
                {
                    scroll = new Vector2(index - 1, scroll.y);
                }
                velocity = new Vector2(0, velocity.y);
                checkWall(0, 0.499f, false, collision, out collision, index, out index);
                if (inputs[3] > 0)
                {
                    hitabove = false;
                    checkAbove(0, 0f, hitabove, out hitabove, index, out index);
                    if (!hitabove && !collision)
                    {
                        scroll.x = Mathf.Round(scroll.x);
                        scroll.y += 0.02f;
                    }
                }
                if (inputs[4] > 0)
                {
                    grounded = false;
                    checkGrounded(0, 0, grounded, out grounded, index, out index);
                    if (!grounded && !collision)
                    {
                        scroll.x = Mathf.Round(scroll.x);
                        scroll.y -= 0.02f;
                    }
                }
            }
        }

        // Rightward pull toward vx +10.
        if (gravity == 3)
        {
            if (velocity.x < 10)
            {
                velocity += new Vector2((-0.00125f) * ((velocity.x * 0.5f) - 5) * gravmul * (dtmul), 0);
            }
        }


        if (gravity < 2 || gravity == 4 || watertype != 0)
        {
            if (inputs[1] > 0)
            {
                if (velocity.x < 3)
                {
                    velocity += new Vector2(gravmul == 2 && gravity == 4 || watertype != 0 ? 0.005f * (1 - velocity.x / 2) : 0.008f * (1 - velocity.x / 3.2f) , 0) * (dtmul); //Shift
                }
                else
                {
                    velocity = new Vector2(3, velocity.y);
                }
            }
        }
        #endregion

    }
    #endregion

    /// <summary>
    /// Solid test for the cell nearest pos. Points off the grid report false, so the world edges
    /// rely on the clamps in FloorAbove and Walls. A cell flagged in hw.update goes through
    /// hw.UpdateBlock before the test, and a block counts as solid when its transform's z scale
    /// exceeds 0.5.
    /// </summary>
    bool PosInBlock(Vector2 pos)
    {
        int x = Mathf.RoundToInt(pos.x);
        // Negating the rounded y turns scroll's negated row back into a row index.
        int y = -Mathf.RoundToInt(pos.y);
        int offset = y * hw.worldWidth + x;

        if (
            offset >= 0 && offset < hw.world.Length && // is the block within the world array?
            x >= 0 && x < hw.worldWidth && y >= 0 && y < hw.worldHeight)  // do we check against the bottom and top?
        {
            Block b = hw.blocks[offset];

            //Update cache if required
            if (hw.update[offset])
            {
                hw.UpdateBlock(offset);
            }

            if (b.transform.localScale.z > 0.5f && hw.world[offset].bid != 51)  // Liquid does not count as a solid block
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Block id of the cell nearest pos, with the same mapping as PosInBlock; anything off the grid
    /// returns 65535.
    /// </summary>
    ushort BlockAt(Vector2 pos)
    {

        int x = Mathf.RoundToInt(pos.x);
        int y = -Mathf.RoundToInt(pos.y);
        int offset = y * hw.worldWidth + x;

        if (
            offset >= 0 && offset < hw.world.Length && // is the block within the world array?
            x >= 0 && x < hw.worldWidth && y >= 0 && y < hw.worldHeight)  // do we check against the bottom and top?
        {
            return hw.world[offset].bid;

        }
        return 65535;
    }


    /// <summary>
    /// Does nothing while chat is open or without con.god; after the toggle, visibility is
    /// recomputed and gravity resets to 0.
    /// </summary>
    public void Godmode()
    {
        if (!scr.chatopen)
        {
            if (con.god)
            {
                isgod = !isgod;
                hw.updateVisibility();
                gravity = 0;
            }
        }
    }

    /// <summary>
    /// One substep: classify the move, apply the block under the centre, then either move and
    /// resolve contacts or, if stuck in a solid block, revert; it ends with friction and water
    /// drag.
    /// </summary>
    private void SimPhysics()
    {
        //Change level
        byte change = 0;
        // The bits use a 1.5-step lookahead: 1 if a row boundary will be crossed going down, 2
        // going up, 4 if a column boundary will be crossed. For example scroll.y -2.98 with vy -2
        // at dtmul 1 reaches -3.01, and floor -3 versus -4 sets bit 1.
        if (Mathf.Floor(scroll.y) != Mathf.Floor(scroll.y + velocity.y * 0.015f * (dtmul)) && velocity.y < 0)
        {
            change += 1; //If down				
        }
        if (Mathf.Floor(scroll.y) != Mathf.Floor(scroll.y + velocity.y * 0.015f * (dtmul)) && velocity.y > 0)
        {
            change += 2; //If up				
        }
        if (Mathf.Floor(scroll.x) != Mathf.Floor(scroll.x + velocity.x * 0.015f * (dtmul)))
        {
            change += 4; //If sideways				
        }
        //End
        bool gounderblock = false;

        //Position player (and add multiplayer offset)
        transform.position = new Vector3(scroll.x, scroll.y, multiplayerversion ? depthoffset : -0.7f);
        // The model is turned to 180 degrees every substep; god mode turns it to 0 further down.
        transform.GetChild(2).eulerAngles = new Vector3(0, 180, 0);

        // Shadows are switched on every substep and off again below in god mode.
        render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        transform.GetChild(1).GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        try
        {
            if (!multiplayerversion)
            {
                inspect.enabled = false;

            }
            // Same centre-cell formula as Update; an offset outside world throws into the catch
            // below.
            var position = (int)(Mathf.Floor(scroll.x + 0.5f) - Mathf.Floor(scroll.y + 0.5f) * hw.worldWidth);
            _Block b = world[position];


            // Water lasts only while the centre is on block 51.
            watertype = 0;
            // Gravity blocks: 10 sets 4, 11 and 29 set 2, 12 and 30 set 1, 13 and 31 set 3, 14 and
            // 32 set 0, with gravmul 2 for 29 to 32. Blocks 17, 18 and 34 leave gravity as it was.
            switch (b.bid)
            {
                case 10:
                    gravity = 4;
                    gravmul = 1f;
                    break;
                case 11:
                    gravity = 2;
                    gravmul = 1f;
                    break;
                case 12:
                    gravity = 1;
                    gravmul = 1f;
                    break;
                case 13:
                    gravity = 3;
                    gravmul = 1f;
                    break;
                case 14:
                    gravity = 0;
                    gravmul = 1f;
                    break;
                case 16:
                    if (!multiplayerversion)
                    {
                        // Each coin cell is collected once; the cell is flagged for a world update
                        // and updatecoins is raised.
                        if (!hw.collectedcoins[position])
                        {
                            hw.collectedcoins[position] = true;
                            transform.parent.GetComponent<AudioSource>().Play();
                            hw.updatecoins = true;
                            hw.update[position] = true;

                        }
                    }
                    gravity = 0;
                    gravmul = 1;
                    break;
                case 17:
                    break;
                case 18:
                    if (!multiplayerversion)
                    {
                        // Fires once on entering the cell, not on every substep spent on it.
                        if (oldboffset != position)
                        {
                            con.HitKey();
                            con.con.Send("\u0002", position);
                        }
                    }
                    break;
                case 29:
                    gravity = 2;
                    gravmul = 2f;
                    break;
                case 30:
                    gravity = 1;
                    gravmul = 2f;
                    break;
                case 31:
                    gravity = 3;
                    gravmul = 2f;
                    break;
                case 32:
                    gravity = 0;
                    gravmul = 2f;
                    break;
                case 34:
                    if (!multiplayerversion)
                    {
                        // Entering block 34 from another id refreshes visibility outside god mode;
                        // leaving it is handled after the switch.
                        if (oldblock != 34 && !isgod)
                        {
                            hw.updateVisibility();
                        }
                    }
                    break;
                case 35:
                    gravity = 0;
                    gravmul = 1f;

                    if (!multiplayerversion)
                    {
                        if (isgod)
                        {
                            inspect.enabled = true;
                            inspect.text = "Portal information:\r\nID: " + b.data[0] + "\r\nTarget: " + b.data[1];
                        }
                    }

                    // Teleports only on entering the portal outside god mode: findPortals is given
                    // this portal's data[1] and position, and one of the returned offsets is
                    // chosen at random.
                    if (!isgod && oldboffset != position)
                    {
                        var portals = hw.findPortals((int)b.data[1], position);
                        if (portals.Count > 0)
                        {
                            var target = portals[Random.Range(0, portals.Count)];

                            //Apply effects of being rotated
                            var offset = ((int)hw.world[target].data[2] - (int)b.data[2]);
                            if (offset < 0)
                            {
                                offset += 4;
                            }

                            switch (offset)
                            {
                                //Hardcoded quarter turns
                                case 1:
                                    // Case 1 maps (vx, vy) to (vy, -vx), so (2, 0) becomes (0,
                                    // -2); case 3 maps it to (-vy, vx), giving (0, 2); case 2
                                    // reverses it.
                                    float newx = velocity.x;
                                    velocity.x = velocity.y;
                                    velocity.y = -newx;
                                    break;
                                case 2:
                                    velocity.x *= -1f;
                                    velocity.y *= -1f;
                                    break;
                                case 3:
                                    float newy = velocity.x;
                                    velocity.x = -velocity.y;
                                    velocity.y = newy;
                                    break;
                            }

                            //Move the player there and make any required changes
                            scroll = new Vector2(target % hw.worldWidth, target / -hw.worldWidth);

                            // The target offset has just been turned into scroll: with worldWidth
                            // 50, offset 123 gives x 23 and y 123 / -50 = -2, since integer
                            // division truncates toward zero, which is row 2.
                            if (!multiplayerversion)
                            {
                                transform.parent.position = new Vector3(scroll.x, scroll.y, -10);
                                if (!hw.visibility[target])
                                {
                                    hw.updateVisibility();
                                }
                            }

                            // Recording the destination as the current cell makes oldboffset equal
                            // to it, so the arrival portal does not fire until the player leaves
                            // and re-enters.
                            position = target;

                        }
                    }

                    break;

                case 51:
                    gravity = 0;
                    gravmul = 1;
                    watertype = 1;
                    break;
                default:
                    // Any other id outside hw.nonsolidids means the centre is inside a solid
                    // block; non-solid ids reset gravity to downward.
                    if (!hw.nonsolidids.Contains(b.bid))//Hitbox
                    {
                        if (!isgod)
                        {
                            gounderblock = true;
                        }

                    }
                    else
                    {
                        gravity = 0;
                        gravmul = 1;
                    }
                    break;

            }
            // Leaving block 34 refreshes visibility, in multiplayer as well.
            if (b.bid != 34 && oldblock == 34)
            {
                hw.updateVisibility();
            }
            oldblock = b.bid;
            oldboffset = position;
        }
        catch
        {

            // Any exception in the block handling, such as an offset outside world, stops the
            // player; oldblock and oldboffset keep their previous values.
            velocity = new Vector2(0, 0);
        }

        if (isgod)
        {
            // God mode: no pull, no water, no shadows, and the object moved 1 unit toward negative
            // z.
            transform.GetChild(2).eulerAngles = new Vector3(0, 0, 0);
            transform.position -= new Vector3(0, 0, 1);
            gravity = 4;
            gravmul = 1f;
            watertype = 0;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            transform.GetChild(1).GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        else if (!gounderblock)
        {
            // A nine-point overlap test; any solid hit counts as stuck.
            gounderblock = CheckInBlock();

        }
        if (!gounderblock)
        {
            // Move first, then resolve, starting with the axis gravity pulls along: FloorAbove
            // first for gravity 0 or 1, Walls first for 2, 3 and 4.
            scroll += velocity * 0.01f * (dtmul);
            if (gravity < 2)
            {
                FloorAbove(change);
                Walls(change);
            }
            else
            {
                Walls(change);
                FloorAbove(change);
            }

            lastvalidscroll = scroll;


        }
        else
        {
            // Stuck: drop all speed and return to the position reached by the last normal step.
            velocity = new Vector2(0, 0);
            scroll = lastvalidscroll;
        }

        #region Momentumloss if no key pressed
        // Horizontal friction for gravity 0, 1 and 4 outside water when neither input 0 nor 1 is
        // held: 0.01 * dtmul per substep toward zero, snapping to 0 once within that, so vx 0.5
        // stops after 50 substeps at dtmul 1.
        if (gravity < 2 || gravity == 4)
        {

            if (watertype == 0 && inputs[0] <= 0 && inputs[1] <= 0)
            {
                if (velocity.x > 0.01f * (dtmul))
                {
                    velocity += new Vector2(-0.01f * (dtmul), 0);
                }
                else if (velocity.x < -0.01f * (dtmul))
                {
                    velocity += new Vector2(0.01f * (dtmul), 0);
                }
                else
                {
                    velocity = new Vector2(0, velocity.y);
                }
            }
        }

        // The same vertical friction for gravity 2, 3 and 4 outside water without input 3 or 4, so
        // gravity 4 brakes both axes.
        if (gravity > 1 && watertype == 0)
        {

            if (inputs[3] <= 0 && inputs[4] <= 0)
            {
                if (velocity.y > 0.01f * (dtmul))
                {
                    velocity += new Vector2(0, -0.01f * (dtmul));
                }
                else if (velocity.y < -0.01f * (dtmul))
                {
                    velocity += new Vector2(0, 0.01f * (dtmul));
                }
                else
                {
                    velocity = new Vector2(velocity.x, 0);
                }
            }
        }
        #endregion

        // Water drag keeps the sign and maps |v| to (|v| + 1)^0.995 - 1: 3 becomes about 2.972 and
        // 0 stays 0, and faster movement loses more each substep.
        int sx = velocity.x < 0 ? -1 : 1;
        int sy = velocity.y < 0 ? -1 : 1;

        if (watertype == 1)
        {
            velocity = new Vector2(
                sx * (Mathf.Pow(velocity.x * sx + 1f, 0.995f) - 1),
                sy * (Mathf.Pow(velocity.y * sy + 1f, 0.995f) - 1)
                );
        }
    }

    /// <summary>
    /// Tests a 3 by 3 grid of points spaced 0.49 apart around the centre; because each point rounds
    /// to its nearest cell, any solid cell the nearly full-block body overlaps reports true.
    /// </summary>
    public bool CheckInBlock()
    {

        if (PosInBlock(new Vector2(scroll.x, scroll.y)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x, scroll.y + 0.49f)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x, scroll.y - 0.49f)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x - 0.49f, scroll.y + 0.49f)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x - 0.49f, scroll.y - 0.49f)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x - 0.49f, scroll.y)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x + 0.49f, scroll.y - 0.49f)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x + 0.49f, scroll.y + 0.49f)))
        {
            return true;
        }
        if (PosInBlock(new Vector2(scroll.x + 0.49f, scroll.y)))
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Same nine points as CheckInBlock, comparing block ids; off-grid points read as 65535, so
    /// asking for that id matches whenever a point lies outside the world.
    /// </summary>
    public bool checkForBlockInRadius(ushort id)
    {
        if (BlockAt(new Vector2(scroll.x, scroll.y)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x, scroll.y + 0.49f)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x, scroll.y - 0.49f)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x - 0.49f, scroll.y + 0.49f)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x - 0.49f, scroll.y - 0.49f)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x - 0.49f, scroll.y)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x + 0.49f, scroll.y - 0.49f)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x + 0.49f, scroll.y + 0.49f)) == id)
        {
            return true;
        }
        if (BlockAt(new Vector2(scroll.x + 0.49f, scroll.y)) == id)
        {
            return true;
        }
        return false;
    }
}
