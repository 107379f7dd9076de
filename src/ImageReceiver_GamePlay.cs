/*
 * Receives a stream of encoded images over a local TCP connection and shows the latest one on a
 * SpriteRenderer that is found by name after each scene load. One instance survives scene changes,
 * and later copies destroy themselves in Awake. Start connects once; a coroutine then polls the
 * socket each frame, reads a 4-byte size header and that many bytes, decodes them into a texture
 * and swaps the sprite. When a scene loads, the renderer is looked up again and given the last
 * texture, so the picture continues across scenes.
 */
using System.Collections;
using System.IO;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ImageReceiver_GamePlay : MonoBehaviour
{
    public static ImageReceiver_GamePlay Instance;
    
    private int port = 12345;
    private TcpClient client;
    private NetworkStream stream;
    private Texture2D currentTexture;
    private Sprite currentSprite;
    /// <summary>
    /// Reused for every length header; it holds exactly the 4 bytes of one size prefix.
    /// </summary>
    private byte[] sizeBuffer = new byte[4];
    
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Debug.Log("🧩 ImageReceiver Awake()");
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // Only the surviving instance subscribes, and it unsubscribes in OnApplicationQuit.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void Start()
    {
        ConnectToPython();
    }

    void ConnectToPython()
    {
        try
        {
            // The constructor connects synchronously. A refused connection throws and is logged,
            // the receive loop never starts, and there is no retry.
            client = new TcpClient("127.0.0.1", port);
            stream = client.GetStream();
            Debug.Log($"🟢 Python 영상 서버에 연결됨 (포트 {port})");
            StartCoroutine(ReceiveLoop());
        }
        catch (System.Exception e)
        {
            Debug.LogError("❌ 서버 연결 실패: " + e.Message);
        }
    }

    // 씬 로드 시 target 설정
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("📦 씬 로드됨: " + scene.name);

        // Only these two scene names choose a target; any other scene leaves the renderer
        // reference as it was.
        if (scene.name == "SongSelect")
        {
            SetTargetByName("camImage");
        }
        else if (scene.name == "GamePlay")
        {
            SetTargetByName("RawImage");
        }
    }

    public void SetTargetByName(string objectName)
    {
        // GameObject.Find returns only active objects. When nothing matches, spriteRenderer keeps
        // its previous value.
        GameObject found = GameObject.Find(objectName);
        if (found != null)
        {
            spriteRenderer = found.GetComponent<SpriteRenderer>();
            Debug.Log("🎯 타겟 연결 완료: " + objectName);

            // Builds a sprite from the last decoded frame so the new target shows an image before
            // the next frame arrives.
            if (currentTexture != null && spriteRenderer != null)
            {
                Sprite sprite = Sprite.Create(
                    currentTexture,
                    new Rect(0, 0, currentTexture.width, currentTexture.height),
                    new Vector2(0.5f, 0.5f)
                );
                spriteRenderer.sprite = sprite;
                spriteRenderer.color = Color.white;
                spriteRenderer.sortingOrder = 100;
                spriteRenderer.enabled = true;
                Debug.Log("🔁 기존 텍스처로 스프라이트 복원됨");
            }
        }
        else
        {
            Debug.LogWarning($"⚠️ 타겟 오브젝트를 찾지 못했습니다: {objectName}");
        }
    }

    IEnumerator ReceiveLoop()
    {
        while (true)
        {
            // Waits a frame while nothing has arrived, since Read would block the main thread that
            // the coroutine runs on; a closed connection polls as readable and ends the loop below.
            if (stream == null || !client.Client.Poll(0, SelectMode.SelectRead))
            {
                yield return null;
                continue;
            }

            try
            {
                int read = 0;
                while (read < 4)
                {
                    // Read can return fewer bytes than requested, so the header and the body are
                    // each read in a loop until complete; a return of 0 means the peer has closed.
                    int received = stream.Read(sizeBuffer, read, 4 - read);
                    if (received <= 0) break;
                    read += received;
                }
                // The stream ending before a whole header stops the loop for good.
                if (read < 4) break;

                // BitConverter uses the machine's byte order, so on a little-endian machine the
                // bytes 00 10 00 00 give 4096. A negative size makes the array allocation throw,
                // and the catch below then ends the loop.
                int imgSize = System.BitConverter.ToInt32(sizeBuffer, 0);
                byte[] buffer = new byte[imgSize];

                int total = 0;
                while (total < imgSize)
                {
                    int received = stream.Read(buffer, total, imgSize - total);
                    if (received <= 0) break;
                    total += received;
                }

                // A body cut short by a closed stream ends the loop.
                if (total != imgSize) break;

                // The previous texture and sprite are destroyed before replacing them so a new one
                // per frame does not pile up.
                if (currentTexture != null)
                    Destroy(currentTexture);
                if (currentSprite != null)
                    Destroy(currentSprite);

                // 2x2 is only an initial size, since LoadImage resizes the texture to the decoded
                // image. If decoding fails, no sprite is built for this frame.
                currentTexture = new Texture2D(2, 2);
                if (currentTexture.LoadImage(buffer))
                {
                    Sprite sprite = Sprite.Create(
                        currentTexture,
                        new Rect(0, 0, currentTexture.width, currentTexture.height),
                        new Vector2(0.5f, 0.5f)
                    );
                    currentSprite = sprite;

                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = sprite;
                        spriteRenderer.color = Color.white;
                        spriteRenderer.sortingOrder = 100;
                        spriteRenderer.enabled = true;
                    }
                    else
                    {
                        Debug.LogWarning("⚠️ spriteRenderer가 null 상태입니다 (수신 루프)");
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("❌ 수신 중 오류 발생: " + e.Message);
                break;
            }

            // Yields after each image, so at most one image is handled per rendered frame.
            yield return null;
        }

        Debug.LogWarning("📴 수신 루프 종료됨");
    }

    void OnApplicationQuit()
    {
        // Both are null when the connection failed, hence the null-conditional calls.
        stream?.Close();
        client?.Close();

        if (currentTexture != null)
        {
            Destroy(currentTexture);
            currentTexture = null;
        }

        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
