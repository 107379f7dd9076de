/*
 * Generates a random chart for the current track, then spawns each note early enough that it
 * reaches the judgement line at its hit time. GenerateNotes reads the music length from
 * AudioManager, which returns the fixed fallback unless its music instance is already valid.
 * Update walks the chart with a single forward cursor, and each note gets one NoteData object
 * shared by its NoteMover and NoteJudger. The lane layout fields are public because
 * AnimationManager places its effects with the same formula.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoteManager : MonoBehaviour
{
    [System.Serializable]
    private struct NoteSheet
    {
        public int lanenum;
        public float hittime;
        public float endtime; // 롱노트는 시작시간,끝시간이 필요함. (0일 경우 롱 노트가 아님.)
    }
    [SerializeField] private GameObject[] notePrefabs; //prefab 배열
    public int lanesize; //prefab 배열 길이
    public float lanewidth; //lane을 넓히는 용도
    [SerializeField] private float traveltime; //lane이동에 걸리는 시간
    public float targetypos; //기준판의 y좌표, 이건 판정을 위해 참조해야할 것 같음.
    public float spawnypos; //소환되는 위치 좌표, 속도를 이걸로 조절함.
    public float spawnxpos; // 소환되는 x좌표, 레인셋.
    public Difficulty difficulty = Difficulty.Normal; // 난이도 선택하는 곳.
    public enum Difficulty
    {
        SuperEasy,
        VeryEasy,
        Easy,
        Normal,
        Hard
    }

    /// <summary>
    /// Anything set in the inspector is replaced by GenerateNotes.
    /// </summary>
    [SerializeField] private List<NoteSheet> samplesheet = new List<NoteSheet>();
    /// <summary>
    /// Index of the next chart entry to spawn. It only moves forward, so each entry spawns once and
    /// in list order.
    /// </summary>
    private int timeIndex;

    void Start()
    {
        GenerateNotes();
    }

    private void GenerateNotes()
    {
        // For each lane, the earliest time a new note may start there; a lane enters the map with
        // 0 on first use.
        Dictionary<int, float> nextAvailableTime = new Dictionary<int, float>();
        samplesheet = new List<NoteSheet>();
        System.Random random = new System.Random();
        // All chart times are in milliseconds, and the chart starts 1000 ms in.
        int curTime = 1000;
        double bpm = 124;
        double[] list;
        int noteCount = 0;

        // Each set holds beat multiples for the gap after a tap note. At 124 BPM one beat is
        // 60000/124 ≈ 483.9 ms, so Normal's 0.5 gives (int)241.9 = 241 ms and 1.0 gives 483 ms.
        switch (difficulty) {
            case Difficulty.SuperEasy :
                list = new[] { 1.5, 1.75, 2.0 };
            break;
            case Difficulty.VeryEasy :
                list = new[] { 1.0, 1.25, 1.5 };
            break;
            case Difficulty.Easy :
                list = new[] { 0.75, 1.0, 1.25 };
            break;
            case Difficulty.Normal :
                list = new[] { 0.5, 0.75, 1.0 };
            break;
            case Difficulty.Hard :
                list = new[] { 0.25, 0.5, 0.75 };
            break;
            default :
                list = new[] { 0.5, 0.75 };
            break;
        }

        int totalLength = AudioManager.Instance.GetMusicLength();
        // A 120000 ms length gives 120000/3000 = 40, so the floor of 50 notes applies; a 300000 ms
        // track needs 100 notes.
        int minNoteCount = Mathf.Max(50, totalLength / 3000);

        // Generation goes on until time has passed the track length minus the travel time and the
        // minimum count is also met, so a short track can get notes past its end.
        while (curTime + traveltime < totalLength || noteCount < minNoteCount)
        {
            int lane = random.Next(0, lanesize);
            // About one note in ten is long.
            bool isLong = random.Next(0, 100) < 10;

            if (!nextAvailableTime.ContainsKey(lane))
            {
                nextAvailableTime[lane] = 0f;
            }
            // If the chosen lane is still busy, time moves on 50 ms and a new lane and type are
            // drawn.
            if(curTime < nextAvailableTime[lane])
            {
                curTime += 50;
                continue;
            }
            if (isLong)
            {
                // Long notes last 800 to 1499 ms because the upper bound of Random.Next is
                // exclusive. The next note of any lane comes 100 to 299 ms after the end.
                int endtime = random.Next(800, 1500);
                samplesheet.Add(new NoteSheet
                {
                    lanenum = lane,
                    hittime = curTime,
                    endtime = curTime + endtime
                });
                nextAvailableTime[lane] = curTime + endtime;
                curTime += endtime + random.Next(100, 300); 
            }
            else
            {
                samplesheet.Add(new NoteSheet
                {
                    lanenum = lane,
                    hittime = curTime,
                    endtime = 0
                });
                // A tap keeps its lane busy for 200 ms.
                nextAvailableTime[lane] = curTime + 200;
                double select = list[random.Next(list.Length)];
                curTime += (int)(select * (60000f / bpm));
            }
            noteCount++;
        }
    }

    void Update()
    {
        float now = AudioManager.Instance.GetMusicTime();

        // The chart is already in hit-time order because curTime only increases. A note spawns
        // once hittime - now <= traveltime, so with a travel time of 2000 a note hit at 5000
        // spawns when now reaches 3000. The while loop catches up on several notes in one frame
        // after a stall.
        while (timeIndex < samplesheet.Count && samplesheet[timeIndex].hittime <= (now + traveltime))
        {
            int lane = samplesheet[timeIndex].lanenum;
            float hittime = samplesheet[timeIndex].hittime;
            float endtime = samplesheet[timeIndex].endtime;

            if (endtime > 0)
            {
                SpawnLongnote(lane, hittime, endtime);
            }
            else
            {
                SpawnNote(lane, hittime);
            }
            timeIndex++;
        }
    }
    private void SpawnNote(int lanenum, float hittime)
    {
        // 해당 노트 데이터를 통해 NoteData 생성
        NoteData data = new NoteData
        {
            lanenum = lanenum,
            hittime = hittime,
            traveltime = traveltime,
            targetypos = targetypos,
            spawnypos = spawnypos
        };

        // 해당 트랙 위치에 노트 생성
        if (lanenum < 0 || lanenum >= lanesize)
        {
            Debug.LogError("Invalid lane number: " + lanenum);
            return;
        }

        float xPos = spawnxpos + ((lanenum - lanesize / 2f) * lanewidth);
        Vector3 pos = new Vector3(xPos, spawnypos, 1f);
        GameObject note = Instantiate(notePrefabs[lanenum], pos, Quaternion.identity);
        note.GetComponent<NoteMover>().noteData = data;
        note.GetComponent<NoteJudger>().noteData = data;
    }

    private void SpawnLongnote(int lanenum, float hittime, float endtime)
    {
        // Height is duration times fall speed, so the body spans the hold time on screen. A 1000
        // ms hold over a distance of 10 with a travel time of 2000 gives a speed of 0.005 per ms
        // and a height of 5.
        float duration = Mathf.Abs(endtime - hittime);
        float speed = Mathf.Abs(targetypos - spawnypos) / traveltime;
        float worldheight = duration * speed;

        NoteData data = new NoteData
        {
            lanenum = lanenum,
            hittime = hittime,
            traveltime = traveltime,
            targetypos = targetypos,
            spawnypos = spawnypos,
            endtime = endtime
        };

        // 해당 트랙 위치에 노트 생성
        if (lanenum < 0 || lanenum >= lanesize)
        {
            Debug.LogError("Invalid lane number: " + lanenum);
            return;
        }

        float xPos = spawnxpos + ((lanenum - lanesize / 2f) * lanewidth);
        Vector3 pos = new Vector3(xPos, spawnypos, 1f);
        GameObject note = Instantiate(notePrefabs[lanenum], pos, Quaternion.identity);
        
        // 롱노트 길이 적용
        SpriteRenderer sr = note.GetComponent<SpriteRenderer>();
        // Tiled mode makes a new sr.size change the drawn height instead of stretching the sprite.
        sr.drawMode = SpriteDrawMode.Tiled;
        sr.size = new Vector2(sr.size.x, worldheight);
        
        note.GetComponent<NoteMover>().noteData = data;
        note.GetComponent<NoteJudger>().noteData = data;
    }
}
