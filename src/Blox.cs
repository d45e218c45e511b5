/*
 * Drives a block made of child cubes that rolls across a tile grid. Update reads a virtual touch
 * joystick and Rewired input, picks a pivot on the block's lower edge, and rolls the block 90
 * degrees over several frames with a bend effect. When the roll ends it checks the tiles under the
 * landed cubes. A bad tile calls resetBlox, covering the end tiles calls finishBlox, and bridge,
 * teleport and mover buttons change the stage. Moves are only accepted while activated is true;
 * intro, reset, teleport and finish animations clear it, and tween callbacks set it again.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class Blox : MonoBehaviour
{
    /// <summary>
    /// Supplies the map, the tile GameObjects keyed by grid cell, the pause flag, the UI rects and
    /// sound playback. Every method here reads or changes it.
    /// </summary>
    public Stage stage;
    public GameObject character;
    /// <summary>
    /// Its dir and angle are set before and during each roll to bend the mesh, and angle is back to
    /// zero when the roll ends.
    /// </summary>
    public MegaBendWarp megaBendWarp;

    /// <summary>
    /// Gates movement in Update. It stays false until the entrance tweens finish, and reset,
    /// teleport and finish clear it.
    /// </summary>
    [HideInInspector]
    public bool activated;

    /// <summary>
    /// Set only by finishBlox and never cleared in this class.
    /// </summary>
    [HideInInspector]
    public bool completed;

    /// <summary>
    /// World-space pivot for the current roll: the bottom edge of the block's bounds on the side it
    /// rolls toward, pushed 0.025 outward and down.
    /// </summary>
    private Vector3 rotationPoint;
    /// <summary>
    /// Degrees rolled so far in the current move; it runs from 0 to exactly 90.
    /// </summary>
    private float totalRotation;
    /// <summary>
    /// Roll speed in degrees per second. At 60 fps a frame adds about 3.3 degrees, so a 90-degree
    /// roll takes about 0.45 s.
    /// </summary>
    private float moveSpeed = 200f;
    private bool moving;
    private bool blocked;
    /// <summary>
    /// Used as the RotateAround axis, not as the travel direction. Axis +x rolls the block toward
    /// world +z, -x toward -z, -z toward +x and +z toward -x.
    /// </summary>
    private Vector3 moveDirection;
    /// <summary>
    /// Peak bend of plus or minus 12, reached halfway through a roll. Its sign is chosen per
    /// direction and state.
    /// </summary>
    private float bendAngle;

    /// <summary>
    /// Holds a BloxState constant. posBlox sets it from the tile layout, and each roll updates it
    /// before rotating.
    /// </summary>
    private int characterState;
    // 0 - horizontal
    // 1 - vertical
    // 2 - flat

    private List<IntVector2> glass;

    /// <summary>
    /// Filled once in Awake from the character's child renderers. Glow, dissolve and bounds all
    /// work over this list.
    /// </summary>
    private List<Renderer> bloxRenderers = new List<Renderer>();
    private Transform bloxTransform;

    /// <summary>
    /// On-screen joystick placed at the touch point. joystickButton is the knob that follows the
    /// drag.
    /// </summary>
    public GameObject joystick;
    public Transform joystickButton;

    /// <summary>
    /// Virtual joystick state: touchPosition is where the press began, and slide is the direction
    /// read from the drag, or None inside the dead zone.
    /// </summary>
    private Slide slide = Slide.None;
    private bool touch = false;
    private Vector2 touchPosition = Vector2.zero;

    private Player player;

    /// <summary>
    /// Caches the renderers and starts inactive. The block only takes input after showBlox's tweens
    /// finish.
    /// </summary>
    private void Awake()
    {
        player = ReInput.players.GetPlayer(0);

        foreach (Renderer renderer in character.GetComponentsInChildren<Renderer>())
        {
            bloxRenderers.Add(renderer);
        }
        bloxTransform = transform;
        activated = false;
        moving = false;
        completed = false;
        glass = new List<IntVector2>();
    }

    private void Start()
    {
    }

    /// <summary>
    /// Picks the dominant axis of a screen-space drag, with ties going to the vertical axis.
    /// Example: (30, -10) gives Right, and (10, -10) gives Down.
    /// </summary>
    private Slide slideDirection(Vector3 direction)
    {
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            if (direction.x > 0)
            {
                return Slide.Right;
            }
            else
            {
                return Slide.Left;
            }
        }
        else
        {
            if (direction.y > 0)
            {
                return Slide.Up;
            }
            else
            {
                return Slide.Down;
            }
        }
    }

    /// <summary>
    /// Called on mouse release and by finishBlox. It hides the joystick and clears any pending
    /// slide.
    /// </summary>
    public void stopTouch()
    {
        touch = false;
        slide = Slide.None;
        joystick.SetActive(false);
    }

    private void Update()
    {
        // Release is handled before the pause check, so lifting the finger hides the joystick even
        // while paused.
        if (Input.GetMouseButtonUp(0) && touch)
        {
            stopTouch();
        }

        if (!stage.paused)
        {
            // A press starts the joystick unless it lands on the pause or quick-help rect. The
            // null camera is the form RectTransformUtility uses for screen-space overlay canvases.
            if (Input.GetMouseButtonDown(0) &&
                !RectTransformUtility.RectangleContainsScreenPoint(stage.pauseRect, Input.mousePosition, null) &&
                !RectTransformUtility.RectangleContainsScreenPoint(stage.quickHelpRect, Input.mousePosition, null))
            {
                touchPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                touch = true;
                joystickButton.localPosition = new Vector3(0f, 0f, 0f);
                joystick.transform.position = Input.mousePosition;
                joystick.SetActive(true);
            }

            if (touch)
            {
                Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                float distance = Vector2.Distance(touchPosition, position);
                // The knob follows the drag but stays within 35 units of the start, and a
                // direction only counts past 25. Example: a 20-unit drag keeps slide at None,
                // while a 60-unit drag to the right moves the knob 35 units and sets Right.
                Vector3 direction = Vector3.ClampMagnitude(position - touchPosition, 35f);
                joystickButton.localPosition = direction;
                if (distance > 25f)
                {
                    slide = slideDirection(direction);
                }
                else
                {
                    slide = Slide.None;
                }
            }
        }

        // Before activation only the camera follows. While paused nothing below runs, the camera
        // included.
        if (!activated)
        {
            if (!stage.paused)
            {
                updateCamera();
            }
            return;
        }

        if (stage.paused)
        {
            return;
        }

        // A new roll can only start once the previous one has fully finished.
        if (!moving)
        {
            bool setMove = false;

            // Slide up picks axis +x, which rolls the block toward world +z, away from the camera.
            // Slide right picks axis -z, which rolls it toward +x.
            if (touch && slide != Slide.None)
            {
                if (slide == Slide.Up)
                {
                    moveDirection = new Vector3(1, 0, 0);
                    setMove = true;
                }
                else if (slide == Slide.Down)
                {
                    moveDirection = new Vector3(-1, 0, 0);
                    setMove = true;
                }
                else if (slide == Slide.Right)
                {
                    moveDirection = new Vector3(0, 0, -1);
                    setMove = true;
                }
                else if (slide == Slide.Left)
                {
                    moveDirection = new Vector3(0, 0, 1);
                    setMove = true;
                }
            }

            // Buttons and analogue sticks past 0.8 are read after the touch slide, so they
            // override it in the same frame. Only the first matching direction in this chain is
            // used.
            if (player.GetButton("Move Up") || player.GetAxis("Move Vertical") > 0.8f)
            {
                moveDirection = new Vector3(1, 0, 0);
                setMove = true;
            }
            else if (player.GetButton("Move Down") || player.GetAxis("Move Vertical") < -0.8f)
            {
                moveDirection = new Vector3(-1, 0, 0);
                setMove = true;
            }
            else if (player.GetButton("Move Right") || player.GetAxis("Move Horizontal") > 0.8f)
            {
                moveDirection = new Vector3(0, 0, -1);
                setMove = true;
            }
            else if (player.GetButton("Move Left") || player.GetAxis("Move Horizontal") < -0.8f)
            {
                moveDirection = new Vector3(0, 0, 1);
                setMove = true;
            }
            
            if (setMove)
            {
                // Bounds are taken before the rotation below is snapped, so the pivot comes from
                // the pose left by the previous roll.
                Bounds bounds = getCharacterBounds();

                // Each branch snaps localRotation to a fixed orientation for the current state,
                // then sets the bend axis and sign. Rolling about x swaps Horizontal and Flat and
                // keeps Vertical.
                if (moveDirection == new Vector3(1, 0, 0))
                {
                    rotationPoint = new Vector3(bounds.center.x, bounds.min.y - 0.025f, bounds.max.z + 0.025f);

                    if (characterState == BloxState.Horizontal)
                    {
                        characterState = BloxState.Flat;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = -12f;
                    }
                    else if (characterState == BloxState.Vertical)
                    {
                        characterState = BloxState.Vertical;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
                        megaBendWarp.dir = 0f;
                        bendAngle = 12f;
                    }
                    else if (characterState == BloxState.Flat)
                    {
                        characterState = BloxState.Horizontal;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(-90f, 0f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = -12f;
                    }
                }
                else if (moveDirection == new Vector3(-1, 0, 0))
                {
                    // Mirror of the +x case, with the pivot on the min-z edge and opposite bend
                    // signs for Horizontal and Vertical.
                    rotationPoint = new Vector3(bounds.center.x, bounds.min.y - 0.025f, bounds.min.z - 0.025f);

                    if (characterState == BloxState.Horizontal)
                    {
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                        characterState = BloxState.Flat;
                        megaBendWarp.dir = 90f;
                        bendAngle = 12f;
                    }
                    else if (characterState == BloxState.Vertical)
                    {
                        characterState = BloxState.Vertical;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
                        megaBendWarp.dir = 0f;
                        bendAngle = -12f;
                    }
                    else if (characterState == BloxState.Flat)
                    {
                        characterState = BloxState.Horizontal;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = 12f;
                    }
                }
                else if (moveDirection == new Vector3(0, 0, -1))
                {
                    // Rolling about z keeps Horizontal and swaps Vertical and Flat, with the pivot
                    // on the max-x edge.
                    rotationPoint = new Vector3(bounds.max.x + 0.025f, bounds.min.y - 0.025f, bounds.center.z);

                    if (characterState == BloxState.Horizontal)
                    {
                        characterState = BloxState.Horizontal;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                        megaBendWarp.dir = 0f;
                        bendAngle = 12f;
                    }
                    else if (characterState == BloxState.Vertical)
                    {
                        characterState = BloxState.Flat;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = 12f;
                    }
                    else if (characterState == BloxState.Flat)
                    {
                        characterState = BloxState.Vertical;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(90f, -90f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = 12f;
                    }
                }
                else if (moveDirection == new Vector3(0, 0, 1))
                {
                    // Mirror of the -z case, with the pivot on the min-x edge.
                    rotationPoint = new Vector3(bounds.min.x - 0.025f, bounds.min.y - 0.025f, bounds.center.z);

                    if (characterState == BloxState.Horizontal)
                    {
                        characterState = BloxState.Horizontal;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                        megaBendWarp.dir = 0f;
                        bendAngle = -12f;
                    }
                    else if (characterState == BloxState.Vertical)
                    {
                        characterState = BloxState.Flat;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = -12f;
                    }
                    else if (characterState == BloxState.Flat)
                    {
                        characterState = BloxState.Vertical;
                        bloxTransform.localRotation = Quaternion.Euler(new Vector3(90f, 90f, 0f));
                        megaBendWarp.dir = 90f;
                        bendAngle = 12f;
                    }
                }

                // Starting a roll resets the angle counter, breaks any glass the block is leaving
                // and plays the move sound.
                totalRotation = 0f;
                moving = true;
                if (glass.Count > 0)
                {
                    stage.brain.playXFX(stage.brain.xfxGlass);
                    foreach (IntVector2 pos in glass)
                    {
                        stage.hidePad(pos);
                    }
                    glass.Clear();
                }
                stage.brain.playXFX(stage.brain.xfxBlox1);
            }
        }

        if (moving)
        {
            float rotateAmount = Time.deltaTime * moveSpeed;
            // The last step is trimmed so the roll stops at exactly 90 degrees. Example: at 88
            // degrees, a 3.3-degree step becomes 2.
            if (totalRotation + rotateAmount > 90f)
            {
                rotateAmount = 90f - totalRotation;
            }
            bloxTransform.RotateAround(rotationPoint, moveDirection, rotateAmount);
            totalRotation += rotateAmount;

            // The bend rises linearly to bendAngle at 45 degrees and falls back to 0 at 90. With
            // bendAngle 12, both 22.5 and 67.5 degrees give 6.
            if (totalRotation <= 45f)
            {
                megaBendWarp.angle = totalRotation / 45f * bendAngle;
            }
            else if (totalRotation > 45f)
            {
                megaBendWarp.angle = bendAngle - ((totalRotation - 45f) / 45f) * bendAngle;
            }

            if (totalRotation >= 90f)
            {
                moving = false;
            }

            if (!moving)
            {
                int ends = 0;
                bool blocked = false;
                foreach (Transform child in character.transform)
                {
                    if (child.position.y < 1f)
                    {
                        // Children below height 1 are the cubes resting on the floor. Dividing
                        // world position by the 1.05 tile spacing and rounding gives the grid
                        // cell, with world -z as grid y. Example: a cube at (3.15, 0.5, -5.25)
                        // lands on cell (3, 5).
                        IntVector2 pos = new IntVector2(Mathf.Round(child.position.x / 1.05f), Mathf.Round(-child.position.z / 1.05f));
                        int grid = stage.map.getGrid(pos);
                        bool moverAt = stage.moverAt(pos);
                        // One bad cell ends the scan. Bad cells are empty with no mover, an
                        // inactive glass or bridge pad, or a mover pad with no mover present.
                        if (grid == BloxType.Empty && moverAt == false)
                        {
                            blocked = true;
                            break;
                        }
                        else if (grid == BloxType.GlassPad)
                        {
                            if (!stage.isPadActive(pos))
                            {
                                blocked = true;
                                break;
                            }
                            else
                            {
                                // The glass stays until the next roll starts.
                                glass.Add(pos);
                            }
                        }
                        else if (grid == BloxType.BridgePad)
                        {
                            if (!stage.isPadActive(pos))
                            {
                                blocked = true;
                                break;
                            }
                        }
                        else if (grid == BloxType.MoverPad)
                        {
                            if (moverAt == false)
                            {
                                blocked = true;
                                break;
                            }
                        }
                        else if (stage.map.getEnds().Contains(pos))
                        {
                            ends++;
                        }
                    }
                }

                if (blocked)
                {
                    resetBlox();
                }
                else
                {
                    // Finishing needs the landed end count to equal the map's end count: 4 when
                    // lying flat and 2 in either upright pose.
                    if ((characterState == BloxState.Flat && ends == 4 && stage.map.getEnds().Count == 4) || (characterState != BloxState.Flat && ends == 2 && stage.map.getEnds().Count == 2))
                    {
                        finishBlox();
                    }
                    else
                    {
                        // Buttons act only when the move neither failed nor finished.
                        foreach (Transform child in character.transform)
                        {
                            if (child.position.y < 1f)
                            {
                                IntVector2 pos = new IntVector2(Mathf.Round(child.position.x / 1.05f), Mathf.Round(-child.position.z / 1.05f));
                                int grid = stage.map.getGrid(pos);
                                if (grid == BloxType.BridgeButton)
                                {
                                    // Each connected pad is toggled, so landing on the same button
                                    // again restores the previous layout.
                                    if (stage.map.connections.ContainsKey(pos))
                                    {
                                        stage.brain.playXFX(stage.brain.xfxBridge);
                                        foreach (IntVector2 bridgePos in stage.map.connections[pos])
                                        {
                                            if (stage.isPadActive(bridgePos))
                                            {
                                                stage.hidePad(bridgePos);
                                            }
                                            else
                                            {
                                                stage.showPad(bridgePos);
                                            }
                                        }
                                    }
                                }
                                else if (grid == BloxType.TeleportButton)
                                {
                                    if (stage.map.connections.ContainsKey(pos))
                                    {
                                        // teleport clears activated and moves the block later. The
                                        // break stops buttons under the remaining cubes from
                                        // acting on this landing.
                                        teleport(pos);
                                        break;
                                    }
                                }
                                else if (grid == BloxType.MoverButton)
                                {
                                    stage.brain.playXFX(stage.brain.xfxMovers);
                                    // Every connected cube that has a Mover component is told to
                                    // move, and cells without one are skipped.
                                    foreach (IntVector2 moverPosition in stage.map.connections[pos])
                                    {
                                        Mover mover = stage.cubes[moverPosition].GetComponent<Mover>();
                                        if (mover != null)
                                        {
                                            mover.move();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Runs every active frame, so the camera keeps following during a roll.
        updateCamera();
    }

    private void updateCamera()
    {
        // Eases the camera toward a fixed offset from the block. The lerp factor deltaTime*5
        // closes about 8% of the gap per frame at 60 fps, so the camera trails the roll.
        Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, new Vector3(transform.position.x - 7.875f, 13, transform.position.z - 21f), Time.deltaTime * 5f);
    }

    // Combines all renderer bounds together
    private Bounds getCharacterBounds()
    {
        // Starting from a zero-size box at the transform position means the result also contains
        // that position, not just the renderers.
        Bounds bounds = new Bounds(bloxTransform.position, Vector3.zero);
        foreach (Renderer bloxRenderer in bloxRenderers)
        {
            bounds.Encapsulate(bloxRenderer.bounds);
        }
        return bounds;
    }

    /// <summary>
    /// Places the block over a set of grid cells. The centre of their bounding box sets x and z,
    /// and the cell count chooses the pose. Example: {(3,5),(4,5)} has equal y, so the block is
    /// Horizontal at (3.675, 1.025, -5.25). Four cells give Flat at height 0.5.
    /// </summary>
    public void posBlox(HashSet<IntVector2> p)
    {
        int minX = 100000;
        int maxX = -100000;
        int minY = 100000;
        int maxY = -100000;
        foreach (IntVector2 pos in p)
        {
            minX = Mathf.Min(pos.x, minX);
            maxX = Mathf.Max(pos.x, maxX);
            minY = Mathf.Min(pos.y, minY);
            maxY = Mathf.Max(pos.y, maxY);
        }
        float avgX = (minX + maxX) / 2f;
        float avgY = (minY + maxY) / 2f;

        if (p.Count == 4)
        {
            characterState = BloxState.Flat;
            transform.localRotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
            transform.localPosition = new Vector3(avgX * 1.05f, 0.5f, -avgY * 1.05f);
        }
        else
        {
            if (minY == maxY)
            {
                characterState = BloxState.Horizontal;
                transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            }
            else
            {
                characterState = BloxState.Vertical;
                transform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
            }
            transform.localPosition = new Vector3(avgX * 1.05f, 1.025f, -avgY * 1.05f);
        }
    }




    /// <summary>
    /// Starts each attempt: places the block on the start tiles, flashes them, and fades the cubes
    /// in bottom to top with rising sounds, then fades the glow out. With four cubes the fades
    /// start at 0, 0.2, 0.4 and 0.6 s and the glow tween at 1.05 s, so activated turns true at
    /// about 1.45 s.
    /// </summary>
    public void showBlox()
    {
        posBlox(stage.map.getStarts());
        moving = false;
        gameObject.SetActive(true);
        foreach (Renderer bloxRenderer in bloxRenderers)
        {
            // Materials start at full glow and transparency 1 before each cube's own fade tween
            // takes over.
            bloxRenderer.material.SetFloat("_GlowPower", 0.8f);
            bloxRenderer.material.SetFloat("_Transparent", 1f);
        }

        // Flash start glows
        foreach (IntVector2 pos in stage.map.getStarts())
        {
            GameObject tile = stage.cubes[pos];
            // Each start tile glows up in 0.1 s, then fades back over 0.5 s after a 0.8 s delay.
            LeanTween.value(tile, delegate (float newVal)
            {
                tile.GetComponent<Renderer>().material.SetFloat("_GlowPower", newVal);
            }, 0f, 1f, 0.1f);
            LeanTween.value(tile, delegate (float newVal)
            {
                tile.GetComponent<Renderer>().material.SetFloat("_GlowPower", newVal);
            }, 1f, 0f, 0.5f).setDelay(0.8f);
        }

        Renderer[] bloxRenders = character.GetComponentsInChildren<Renderer>();
        // Bottom-first order makes the block appear to build upward.
        System.Array.Sort(bloxRenders, SortBloxIn);

        float delay = 0f;
        int i = 1;
        foreach (Renderer r in bloxRenders)
        {
            fadeBlox(r.gameObject, delay, true, 0.25f);
            // The counter picks one of four sounds, so a fifth or later cube plays none.
            StartCoroutine(fadeBloxSound(i, delay + 0.1f));
            i++;
            delay += 0.2f;
        }
        delay += 0.25f;

        LeanTween.value(character, UpdateBloxGlow, 0.8f, 0f, 0.4f).setOnComplete(showBloxCompleted).setDelay(delay);
    }

    /// <summary>
    /// Orders by ascending world height for fade-ins. SortBloxOut below is the reverse, top first,
    /// for fade-outs.
    /// </summary>
    static int SortBloxIn(Renderer a, Renderer b)
    {
        if (a.transform.position.y < b.transform.position.y)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    static int SortBloxOut(Renderer a, Renderer b)
    {
        if (a.transform.position.y > b.transform.position.y)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Waits d seconds, then plays the sound for step i; any i outside 1 to 4 plays nothing.
    /// Fade-ins count up from 1 and fade-outs count down from 4.
    /// </summary>
    public IEnumerator fadeBloxSound(int i, float d)
    {
        yield return new WaitForSeconds(d);
        switch (i)
        {
            case 1:
                stage.brain.playXFX(stage.brain.xfxBlox1);
                break;
            case 2:
                stage.brain.playXFX(stage.brain.xfxBlox2);
                break;
            case 3:
                stage.brain.playXFX(stage.brain.xfxBlox3);
                break;
            case 4:
                stage.brain.playXFX(stage.brain.xfxBlox4);
                break;
        }
    }

    /// <summary>
    /// After delay seconds, tweens the _Transparent shader value over time seconds: 0.6 to 0 when
    /// fading in, 0 to 0.6 when fading out.
    /// </summary>
    public void fadeBlox(GameObject g, float delay, bool fadeIn, float time)
    {
        LeanTween.value(g, delegate (float newVal)
        {
            g.GetComponent<Renderer>().material.SetFloat("_Transparent", newVal);
        }, fadeIn ? 0.6f : 0f, fadeIn ? 0f : 0.6f, time).setDelay(delay);
    }

    /// <summary>
    /// Tween callback that lets Update accept moves again.
    /// </summary>
    public void showBloxCompleted()
    {
        activated = true;
    }

    private void UpdateBloxGlow(float glow)
    {
        foreach (Renderer bloxRenderer in bloxRenderers)
        {
            bloxRenderer.material.SetFloat("_GlowPower", glow);
        }
    }

    /// <summary>
    /// Writes back the dissolve values resetBlox starts from, then disables the object, which also
    /// stops Update. showBlox is needed to bring it back.
    /// </summary>
    public void hideBlox()
    {
        foreach (Renderer renderer in bloxRenderers)
        {
            renderer.material.SetFloat("_DissolveEmissionThickness", -0.05f);
            renderer.material.SetFloat("_DissolvePower", 0.65f);
        }
        gameObject.SetActive(false);
        activated = false;
    }

    /// <summary>
    /// Stops input and touch and pauses the stage, so Update skips movement. It then closes quick
    /// help, switches to menu music, flashes the end tiles, glows the block and fades its cubes out
    /// top first. With four cubes the fades start at 0.6, 0.85, 1.1 and 1.35 s, and
    /// finishBloxCompleted runs at 1.85 s.
    /// </summary>
    public void finishBlox()
    {
        completed = true;
        activated = false;
        moving = false;
        stage.paused = true;
        stopTouch();
        if (stage.quickHelpActive)
        {
            stage.quickHelpActive = false;
            stage.quickHelpClose();
        }
        stage.brain.changeMusic(stage.brain.musicMenu);

        foreach (IntVector2 pos in stage.map.getEnds())
        {
            GameObject tile = stage.cubes[pos];
            LeanTween.value(tile, delegate (float newVal)
            {
                tile.GetComponent<Renderer>().material.SetFloat("_GlowPower", newVal);
            }, 0f, 1f, 0.1f);
            LeanTween.value(tile, delegate (float newVal)
            {
                tile.GetComponent<Renderer>().material.SetFloat("_GlowPower", newVal);
            }, 1f, 0f, 0.5f).setDelay(1.8f);
        }

        LeanTween.value(character, UpdateBloxGlow, 0f, 0.8f, 0.5f).setOnComplete(showBloxCompleted).setDelay(0.1f);

        Renderer[] bloxRenders = character.GetComponentsInChildren<Renderer>();
        System.Array.Sort(bloxRenders, SortBloxOut);

        float delay = 0.6f;
        int i = 4;
        foreach (Renderer r in bloxRenders)
        {
            fadeBlox(r.gameObject, delay, false, 0.25f);
            StartCoroutine(fadeBloxSound(i, delay + 0.1f));
            i--;
            delay += 0.25f;
        }
        delay += 0.25f;
        // Invoke finds the method by its string name, so renaming finishBloxCompleted breaks this
        // call without a compile error.
        Invoke("finishBloxCompleted", delay);
    }

    public void finishBloxCompleted()
    {
        // Passes the menu's selected level and stage to setLevelSetting, then ends the stage.
        stage.brain.setLevelSetting(stage.brain.menu.selectedLevel, stage.brain.menu.selectedStage);
        stage.finish();
    }

    /// <summary>
    /// Handles a failed landing: stops input, drops pending glass, resets the stage and plays the
    /// lose sound. It then lifts the block 2 units over 0.8 s while dissolving it from 0.65 to 0.2
    /// over 1 s, after which resetBloxFinished runs.
    /// </summary>
    public void resetBlox()
    {
        activated = false;
        glass.Clear();
        stage.resetStage(true);
        stage.brain.playXFX(stage.brain.xfxLose);

        foreach (Renderer bloxRenderer in bloxRenderers)
        {
            bloxRenderer.material.SetFloat("_DissolveEmissionThickness", -0.05f);
            bloxRenderer.material.SetFloat("_DissolvePower", 0.65f);
            // A random texture offset gives each dissolve a different pattern.
            bloxRenderer.material.SetTextureOffset("_DissolveTex", new Vector2(Random.Range(1f, 10f), Random.Range(1f, 10f)));
        }

        LeanTween.move(gameObject, new Vector3(bloxTransform.position.x, bloxTransform.position.y + 2f, bloxTransform.position.z), 0.8f).setEase(LeanTweenType.easeOutCubic);
        LeanTween.value(character, UpdateBloxDissolve, 0.65f, 0.2f, 1f).setOnComplete(showBloxCompleted).setOnComplete(resetBloxFinished).setEase(LeanTweenType.easeOutCubic).setDelay(0.01f);
    }

    private void UpdateBloxDissolve(float dissolve)
    {
        foreach (Renderer bloxRenderer in bloxRenderers)
        {
            bloxRenderer.material.SetFloat("_DissolvePower", dissolve);
        }
    }

    /// <summary>
    /// hideBlox restores the dissolve values, then showBlox replays the entrance on the start
    /// tiles.
    /// </summary>
    public void resetBloxFinished()
    {
        hideBlox();
        showBlox();
    }

    /// <summary>
    /// Moves the block to the cells connected to button tp in two stages. This part blocks input,
    /// tints the destination tiles, glows the block and fades its cubes out top first.
    /// teleportInitialCompleted continues after the fade delay, which is 1.05 s with four cubes.
    /// </summary>
    public void teleport(IntVector2 tp)
    {
        activated = false;
        foreach (IntVector2 pos in stage.map.connections[tp])
        {
            LeanTween.color(stage.cubes[pos], new Color(255f / 255f, 243f / 255f, 0f / 255f), 0.25f);
        }

        LeanTween.value(character, UpdateBloxGlow, 0f, 0.8f, 0.2f);

        Renderer[] bloxRenders = character.GetComponentsInChildren<Renderer>();
        System.Array.Sort(bloxRenders, SortBloxOut);

        float delay = 0f;
        int i = 4;
        foreach (Renderer r in bloxRenders)
        {
            fadeBlox(r.gameObject, delay, false, 0.25f);
            StartCoroutine(fadeBloxSound(i, delay + 0.1f));
            i--;
            delay += 0.2f;
        }
        delay += 0.25f;

        StartCoroutine(teleportInitialCompleted(tp, delay));

        // Parts of the teleporter tile, but not the tile itself, are snapped to height 0.43 and
        // then raised to 0.56 once the fade-out delay has passed.
        Renderer[] teleporterRenderers = stage.cubes[tp].GetComponentsInChildren<Renderer>();
        foreach (Renderer r in teleporterRenderers)
        {
            GameObject g = r.gameObject;
            if (g == stage.cubes[tp])
            {
                continue;
            }
            g.transform.localPosition = new Vector3(0, 0.43f, 0);
            LeanTween.moveLocal(g, new Vector3(0, 0.56f, 0), 0.5f).setDelay(delay);
        }
    }

    /// <summary>
    /// After wait seconds, places the block on the destination cells with posBlox, fades the cubes
    /// in bottom first, fades the glow out and restores the tile tint. When the glow tween ends,
    /// teleportCompleted reactivates input.
    /// </summary>
    public IEnumerator teleportInitialCompleted(IntVector2 tp, float wait)
    {
        yield return new WaitForSeconds(wait);

        posBlox(stage.map.connections[tp]);

        Renderer[] bloxRenders = character.GetComponentsInChildren<Renderer>();
        System.Array.Sort(bloxRenders, SortBloxIn);

        float delay = 0f;
        int i = 1;
        foreach (Renderer r in bloxRenders)
        {
            fadeBlox(r.gameObject, delay, true, 0.25f);
            StartCoroutine(fadeBloxSound(i, delay + 0.1f));
            i++;
            delay += 0.2f;
        }
        delay += 0.25f;

        LeanTween.value(character, UpdateBloxGlow, 0.8f, 0f, 0.4f).setOnComplete(teleportCompleted).setDelay(delay);

        foreach (IntVector2 pos in stage.map.connections[tp])
        {
            LeanTween.color(stage.cubes[pos], new Color(240f / 255f, 240f / 255f, 240f / 255f), 0.25f).setDelay(delay);
        }
    }

    public void teleportCompleted()
    {
        activated = true;
    }

    /// <summary>
    /// Directions read from the virtual joystick. None means there is no press, or the drag is
    /// within the dead zone.
    /// </summary>
    public enum Slide
    {
        None,
        Up,
        Down,
        Right,
        Left
    }
}
