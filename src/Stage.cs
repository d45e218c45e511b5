/*
 * Builds, animates and tears down a playable stage: loadStage reads a Map, spawns pooled tile
 * objects for each non-empty grid cell, merges ground tiles into one mesh, and places the block
 * and camera. The stage then waits at height 20 until begin tweens it to 0 and clears paused;
 * finish and pause tween it back up and hand over to menus. Update reads Rewired player 0 and
 * routes Back and Quick Help to the pause and quick-help coroutines, while paused and
 * quickHelpActive gate all input. Bridge and glass pads are shown or hidden by moving them and
 * fading their material alpha, which isPadActive also reads as their state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Rewired.Integration.UnityUI;
using PathologicalGames;
using Rewired.UI.ControlMapper;

public class Stage : MonoBehaviour {

    /// <summary>
    /// Cached in Awake from quickHelpButton; finish and pause fade it out when it is visible.
    /// </summary>
    [HideInInspector]
    public RectTransform quickHelpRect;
    [HideInInspector]
    public RectTransform pauseRect;

    /// <summary>
    /// Supplies the tile prefabs, menus, blur, music and background used by this class.
    /// </summary>
    public Brain brain;
    public Blox blox;

    /// <summary>
    /// Replaced by loadStage and reset to an empty Map by clearStage.
    /// </summary>
    [HideInInspector]
    public Map map;
    /// <summary>
    /// Every spawned non-ground tile, keyed by grid cell.
    /// </summary>
    [HideInInspector]
    public Dictionary<IntVector2, GameObject> cubes;
    /// <summary>
    /// Individual ground tiles, held only until optimizeGrounds merges and despawns them.
    /// </summary>
    [HideInInspector]
    public List<GameObject> grounds;

    public GameObject ground;
    public GameObject levelLabel;
    public GameObject closeButton;
    public GameObject quickHelpButton;
    public GameObject pauseButton;

    /// <summary>
    /// Starts true and stays true until beginComplete or unpause finishes, so Update ignores
    /// gameplay input while the stage is tweening.
    /// </summary>
    [HideInInspector]
    public bool paused;
    /// <summary>
    /// While true, Update only listens for the buttons that close quick help.
    /// </summary>
    [HideInInspector]
    public bool quickHelpActive;

    private Player player;
    
	/// <summary>
	/// Collections and the empty map are created here, before any Start, so clearStage and
	/// loadStage can run from the first frame.
	/// </summary>
	void Awake () {
        player = ReInput.players.GetPlayer(0);

        quickHelpRect = quickHelpButton.GetComponent<RectTransform>();
        pauseRect = pauseButton.GetComponent<RectTransform>();

        paused = true;
        quickHelpActive = false;

        cubes = new Dictionary<IntVector2, GameObject>();
        grounds = new List<GameObject>();
        map = new Map();
    }

	void Start () {
	}

    void Update() {
        // Releasing Back, Select or Quick Help closes the help overlay; nothing else is read until
        // it closes.
        if(quickHelpActive) {
            if(player.GetButtonUp("Back") || player.GetButtonUp("Select") || player.GetButtonUp("Quick Help")) {
                quickHelpClose();
            }
            return;
        }
        if(paused) {
            return;
        }
    
        // Button-up events are used, so one press starts the pause coroutine once, on release.
        if(player.GetButtonUp("Back")) {
            StartCoroutine(pause());
            blox.stopTouch();
        }
        else if(player.GetButtonUp("Quick Help")) {
            StartCoroutine(quickHelp());
            blox.stopTouch();
        }
    }

    /// <summary>
    /// Order matters: clearStage empties the old tiles before the new map spawns its own, start and
    /// end pads must be in cubes before their glow is zeroed, and posBlox runs before the camera is
    /// placed relative to the block's new position.
    /// </summary>
    public void loadStage(string filename) {
        paused = true;
        clearStage();
        map = Map.loadMap(filename);
        
        //hide glowing pads
        foreach(KeyValuePair<IntVector2, int> e in map.grid) {
            if (e.Value != BloxType.Empty) {
                addBlox(e.Key, e.Value);
            }
        }
        foreach(IntVector2 xy in map.getStarts()) {
            cubes[xy].GetComponent<Renderer>().material.SetFloat("_GlowPower", 0.0f);
        }
        foreach (IntVector2 xy in map.getEnds()) {
            cubes[xy].GetComponent<Renderer>().material.SetFloat("_GlowPower", 0.0f);
        }

        // The stage starts 20 units up; begin later tweens it down to 0.
        transform.position = new Vector3(0f, 20f, 0f);

        blox.posBlox(map.getStarts());
        
        // The camera is offset from the block, e.g. a block at x 4, z -3 puts it at (-3.875, 13,
        // -24).
        Camera.main.transform.position = new Vector3(blox.transform.position.x - 7.875f, 13f, blox.transform.position.z - 21f);
        // Bridge pads start hidden and glass pads opaque, set directly without animation.
        resetStage(false);
        optimizeGrounds();
    }

    /// <summary>
    /// Reverses loadStage: tiles go back to the pool, the stage returns to the origin and the block
    /// is hidden; paused stays true until the next begin.
    /// </summary>
    public void unloadStage() {
        paused = true;
        clearStage();
        transform.position = new Vector3(0f, 0f, 0f);
        blox.hideBlox();
    }

    /// <summary>
    /// Raises the pad to y -0.25 and fades every child renderer's alpha from 0 to 1 over 0.5 s;
    /// skipped when isPadActive already reports it opaque. LeanTween.cancel first stops any running
    /// move or fade on the same object so the two don't overlap.
    /// </summary>
    public void showPad(IntVector2 xy) {
        if (isPadActive(xy)) {
            return;
        }

        LeanTween.cancel(cubes[xy]);
        LeanTween.move(cubes[xy], new Vector3(cubes[xy].transform.position.x, -0.25f, cubes[xy].transform.position.z), 0.5f).setEase(LeanTweenType.easeOutCubic).setDelay(0.01f);
        LeanTween.value(cubes[xy], delegate (float newVal) {
            Renderer[] comps = cubes[xy].GetComponentsInChildren<Renderer>();
            foreach (Renderer c in comps) {
                c.material.color = new Color(c.material.color.r, c.material.color.g, c.material.color.b, newVal);
            }
        }, 0f, 1f, 0.5f).setDelay(0.05f);
    }

    /// <summary>
    /// Drops the pad 1 unit below its current height and fades alpha from 1 to 0; the move is
    /// relative, so a pad at -0.25 ends at -1.25. Runs only when the pad reads fully opaque, so a
    /// pad in mid-fade is left as it is.
    /// </summary>
    public void hidePad(IntVector2 xy) {
        if (!isPadActive(xy)) {
            return;
        }

        LeanTween.cancel(cubes[xy]);
        LeanTween.move(cubes[xy], new Vector3(cubes[xy].transform.position.x, cubes[xy].transform.position.y - 1f, cubes[xy].transform.position.z), 0.5f).setEase(LeanTweenType.easeOutCubic).setDelay(0.01f);
        LeanTween.value(cubes[xy], delegate (float newVal) {
            Renderer[] comps = cubes[xy].GetComponentsInChildren<Renderer>();
            foreach (Renderer c in comps) {
                c.material.color = new Color(c.material.color.r, c.material.color.g, c.material.color.b, newVal);
            }
        }, 1f, 0f, 0.5f).setDelay(0.05f);
    }

    /// <summary>
    /// Only the first child renderer is checked, since the loop returns on its first pass. A pad
    /// counts as active only at alpha exactly 1, so any mid-fade value reads as inactive; a pad
    /// with no renderers also gives false.
    /// </summary>
    public bool isPadActive(IntVector2 xy) {
        Renderer[] comps = cubes[xy].GetComponentsInChildren<Renderer>();
        foreach (Renderer c in comps) {
            if (c.material.color.a == 1f) {
                return true;
            } else {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Puts interactive tiles back to their starting state: pads linked from bridge buttons are
    /// hidden, glass pads enabled and shown, and mover pads given their cell pairs. With anim false
    /// the same end state is written directly instead of tweened.
    /// </summary>
    public void resetStage(bool anim) {
        foreach(KeyValuePair<IntVector2, HashSet<IntVector2>> p in map.connections) {
            // Only connections keyed by a bridge button are reset here; connections from other
            // tile types are left alone.
            if (map.getGrid(p.Key) != BloxType.BridgeButton)
                continue;

            foreach(IntVector2 c in p.Value) {
                if(anim) {
                    hidePad(c);
                } else {
                    Renderer[] comps = cubes[c].GetComponentsInChildren<Renderer>();
                    foreach (Renderer comp in comps) {
                        comp.material.color = new Color(comp.material.color.r, comp.material.color.g, comp.material.color.b, 0f);
                    }
                    // The same relative 1-unit drop hidePad makes, e.g. a bridge pad spawned at
                    // -0.25 ends at -1.25, where showPad later raises it back to -0.25.
                    cubes[c].transform.position = new Vector3(cubes[c].transform.position.x, cubes[c].transform.position.y - 1f, cubes[c].transform.position.z);
                }
            }
        }
        foreach (KeyValuePair<IntVector2, int> t in map.grid) {
            if (t.Value == BloxType.GlassPad) {
                // Reactivates any glass pad that is inactive before it is shown.
                cubes[t.Key].SetActive(true);
                if (anim) {
                    showPad(t.Key);
                } else {
                    Renderer[] comps = cubes[t.Key].GetComponentsInChildren<Renderer>();
                    foreach (Renderer comp in comps) {
                        comp.material.color = new Color(comp.material.color.r, comp.material.color.g, comp.material.color.b, 1f);
                    }
                }
            }
        }
        // Each movers entry pairs a tile cell with a second cell, both passed on to setMove.
        foreach (KeyValuePair<IntVector2, IntVector2> m in map.movers) {
            Mover mover = cubes[m.Key].GetComponent<Mover>();
            // Only mover pads carry a Mover, so other tiles listed in movers are
            // skipped.
            if(mover != null)
                mover.setMove(m.Key, m.Value);
        }
    }

    /// <summary>
    /// Returns every cube to the Stage pool, then destroys the active rendered objects under
    /// ground; inactive children are skipped. cubes is cleared only after the loop, because
    /// removing entries while enumerating its keys would throw.
    /// </summary>
    public void clearStage() {
        foreach(IntVector2 xy in cubes.Keys) {
            cubes[xy].SetActive(false);
            PoolManager.Pools["Stage"].Despawn(cubes[xy].transform);
        }
        Renderer[] comps = ground.GetComponentsInChildren<Renderer>();
        foreach(Renderer c in comps) {
            if (!c.gameObject.activeInHierarchy)
                continue;
            c.gameObject.SetActive(false);
            Destroy(c.gameObject);
        }
        map = new Map();
        cubes.Clear();
    }

    /// <summary>
    /// Any type without its own branch, such as Star or StarTimeout, falls back to the ground pad
    /// prefab at height -0.5, yet only BloxType.GroundPad goes to grounds. Cells are 1.05 units
    /// apart and grid y maps to negative z: cell (2, 3) lands at (2.1, -0.5, -3.15). Glass and
    /// bridge pads sit higher, at -0.25.
    /// </summary>
    public void addBlox(IntVector2 xy, int t) {
        GameObject prefab = brain.GroundPad;
        float height = -0.5f;
        if (t == BloxType.StartPad) {
            prefab = brain.StartPad;
        } else if (t == BloxType.EndPad) {
            prefab = brain.EndPad;
        } else if (t == BloxType.GlassPad) {
            prefab = brain.GlassPad;
            height = -0.25f;
        } else if (t == BloxType.BridgeButton) {
            prefab = brain.BridgeButton;
        } else if (t == BloxType.BridgePad) {
            prefab = brain.BridgePad;
            height = -0.25f;
        } else if (t == BloxType.MoverButton) {
            prefab = brain.MoverButton;
        } else if (t == BloxType.MoverPad) {
            prefab = brain.MoverPad;
        } else if (t == BloxType.TeleportButton) {
            prefab = brain.TeleportButton;
        } else if (t == BloxType.TeleportPad) {
            prefab = brain.TeleportPad;
        }

        GameObject cube = PoolManager.Pools["Stage"].Spawn(prefab.transform).gameObject;
        cube.transform.position = new Vector3(xy.x * 1.05f, height, -xy.y * 1.05f);
        // Ground pads are parented under ground so optimizeGrounds can merge them; every other
        // tile goes under the stage object.
        if (t == BloxType.GroundPad) {
            cube.transform.parent = ground.transform;
        } else {
            cube.transform.parent = gameObject.transform;
        }

        // A pooled mover pad object may already carry a Mover, so one is added only when it is
        // missing.
        if (t == BloxType.MoverPad && cube.GetComponent<Mover>() == null)
            cube.AddComponent<Mover>();

        // Ground tiles are tracked only in grounds, so cubes never holds ground pads and calls like
        // cubes[xy] on ground cells would throw.
        if (t == BloxType.GroundPad)
            grounds.Add(cube);
        else
            cubes.Add(xy, cube);
    }

    /// <summary>
    /// Does nothing for cells not in cubes, such as ground pads.
    /// </summary>
    public void removeBlox(IntVector2 xy) {
        if (cubes.ContainsKey(xy)) {
            cubes[xy].SetActive(false);
            PoolManager.Pools["Stage"].Despawn(cubes[xy].transform);
            cubes.Remove(xy);
        }
    }

    /// <summary>
    /// True when any mover pad's current target equals p; entries whose object has no Mover are
    /// skipped.
    /// </summary>
    public bool moverAt(IntVector2 p) {
        foreach(KeyValuePair<IntVector2, IntVector2> m in map.movers) {
            Mover mover = cubes[m.Key].GetComponent<Mover>();
            if (mover != null && mover.target == p)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The 1 s drop from y 20 to 0 finishes before beginComplete shows the block and unpauses, so
    /// input stays blocked during the descent.
    /// </summary>
    public void begin() {
        LeanTween.move(gameObject, new Vector3(transform.position.x, 0f, transform.position.z), 1f).setEase(LeanTweenType.easeOutCubic).setOnComplete(beginComplete);
    }

    public void beginComplete() {
        blox.showBlox();
        blox.completed = false;
        paused = false;
    }

    /// <summary>
    /// Level-complete exit: blocks input, fades the quick-help button only if it is visible and the
    /// pause button always, raises the stage back to y 20 and blurs; finished runs the rest once
    /// the 1 s tween ends.
    /// </summary>
    public void finish() {
        paused = true;
        if (quickHelpButton.GetComponent<Button>().colors.normalColor.a > 0f) {
            LeanTween.alpha(quickHelpRect, 0f, 0.1f);
        }
        LeanTween.alpha(pauseButton.GetComponent<RectTransform>(), 0f, 0.1f);
        LeanTween.move(gameObject, new Vector3(transform.position.x, 20f, transform.position.z), 1f).setEase(LeanTweenType.easeInCubic).setOnComplete(finished);
        brain.blur(true);
    }

    public void finished() {
        StartCoroutine(finishComplete());
    }

    /// <summary>
    /// The background changes first; after 1 s the completed menu opens and the stage is unloaded,
    /// leaving paused true.
    /// </summary>
    public IEnumerator finishComplete() {
        brain.background.change("colors", 1f);
        yield return new WaitForSeconds(1f);
        StartCoroutine(brain.menu.goStageCompleted());
        unloadStage();
    }

    /// <summary>
    /// Same exit tween as finish but without a completion callback; the two 0.5 s waits time the
    /// background change and the paused menu against the 1 s raise. Music switches to the menu
    /// track at once.
    /// </summary>
    public IEnumerator pause() {
        paused = true;
        if (quickHelpButton.GetComponent<Button>().colors.normalColor.a > 0f) {
            LeanTween.alpha(quickHelpRect, 0f, 0.1f);
        }
        LeanTween.alpha(pauseButton.GetComponent<RectTransform>(), 0f, 0.1f);
        LeanTween.move(gameObject, new Vector3(transform.position.x, 20f, transform.position.z), 1f).setEase(LeanTweenType.easeInCubic);
        brain.blur(true);
        brain.changeMusic(brain.musicMenu);
        yield return new WaitForSeconds(0.5f);
        brain.background.change("colors", 1f);
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(brain.menu.goPaused());
    }

    /// <summary>
    /// paused is held true for the whole 1 s descent and cleared only afterwards, so input resumes
    /// once the stage has landed.
    /// </summary>
    public IEnumerator unpause() {
        paused = true;
        LeanTween.move(gameObject, new Vector3(transform.position.x, 0f, transform.position.z), 1f).setEase(LeanTweenType.easeOutCubic);
        brain.blur(false);
        yield return new WaitForSeconds(1f);
        paused = false;
    }

    /// <summary>
    /// Sets both flags so Update only watches the close buttons, opens the help menu, and slides
    /// the close button in 0.1 s later.
    /// </summary>
    public IEnumerator quickHelp() {
        paused = true;
        quickHelpActive = true;
        brain.menu.openQuickHelp();
        yield return new WaitForSeconds(0.1f);
        fadeCloseButton(closeButton, true);
        yield return new WaitForSeconds(0.2f);
    }

    /// <summary>
    /// paused is cleared only while blox.completed is false, so closing help after a finished level
    /// does not resume play.
    /// </summary>
    public void quickHelpClose() {
        quickHelpActive = false;
        if (!blox.completed) {
            paused = false;
        }
        fadeCloseButton(closeButton, false);
        brain.menu.closeQuickHelp();
    }

    /// <summary>
    /// Slides the button between x -20 (shown) and x 105 (hidden) at y 10 over 0.2 s; no alpha is
    /// changed.
    /// </summary>
    private void fadeCloseButton(GameObject obj, bool fadeIn) {
        if(fadeIn) {
            LeanTween.move(obj.GetComponent<RectTransform>(), new Vector3(-20f, 10f, 0f), 0.2f).setEase(LeanTweenType.easeOutQuad);
        } else {
            LeanTween.move(obj.GetComponent<RectTransform>(), new Vector3(105f, 10f, 0f), 0.2f).setEase(LeanTweenType.easeInQuad);
        }
    }

    /// <summary>
    /// CombineChildren is added on first use and reused afterwards. Combining runs before the
    /// despawn loop so the merged mesh is built while the individual tiles are still present.
    /// </summary>
    private void optimizeGrounds() {
        CombineChildren combine = ground.GetComponent<CombineChildren>();
        if (combine == null)
            ground.AddComponent<CombineChildren>().combine();
        else
            combine.combine();

        foreach (GameObject c in grounds) {
            PoolManager.Pools["Stage"].Despawn(c.transform);
        }
        grounds.Clear();
    }

    /// <summary>
    /// Entry point for the on-screen pause button, with the same paused and quick-help guard as
    /// Update, so extra clicks cannot start overlapping pause coroutines.
    /// </summary>
    public void guiPause() {
        if (paused || quickHelpActive) {
            return;
        }
        StartCoroutine(pause());
        blox.stopTouch();
    }

    /// <summary>
    /// On-screen counterpart of the Quick Help button, guarded the same way.
    /// </summary>
    public void guiQuickHelp() {
        if (paused || quickHelpActive) {
            return;
        }
        StartCoroutine(quickHelp());
        blox.stopTouch();
    }
}
