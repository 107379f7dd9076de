using UnityEngine;
using UnityEngine.SceneManagement;

public class GamePlaySceneManager : MonoBehaviour
{
    private bool hasTransitioned = false;

    void Update()
    {
        // 전환 이미 수행했으면 무시
        if (hasTransitioned) return;

        // Both values are in milliseconds from the FMOD timeline.
        float time = AudioManager.Instance.GetMusicTime();
        int length = AudioManager.Instance.GetMusicLength();

        // 곡의 끝에 도달했는지 확인 (200ms 이내면 끝으로 간주)
        if (time >= length - 200)
        {
            hasTransitioned = true;
            SceneManager.LoadScene("SongSelect");
        }
    }
}
