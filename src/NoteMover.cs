/*
 * Moves its note down the lane by the music clock. Before the hit time it interpolates from the
 * spawn height to the target height over the travel time; after it, the note keeps going past the
 * target at the same speed. Only y follows the clock, and z is set to 0.
 */
using UnityEngine;

public class NoteMover : MonoBehaviour
{
    // 노트의 정보가 담긴 데이터
    public NoteData noteData;

    void Start()
    {
    }

    void Update()
    {
        float now = AudioManager.Instance.GetMusicTime();
            if (now <= noteData.hittime)
            {
                // Trace Time동안 도착
                float t = Mathf.Clamp01((noteData.hittime - now) / noteData.traveltime);
                float y = Mathf.Lerp(noteData.targetypos, noteData.spawnypos, t);
                transform.position = new Vector3(transform.position.x, y, 0);
            }
            else
            {
                float speed = (noteData.spawnypos - noteData.targetypos) / noteData.traveltime;
                float elapsed = now - noteData.hittime;
                float overY = noteData.targetypos - speed * elapsed;
                transform.position = new Vector3(transform.position.x, overY, 0);
            }
    }
}
