/*
 * Builds one hit-burst object and one lane-highlight object per lane at the judgement line, keeps
 * them hidden, and offers lane-indexed calls that show them. Start must run after NoteManager has
 * its lane layout, because both build steps read its lane count, spacing and target height. Key
 * handling drives the highlights every frame, and note judging drives the bursts with an accuracy
 * code.
 */
using UnityEngine;

public class AnimationManager : MonoBehaviour
{
    private NoteManager noteManager;
    [SerializeField] GameObject coolbombPrefab;
    [SerializeField] GameObject trackGlowPrefab;
    private GameObject[] trackGlow;
    private GameObject[] coolbomb;
    private Animator[] coolbombAnimator;
    void Start()
    {
        noteManager = FindObjectOfType<NoteManager>();
        InitializeCoolbomb();
        InitializeTrackGlow();
    }

    void InitializeCoolbomb()
    {
        int lanenum = noteManager.lanesize;
        coolbomb = new GameObject[lanenum];
        coolbombAnimator = new Animator[lanenum];

        for (int i = 0; i < lanenum; i++)
        {
            // Lanes are centred on spawnxpos by subtracting half the lane count. With 4 lanes and
            // width 1, lane 0 sits at spawnxpos - 2 and lane 3 at spawnxpos + 1, the same formula
            // NoteManager uses to place notes.
            float xpos = noteManager.spawnxpos + ((i - lanenum / 2f) * noteManager.lanewidth);
            Vector3 pos = new Vector3(xpos, noteManager.targetypos, -1f);
            coolbomb[i] = Instantiate(coolbombPrefab, pos, Quaternion.identity);
            coolbombAnimator[i] = coolbomb[i].GetComponent<Animator>();
            coolbomb[i].SetActive(false);
        }
    }
    void InitializeTrackGlow()
    {
        int lanenum = noteManager.lanesize;
        trackGlow = new GameObject[lanenum];

        for (int i = 0; i < lanenum; i++)
        {
            float xpos = noteManager.spawnxpos + ((i - lanenum / 2f) * noteManager.lanewidth);
            Vector3 pos = new Vector3(xpos, noteManager.targetypos, -1f);
            trackGlow[i] = Instantiate(trackGlowPrefab, pos, Quaternion.identity);
            // Order -1 draws the highlight behind sprites left at order 0 in the same sorting
            // layer.
            trackGlow[i].GetComponent<SpriteRenderer>().sortingOrder = -1;
            trackGlow[i].SetActive(false);
        }
    }
    public void Coolbomb(int lanenum, int accuracy)
    {
        // An out-of-range lane is ignored without a log.
        if (lanenum < 0 || lanenum >= coolbombAnimator.Length) return;
        coolbomb[lanenum].SetActive(true);

        var animator = coolbombAnimator[lanenum];
        // Both triggers are cleared first so a trigger left pending from an earlier hit cannot
        // fire after this one. Accuracy 0 plays the large burst and 1 the small one; any other
        // value shows the object without setting either trigger.
        animator.ResetTrigger("playlarge");
        animator.ResetTrigger("playsmall");

        if (accuracy == 0) animator.SetTrigger("playlarge");
        else if (accuracy == 1) animator.SetTrigger("playsmall");
    }
    
    public void TrackGlowOn(int lanenum)
    {
        if (lanenum < 0 || lanenum >= trackGlow.Length) return;

        trackGlow[lanenum].SetActive(true);
    }
    public void TrackGlowOff(int lanenum)
    {
        if (lanenum < 0 || lanenum >= trackGlow.Length) return;

        trackGlow[lanenum].SetActive(false);
    }
}
