/*
 * Judges one note against the music clock. NoteJudgeManager calls Judge on a key press, and a
 * wrong key or an offset outside the widest window returns false so the search moves on to other
 * notes. Tap notes are destroyed on Perfect or Good. Long notes start a hold instead, which Update
 * then tracks until the end time. The windows arrive from NoteJudgeManager in the order Perfect,
 * Good, Miss, and each is an exclusive upper bound on the absolute offset.
 */
using UnityEngine;


public class NoteJudger : MonoBehaviour
{
    public NoteData noteData;
    public AnimationManager animationManager;

    /// <summary>
    /// The same array object as NoteJudgeManager's, fetched in Start.
    /// </summary>
    private float[] accuracy;
    private bool isLongNote;
    private bool isStarted;
    private int longnoteacc;
    [SerializeField] private Animator perfectAnime;
    void Start()
    {
        animationManager = FindObjectOfType<AnimationManager>();
        accuracy = FindObjectOfType<NoteJudgeManager>().GetAccuracy();
        isStarted = false;

        // A positive end time marks a long note; NoteManager stores 0 for taps.
        if (noteData.endtime > 0)
        {
            isLongNote = true;
        }
    }

    public bool Judge(KeyCode keycode)
    {
        float now = AudioManager.Instance.GetMusicTime(); // 현재 음악 재생 시간을 ms로 반환함
        // With windows 50, 100 and 150 and a hit time of 3000, a press at 3070 gives offset 70,
        // which is a Good. A press at 3160 gives 160, and the press is ignored.
        float offset = Mathf.Abs(noteData.hittime - now); // 판정 시간 계산

        Debug.Log($"[Judge] key={keycode}, targetKey={GetKey(noteData.lanenum)}, offset={offset}");

        if (keycode != GetKey(noteData.lanenum))
        {
            return false;
        }

        if (isLongNote)
        {
            longnoteacc = 0;
            if (offset < accuracy[0])
            {
                Debug.Log("🎯 Perfect!");
                longnoteacc = 0;
                isStarted = true;
                animationManager.Coolbomb(noteData.lanenum, 0);
            }
            else if (offset < accuracy[1])
            {
                Debug.Log("🟡 Good!");
                longnoteacc = 1;
                isStarted = true;
                animationManager.Coolbomb(noteData.lanenum, 1);
            }
            else if (offset < accuracy[2])
            {
                Debug.Log("🔴 Miss!");
                // A Miss inside the window consumes the press by returning true but leaves
                // isStarted false, so the hold never starts.
                longnoteacc = 2;
            }
            else
            {
                Debug.Log("⌛ 판정 범위 벗어남 (무시)");
                return false; 
            }
            return true;
        }
        else
        {
            if (offset < accuracy[0])
            {
                Debug.Log("🎯 Perfect!");
                Destroy(gameObject);
                animationManager.Coolbomb(noteData.lanenum, 0);
            }
            else if (offset < accuracy[1])
            {
                Debug.Log("🟡 Good!");
                Destroy(gameObject);
                animationManager.Coolbomb(noteData.lanenum, 1);
            }
            else if (offset < accuracy[2])
            {
                // A tap Miss also returns true, which keeps the note alive but stops the search
                // for other notes.
                Debug.Log("🔴 Miss!");
            }
            else
            {
                Debug.Log("⌛ 판정 범위 벗어남 (무시)");
                return false; 
            }
        }
        return true;
    }

    void Update()
    {
        float now = AudioManager.Instance.GetMusicTime();
        // A note more than 10000 ms past its hit time is destroyed whether or not it was hit.
        if (noteData.hittime - now < -10000)
        {
            Debug.Log("❌ Miss!");
            Destroy(gameObject);
        }

        // This offset is measured against the release time, not the hit time.
        float offset = Mathf.Abs(noteData.endtime - now);
        if (isLongNote && isStarted && now < noteData.endtime)
        {
            // While the key is held before the end, the burst replays every frame with the
            // accuracy from the start of the hold.
            if(Input.GetKey(GetKey(noteData.lanenum)))
            {
                Debug.Log("Perfect!");
                animationManager.Coolbomb(noteData.lanenum, longnoteacc); 
            }
            else
            {
                // Letting go within the Good window of the end time is tolerated.
                if (offset < accuracy[1])
                {
                    Debug.Log("유예 시간 중!");
                }
                else
                {
                    Debug.Log("Miss!");
                    // Let go before the end window: the hold is lost and can no longer clear.
                    isStarted = false;
                }
            }
        }
        if (isLongNote && isStarted)
        {
            // With a Good window of 100 and an end time of 5000, releasing at 4950 is a clean
            // finish. Still holding at 5101 marks a failed end and stops tracking, and the note
            // then leaves through the timeout above.
            if (offset < accuracy[1])
            {
                if (!Input.GetKey(GetKey(noteData.lanenum)))
                {
                    Debug.Log("롱노트 종료 성공!");
                    longnoteacc = 0;
                    animationManager.Coolbomb(noteData.lanenum, longnoteacc);
                    Destroy(gameObject);
                    return;
                }
            }
            else if (now > noteData.endtime + accuracy[1])
            {
                if (Input.GetKey(GetKey(noteData.lanenum)))
                {
                    Debug.Log("롱노트 종료 실패!");
                    longnoteacc = 2;
                    animationManager.Coolbomb(noteData.lanenum, longnoteacc);
                    isStarted = false;
                }
            }
        }
    }

    /// <summary>
    /// Lanes outside 0 to 3 map to KeyCode.None, which matches none of InputHandler's keys, so such
    /// notes never pass the key check.
    /// </summary>
    private KeyCode GetKey(int lane)
    {
        switch (lane)
        {
            case 0:
                return KeyCode.D;
            case 1:
                return KeyCode.F;
            case 2:
                return KeyCode.J;
            case 3:
                return KeyCode.K;
            default:
                return KeyCode.None;
        }
    }
}
