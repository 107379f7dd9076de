/*
 * Shows and hides the pause buttons on each Escape press raised by InputHandler. Opening the menu
 * freezes time and pauses the music at once. Closing it hides the buttons, then waits three
 * real-time seconds before restoring the time scale and resuming the music. Both scene-change
 * actions reset the time scale first, because a paused game has it at 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GamePlayButtonManager : MonoBehaviour
{
    [SerializeField] private GameObject[] buttons;

    private bool isButtonsEnabled = true;

    void OnEnable()
    {
        InputHandler.OnESCKeyPressed += ToggleButtons;
    }
    void OnDisable()
    {
        InputHandler.OnESCKeyPressed -= ToggleButtons;
    }

    void Start()
    {
        // The menu starts hidden whatever state each button has in the scene.
        isButtonsEnabled = false;
        foreach (GameObject gob in buttons)
        {
            gob.SetActive(false);
        }
    }

    public void Restart()
    {
        Time.timeScale = 1f; // ✅ 타임스케일 복원
        SceneManager.LoadScene("Gameplay");
    }

    public void MusicSelect()
    {
        Time.timeScale = 1f; // ✅ 타임스케일 복원
        SceneManager.LoadScene("SongSelect");
    }

    private void ToggleButtons()
    {
        if(isButtonsEnabled)
        {
            StartCoroutine(DisableButtons());
        }
        else
        {
            EnableButtons();
        }
    }

    IEnumerator DisableButtons()
    {
        foreach (GameObject gob in buttons)
        {
            gob.SetActive(false);
        }

        isButtonsEnabled = false;
        // 음악 재생
        yield return new WaitForSecondsRealtime(3f);
        Time.timeScale = 1f;
        AudioManager.Instance.ResumeMusic();
    }

    private void EnableButtons()
    {
        // Escape during the resume countdown pauses again instead of letting it resume.
        StopAllCoroutines();
        foreach (GameObject gob in buttons)
        {
            gob.SetActive(true);
        }
        isButtonsEnabled = true;
        Time.timeScale = 0f;
        AudioManager.Instance.PauseMusic();
    }
}
