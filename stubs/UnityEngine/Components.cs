// Stand-in for Unity's rendering, audio, animation, input, GUI, UI, PlayerPrefs and Analytics
// (UnityEngine), not Unity itself: plain components that keep what the game sets, with only what it calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Material
    {
        public Color color = Color.white;
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            floats.TryGetValue(name, out value);
            return value;
        }

        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }

        internal Material copy()
        {
            Material m = (Material)MemberwiseClone();
            m.floats = new Dictionary<string, float>(floats);
            m.offsets = new Dictionary<string, Vector2>(offsets);
            return m;
        }
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        // Every renderer here draws a unit cube.
        public Bounds bounds { get { return new Bounds(transform.position, new Vector3(1f, 1f, 1f)); } }

        internal override Component copy()
        {
            Renderer r = (Renderer)base.copy();
            r.material = material.copy();
            return r;
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// This stub gives the first camera on an active object, whatever its tag; Unity gives the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get { return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }
    }

    public class AudioClip : Object { }

    // Plays nothing: there is no sound device here.
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying;

        public void Play() { isPlaying = true; }

        public void PlayOneShot(AudioClip clip) { }
    }

    public class Animator : Component
    {
        // Stand-in only: the state the last cross-fade goes to.
        public string stateName;

        public void CrossFade(string stateName, float transitionDuration) { this.stateName = stateName; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps PlayerPrefs in platform storage such as the Windows registry; this stub
        /// keeps only ints, as key=value lines in a file in the working directory.
        /// </summary>
        private const string file = "PlayerPrefs.txt";
        private static Dictionary<string, int> values;

        private static Dictionary<string, int> all
        {
            get
            {
                if (values == null)
                    values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(kv => kv[0], kv => int.Parse(kv[1])) : new Dictionary<string, int>();
                return values;
            }
        }

        public static void SetInt(string key, int value) { all[key] = value; }

        public static int GetInt(string key)
        {
            int value;
            all.TryGetValue(key, out value);
            return value;
        }

        public static void Save() { File.WriteAllLines(file, all.Select(kv => kv.Key + "=" + kv.Value)); }
    }

    /// <summary>
    /// Reads a device state that the host sets between frames; a Down or Up edge lasts one frame.
    /// </summary>
    public static class Input
    {
        private static HashSet<string> held = new HashSet<string>(), released = new HashSet<string>();
        private static Dictionary<string, float> axes = new Dictionary<string, float>();
        private static bool mouseHeld, mouseDown, mouseUp;
        public static Vector3 mousePosition;

        public static bool GetButton(string buttonName) { return held.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return released.Contains(buttonName); }

        public static float GetAxis(string axisName)
        {
            float value;
            axes.TryGetValue(axisName, out value);
            return value;
        }

        /// <summary>
        /// Only button 0 is tracked in this stub, so buttons 1 and 2 always give false; Unity also
        /// reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        // Stand-in only: what the host's devices do.
        public static void SetButton(string buttonName, bool down)
        {
            if (down)
                held.Add(buttonName);
            else if (held.Remove(buttonName))
                released.Add(buttonName);
        }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        public static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            mouseDown |= down && !mouseHeld;
            mouseUp |= !down && mouseHeld;
            mouseHeld = down;
        }

        internal static void endFrame()
        {
            released.Clear();
            mouseDown = mouseUp = false;
        }

        internal static void reset()
        {
            held.Clear();
            axes.Clear();
            mouseHeld = false;
            endFrame();
        }
    }

    public static class GUI
    {
        // Stand-in only: the text that the screen shows.
        public static string screenText;

        public static string TextArea(Rect position, string text)
        {
            screenText = text;
            return text;
        }
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Button : Component
    {
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };
    }
}

namespace UnityEngine.Cloud.Analytics
{
    // Sends nothing: it names the project once and keeps its id.
    public static class UnityAnalytics
    {
        public static string projectId;

        public static void StartSDK(string projectId)
        {
            UnityAnalytics.projectId = projectId;
            System.Console.WriteLine("analytics stand-in: SDK started for " + projectId + ", nothing is sent");
        }
    }
}
