using UnityEngine;

/// <summary>
/// What the stage and the block share: the tile prefabs, the menu and background, the sounds and
/// the blur plane, and the saved progress.
/// </summary>
public class Brain : MonoBehaviour {

    public GameObject GroundPad;
    public GameObject StartPad;
    public GameObject EndPad;
    public GameObject GlassPad;
    public GameObject BridgeButton;
    public GameObject BridgePad;
    public GameObject MoverButton;
    public GameObject MoverPad;
    public GameObject TeleportButton;
    public GameObject TeleportPad;

    public Menu menu;
    public Background background;
    public GameObject blurPlane;

    public AudioSource music;
    public AudioSource xfx;

    public AudioClip musicMenu;
    public AudioClip xfxBlox1;
    public AudioClip xfxBlox2;
    public AudioClip xfxBlox3;
    public AudioClip xfxBlox4;
    public AudioClip xfxGlass;
    public AudioClip xfxBridge;
    public AudioClip xfxMovers;
    public AudioClip xfxLose;

    public void playXFX(AudioClip clip) {
        xfx.PlayOneShot(clip);
    }

    public void changeMusic(AudioClip clip) {
        music.clip = clip;
        music.Play();
    }

    public void blur(bool on) {
        blurPlane.SetActive(on);
    }

    /// <summary>
    /// Marks this stage of this level completed, under the key "Level{level}Stage{stage}".
    /// </summary>
    public void setLevelSetting(int level, int stage) {
        PlayerPrefs.SetInt("Level" + level + "Stage" + stage, 1);
        PlayerPrefs.Save();
    }
}
