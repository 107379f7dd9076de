/*
 * Turns keyboard polling into two static events, one for Escape and one for the D, F, J and K
 * keys, each raised on the frame a key goes down. Escape is checked before the lane keys in every
 * frame. The handler also keeps each lane's highlight lit while its key is held.
 */
using System;
using UnityEngine;

public class InputHandler : MonoBehaviour
{
    /// <summary>
    /// Array position is the lane number, matching NoteJudger's lane-to-key mapping.
    /// </summary>
    KeyCode[] inputkeycodes = new KeyCode[]{KeyCode.D, KeyCode.F, KeyCode.J, KeyCode.K};
    private AnimationManager animationManager;

    // 이벤트를 정의함, OnDFJKKeyPressed이벤트가 호출되면 뒤에 연결된 메서드를 자동 실행함
    public static event Action<KeyCode> OnDFJKKeyPressed;
    public static event Action OnESCKeyPressed;

    void Start()
    {
        animationManager = FindObjectOfType<AnimationManager>();
    }
    void Update()
    {
        ESCInput();
        DFJKInput();
    }

    //노트판정용 인풋
    public void DFJKInput()
    {
        for (int i = 0; i < inputkeycodes.Length; i++)
        {
            if (Input.GetKeyDown(inputkeycodes[i]))
            {
                OnDFJKKeyPressed?.Invoke(inputkeycodes[i]);
            }
        }  
        // Runs for every lane on every frame, so a released key turns its highlight off on the
        // next frame.
        for (int i = 0; i < inputkeycodes.Length; i++)
        {
            if (Input.GetKey(inputkeycodes[i]))
            {
                animationManager.TrackGlowOn(i);
            }
            else
            {
                animationManager.TrackGlowOff(i);
            }
        }  
    }
    public void ESCInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnESCKeyPressed?.Invoke();
        }
    }
}
