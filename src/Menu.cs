using System.Collections;
using UnityEngine;

/// <summary>
/// The menu panels shown over the stage, and the level and stage the player picked.
/// </summary>
public class Menu : MonoBehaviour {

    public int selectedLevel;
    public int selectedStage;

    public GameObject pausedPanel;
    public GameObject stageCompletedPanel;
    public GameObject quickHelpPanel;

    public IEnumerator goPaused() {
        pausedPanel.SetActive(true);
        yield break;
    }

    public IEnumerator goStageCompleted() {
        stageCompletedPanel.SetActive(true);
        yield break;
    }

    public void openQuickHelp() {
        quickHelpPanel.SetActive(true);
    }

    public void closeQuickHelp() {
        quickHelpPanel.SetActive(false);
    }
}
