// The host's part, which Unity does for the game: builds the scene in code (blank placeholders for
// the art), sets the fields as the Inspector would, runs the frames and turns typed commands into input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Screen size in the units of Input.mousePosition and of the button positions; a drag starts
    /// at its centre, (640, 360).
    /// </summary>
    public const float screenWidth = 1280f, screenHeight = 720f;
    /// <summary>
    /// Frames run after each command so that tweens and coroutines can finish; at a Time.deltaTime
    /// of 1/60 s, 300 frames are 5 seconds.
    /// </summary>
    public const int settleFrames = 300;
    public const string commands = "commands: up, down, left, right, drag up|down|left|right, back, help, select, pause, quickhelp, resume, blur up|down SECONDS, load LEVEL STAGE";
    static readonly string[] directions = { "up", "down", "left", "right" };
    /// <summary>
    /// One offset per entry of directions, in the same order: "up" is index 0 and moves the mouse
    /// 60 units up, and "left" is index 2 and moves it 60 units left.
    /// </summary>
    static readonly Vector3[] drags = { new Vector3(0f, 60f, 0f), new Vector3(0f, -60f, 0f), new Vector3(-60f, 0f, 0f), new Vector3(60f, 0f, 0f) };

    public Brain brain;
    public Menu menu;
    public Stage stage;
    public Blox blox;
    public BlurControl blurControl;

    static GameObject child(GameObject parent, string name, params Type[] types)
    {
        GameObject g = new GameObject(name, types);
        g.transform.parent = parent.transform;
        return g;
    }

    /// <summary>
    /// Deactivated right after creation, so its components stay without Awake even when the root is
    /// activated later.
    /// </summary>
    static GameObject hidden(GameObject parent, string name, params Type[] types)
    {
        GameObject g = child(parent, name, types);
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// A 100 by 100 button centred on (x, y) in screen units; the pause button at (1220, 660) takes
    /// points from x 1170 to 1270 and from y 610 to 710.
    /// </summary>
    static GameObject button(GameObject parent, string name, float x, float y)
    {
        GameObject g = child(parent, name, typeof(RectTransform));
        g.transform.position = new Vector3(x, y, 0f);
        ((RectTransform)g.transform).sizeDelta = new Vector2(100f, 100f);
        g.AddComponent<Button>();
        return g;
    }

    /// <summary>
    /// Starts a new scene and builds it under a root kept inactive, then activates it, as Unity loads a scene.
    /// </summary>
    public static Host buildScene()
    {
        Engine.NewScene();
        Host h = new Host();
        GameObject root = new GameObject("Scene");
        // The root stays inactive while components are added, so Awake is held back until the root
        // is activated at the end, when every field below is already set.
        root.SetActive(false);

        h.brain = child(root, "Brain").AddComponent<Brain>();
        // Every public AudioClip field gets a clip named after the field, and every public
        // GameObject field gets an inactive prefab with a Renderer; blurPlane is a GameObject
        // field too, so it gets a prefab here that is replaced further down.
        foreach (FieldInfo f in typeof(Brain).GetFields())
        {
            if (f.FieldType == typeof(AudioClip))
                f.SetValue(h.brain, new AudioClip { name = f.Name });
            else if (f.FieldType == typeof(GameObject))
            {
                // Made outside the scene root and left inactive, so the frame loop and
                // GetComponentsInChildren skip it.
                GameObject prefab = new GameObject(f.Name);
                prefab.SetActive(false);
                prefab.AddComponent<Renderer>();
                f.SetValue(h.brain, prefab);
            }
        }
        child(h.brain.TeleportButton, "Inner").AddComponent<Renderer>();
        h.brain.music = h.brain.gameObject.AddComponent<AudioSource>();
        h.brain.xfx = h.brain.gameObject.AddComponent<AudioSource>();
        h.brain.blurPlane = hidden(root, "Blur");
        h.brain.menu = h.menu = child(root, "Menu").AddComponent<Menu>();
        h.menu.pausedPanel = hidden(h.menu.gameObject, "Paused");
        h.menu.stageCompletedPanel = hidden(h.menu.gameObject, "StageCompleted");
        h.menu.quickHelpPanel = hidden(h.menu.gameObject, "QuickHelp");
        h.brain.background = child(root, "Background").AddComponent<Background>();
        h.brain.background.animator = h.brain.background.gameObject.AddComponent<Animator>();

        h.stage = child(root, "Stage").AddComponent<Stage>();
        h.stage.brain = h.brain;
        h.stage.ground = child(h.stage.gameObject, "Ground");
        // The buttons hang under the root rather than the stage, at screen positions: close at
        // (105, 10), quick help at (1110, 660) and pause at (1220, 660).
        h.stage.closeButton = button(root, "CloseButton", 105f, 10f);
        h.stage.quickHelpButton = button(root, "QuickHelpButton", screenWidth - 170f, screenHeight - 60f);
        h.stage.pauseButton = button(root, "PauseButton", screenWidth - 60f, screenHeight - 60f);

        h.stage.blox = h.blox = child(h.stage.gameObject, "Blox").AddComponent<Blox>();
        h.blox.stage = h.stage;
        h.blox.character = child(h.blox.gameObject, "Character");
        h.blox.megaBendWarp = h.blox.character.AddComponent<MegaBendWarp>();
        // Four cubes at ±0.525 make a 2 by 2 block whose cube centres are 1.05 apart, the spacing
        // that cells divides by.
        foreach (float x in new[] { -0.525f, 0.525f })
            foreach (float y in new[] { -0.525f, 0.525f })
            {
                GameObject cube = child(h.blox.character, "Cube");
                cube.transform.localPosition = new Vector3(x, y, 0f);
                cube.AddComponent<Renderer>();
            }
        h.blox.joystick = hidden(root, "Joystick", typeof(RectTransform));
        h.blox.joystickButton = child(h.blox.joystick, "JoystickButton", typeof(RectTransform)).transform;

        child(root, "Main Camera").AddComponent<Camera>();
        GameObject plane = child(root, "BlurPlane");
        plane.AddComponent<Renderer>();
        h.blurControl = plane.AddComponent<BlurControl>();
        child(root, "Analytics").AddComponent<UnityAnalyticsIntegration>();

        // Activating the root sends Awake to each component now active in the hierarchy and skips
        // those under hidden objects; Start follows in the first frame that runs.
        root.SetActive(true);
        return h;
    }

    /// <summary>
    /// Loads and begins a level, as the menu does, and runs frames until the block takes input.
    /// </summary>
    public void load(int level, int stageNumber)
    {
        menu.selectedLevel = level;
        menu.selectedStage = stageNumber;
        // Closed so that status does not report a completed panel left open by the stage before.
        menu.stageCompletedPanel.SetActive(false);
        // Level 2 stage 3 reads levels/2-3.txt beside the program, in the format that Map.loadMap
        // reads.
        stage.loadStage(Path.Combine(AppContext.BaseDirectory, "levels", level + "-" + stageNumber + ".txt"));
        stage.begin();
        // Runs at most 600 frames, which is 10 seconds, and stops as soon as the block is
        // activated and the stage is not paused; if that never happens, it returns anyway.
        for (int i = 0; i < 600 && !(blox.activated && !stage.paused); i++)
            Engine.RunFrames(1);
    }

    /// <summary>
    /// The button is held for the given frames and released between frames, so GetButtonUp reports
    /// it during the first frame that runs next.
    /// </summary>
    static void press(string buttonName, int frames)
    {
        Input.SetButton(buttonName, true);
        Engine.RunFrames(frames);
        Input.SetButton(buttonName, false);
    }

    /// <summary>
    /// Does one typed command, then runs frames until the animations settle; false for an unknown command.
    /// </summary>
    public bool command(string line)
    {
        // Empty entries are dropped, so extra spaces do no harm, and a blank line leaves c empty,
        // which matches no case and gives false.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string c = w.Length > 0 ? w[0] : "";
        // The index in directions of the second word, or -1 when there is no second word or it is
        // not a direction.
        int d = Array.IndexOf(directions, w.Length > 1 ? w[1] : "");
        if (Array.IndexOf(directions, c) >= 0)
            press("Move " + char.ToUpper(c[0]) + c.Substring(1), 1);
        else if (c == "drag" && d >= 0)
        {
            Vector3 centre = new Vector3(screenWidth / 2f, screenHeight / 2f, 0f);
            // The mouse is pressed at the centre for one frame, moved by the offset for three
            // frames, then released; the release edge is read in the settle frames, so "drag left"
            // ends at (580, 360).
            Input.SetMouse(centre, true);
            Engine.RunFrames(1);
            Input.SetMouse(centre + drags[d], true);
            Engine.RunFrames(3);
            Input.SetMouse(centre + drags[d], false);
        }
        else if (c == "back" || c == "help" || c == "select")
            press(c == "help" ? "Quick Help" : c == "back" ? "Back" : "Select", 1);
        else if (c == "pause")
            stage.guiPause();
        else if (c == "quickhelp")
            stage.guiQuickHelp();
        else if (c == "resume")
        {
            // Hides the paused panel, then starts stage.unpause, which runs up to its first yield
            // at once.
            menu.pausedPanel.SetActive(false);
            stage.StartCoroutine(stage.unpause());
        }
        else if (c == "blur" && w.Length == 3 && (d == 0 || d == 1))
            press(d == 0 ? "Up" : "Down", (int)(float.Parse(w[2]) * 60f));
        else if (c == "load" && w.Length == 3)
        {
            stage.unloadStage();
            load(int.Parse(w[1]), int.Parse(w[2]));
        }
        else
            return false;
        Engine.RunFrames(settleFrames);
        return true;
    }

    /// <summary>
    /// The cells under the block: its cubes below y 1, in the cell formula that Blox uses.
    /// </summary>
    public List<IntVector2> cells()
    {
        // Cubes below world y 1 count as resting on a cell. Map x is world x over 1.05 and map y
        // is minus world z over 1.05, so a cube at (2.1, 0, -3.15) gives (2, 3).
        List<IntVector2> under = new List<IntVector2>();
        foreach (Transform cube in blox.character.transform)
            if (cube.position.y < 1f)
                under.Add(new IntVector2(Mathf.Round(cube.position.x / 1.05f), Mathf.Round(-cube.position.z / 1.05f)));
        // Sorted by row, then by column, so the same cells always print in the same order.
        return under.OrderBy(p => p.y).ThenBy(p => p.x).ToList();
    }

    public string status()
    {
        // The first open panel in the order paused, completed, quick help, or null when none is
        // open.
        GameObject panel = new[] { menu.pausedPanel, menu.stageCompletedPanel, menu.quickHelpPanel }.FirstOrDefault(p => p.activeSelf);
        string text = GUI.screenText ?? "";
        string under = string.Join(" ", cells().Select(p => "(" + p.x + "," + p.y + ")"));
        // Gives "hidden" when the block object is inactive and "lifted" when no cube is below y 1.
        // The last field is the last line of the screen text: the whole text when it has no line
        // break, and empty when there is no text.
        return "block " + (!blox.gameObject.activeSelf ? "hidden" : under == "" ? "lifted" : under)
            + " | paused " + (stage.paused ? "yes" : "no") + " | quick help " + (stage.quickHelpActive ? "open" : "closed")
            + " | panel " + (panel == null ? "none" : panel.name) + " | completed " + (blox.completed ? "yes" : "no")
            + " | " + text.Substring(text.LastIndexOf('\n') + 1);
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        Host host = Host.buildScene();
        // Level and stage come from the first two arguments, and each defaults to 1.
        host.load(args.Length > 0 ? int.Parse(args[0]) : 1, args.Length > 1 ? int.Parse(args[1]) : 1);
        Console.WriteLine(host.status());
        string line;
        // Reads until the end of input; a known command prints the new status, and anything else
        // prints the command list.
        while ((line = Console.ReadLine()) != null)
            Console.WriteLine(host.command(line) ? host.status() : Host.commands);
    }
}
