/*
 * Saves preferences, unpauses and then loads scene index 2 asynchronously, with the exiting flag
 * making any keypress after the first do nothing.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Exit : MonoBehaviour
{
    bool exiting;
    AsyncOperation async;

    public virtual void OnKeypress()
    {
        if (exiting) return;
        SaveGame.SavePrefs();
        // Resumes first so the coroutine's frame yields advance even if the game was paused.
        Zigfrak.ResumeGame();
        StartCoroutine(EscapeToMain());
    }

    public virtual IEnumerator EscapeToMain()
    {
        exiting = true;
        Zigfrak.hideGUI = true;
        // Each yield lets one frame go by, so the GUI is hidden before the loading bar appears and
        // the bar is drawn before the load starts.
        yield return null;
        PlaceboLoadingBar.Show();
        yield return null;
        async = Application.LoadLevelAsync(2);
        yield return async;
    }
}
