/*
 * Wraps FMOD Studio playback of one music track and of fire-and-forget sound effects, reachable
 * through a static Instance set in Awake. The track is chosen by
 * SelectedSongData.SelectedSongIndex from a fixed list of event paths and started in Start. That
 * same event instance serves as the game clock, because note spawning, movement and judging all
 * read GetMusicTime in milliseconds. Pause and resume act on that instance, and destroying the
 * object stops and releases it.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
public enum SFX
{
    ButtonClick,
    GameStart,
    GameOver,
    ItemPickup,
    EnemyHit,
    PlayerJump,
    Metronome
}
public class AudioManager : MonoBehaviour
{
    private FMOD.Studio.EventInstance musicInstance;
    [SerializeField] private float musicDelay = 0.5f;
    /// <summary>
    /// Maps each SFX value to its event path; a value with no entry makes PlaySFX do nothing.
    /// </summary>
    private Dictionary<SFX, string> SFXpath = new Dictionary<SFX, string>
    {
        { SFX.ButtonClick,   "event:/ButtonClick" },
        { SFX.GameStart,     "event:/GameStart" },
        { SFX.GameOver,      "event:/GameOver" },
        { SFX.ItemPickup,    "event:/ItemPickup" },
        { SFX.EnemyHit,      "event:/EnemyHit" },
        { SFX.PlayerJump,    "event:/PlayerJump" },
        { SFX.Metronome,     "event:/Metronome" }
    };  
    private string[] songPaths = new string[]
    {
        "event:/Songs/Track0",
        "event:/Songs/Track1",
        "event:/Songs/Track2",
        "event:/Songs/Track3",
        "event:/Songs/Track4",
        "event:/Songs/Track5",
        "event:/Songs/Track6",
        "event:/Songs/Track7",
        "event:/Songs/Track8",
        "event:/Songs/Track9"
    };

    /// <summary>
    /// Assigned in Awake with no duplicate check, so the most recently awakened AudioManager is the
    /// one returned.
    /// </summary>
    public static AudioManager Instance { get; private set; }
    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        PlayMusic();
    }
    IEnumerator PlayMusicWithDelay()
    {
        yield return new WaitForSeconds(musicDelay);
        PlayMusic();
    }
    void OnDestroy()
    {
        StopMusic();
    }

    public void PlayMusic()
    {
        // An index outside the list logs a warning and leaves any current music untouched.
        int index = SelectedSongData.SelectedSongIndex;

        if (index < 0 || index >= songPaths.Length)
        {
            Debug.LogWarning("❌ 유효하지 않은 곡 인덱스");
            return;
        }

        // 중복 재생 방지
        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.IMMEDIATE);
            musicInstance.release();
        }

        string path = songPaths[index];

        // 혹시 모를 중복 인스턴스 정리
        if (RuntimeManager.StudioSystem.getEvent(path, out EventDescription desc) == FMOD.RESULT.OK)
        {
            if (desc.getInstanceList(out var list) == FMOD.RESULT.OK)
            {
                foreach (var inst in list)
                {
                    inst.stop(STOP_MODE.IMMEDIATE);
                    inst.release();
                }
            }
        }

        // 음악 재생
        musicInstance = RuntimeManager.CreateInstance(path);
        musicInstance.start();
    }
    public void StopMusic()
    {
        if (musicInstance.isValid())
        {
            musicInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);  // 현재 재생 중인 음악 정지
            musicInstance.release();  // 리소스 해제
            Debug.Log("🎵 음악 정지 완료");
        }
    }
    public void PauseMusic()
    {
        musicInstance.setPaused(true);
    }
    public void ResumeMusic()
    {
        musicInstance.setPaused(false);
    }
    public void PlaySFX(SFX sfx)
    {
        if(SFXpath.TryGetValue(sfx, out string eventpath))
        {
            RuntimeManager.PlayOneShot(eventpath);
        }
    }
    public float GetMusicTime()
    {
        // FMOD reports the timeline position as an int in milliseconds; it is returned as a float
        // so callers can compare it directly with note times.
        musicInstance.getTimelinePosition(out int pos);
        return pos;
    }
    public int GetMusicLength()
    {
        // The length is used only when the instance is valid, both FMOD calls succeed and the
        // value is positive. Otherwise the fixed 120000 ms fallback is returned, which NoteManager
        // then uses to size the generated chart.
        if (musicInstance.isValid() &&
            musicInstance.getDescription(out EventDescription desc) == FMOD.RESULT.OK &&
            desc.getLength(out int length) == FMOD.RESULT.OK &&
            length > 0)
        {
            return length;
        }

        Debug.LogWarning("❌ 음악 길이 가져오기 실패, 디폴트 값 사용");
        return 120000; // 예: 2분짜리 곡 기준 2분
    }
}
