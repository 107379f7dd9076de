/*
 * Routes each lane key press to the first tagged note whose judger accepts it, and holds the
 * shared timing windows in milliseconds.
 */
using UnityEngine;

public class NoteJudgeManager : MonoBehaviour
{
    [SerializeField] private float[] accuracy = {50, 100, 150};

    void OnEnable()
    {
        InputHandler.OnDFJKKeyPressed += CallJudge;
    }

    void OnDisable()
    {
        InputHandler.OnDFJKKeyPressed -= CallJudge;
    }

    private void CallJudge(KeyCode keycode)
    {
        GameObject[] notes = GameObject.FindGameObjectsWithTag("Note");
        foreach (GameObject go in notes)
        {
            Debug.Log("Note found: " + go.name);
            var judger = go.GetComponent<NoteJudger>();
            // Notes are visited in FindGameObjectsWithTag order, not sorted by hit time; the
            // search stops at the first judger that returns true.
            if(judger.Judge(keycode)) { break; }
        }
    }

    public float[] GetAccuracy()
    {
        return accuracy;
    }
}
