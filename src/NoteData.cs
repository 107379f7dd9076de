/*
 * Timing and position values shared by one note's mover and judger.
 */
using UnityEngine;

[System.Serializable]
public class NoteData
{
    public float hittime;
    public float traveltime;
    public float currenttime;
    public float targetypos;
    public float spawnypos;
    public int lanenum;
    public float endtime = 0;
}
