using UnityEngine;
using UnityEngine.UI; // To work with RawImage
using System.IO;
using System.Net;          // For UdpClient, IPEndPoint
using System.Net.Sockets;  // For UdpClient
using System.Threading;
using System.Collections;

/// <summary>
/// Receives one JPEG per UDP datagram on listenPort on a background thread and shows the newest
/// frame in the RawImage. Space saves a screenshot and triggers FoodConector.
/// </summary>
public class UdpCamFixed : MonoBehaviour
{
    private RawImage img;

    public int listenPort = 5000;
    public FoodConector foodConector;

    public int textureWidth = 480;
    public int textureHeight = 480;

    private Texture2D frameTexture;
    private bool isAnalyzing = false;

    // Received frame data
    private object frameLock = new object();
    /// <summary>
    /// Written by the receive thread and read by the main thread, always under frameLock. Only the
    /// newest frame is kept, so a frame overwritten before LateUpdate is never shown.
    /// </summary>
    private byte[] latestFrameData = null;
    private UdpClient udpClient;
    private Thread receiveThread;
    private bool receiving = false;

    void OnEnable()
    {
        // Get RawImage reference
        img = GetComponent<RawImage>();
        
        // Initialize the texture with the correct format
        frameTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, false);
        img.texture = frameTexture;
        
        // Start the UDP receiver
        StartReceiver();
    }
    
    void OnDisable()
    {
        StopReceiver();
        Destroy(frameTexture); // OnEnable creates a new one
    }

    void Update()
    {
        // Check for space key press to trigger screenshot and analysis
        if (Input.GetKeyDown(KeyCode.Space) && !isAnalyzing)
        {
            StartCoroutine(TakeAndAnalyzeScreenshot());
        }
    }

    void LateUpdate()
    {
        // LoadImage decodes the received JPEG frame
        byte[] frameData;
        // Taking and clearing the frame under the lock means each frame is decoded once, and the
        // decode runs outside the lock.
        lock (frameLock) { frameData = latestFrameData; latestFrameData = null; }
        if (frameData != null)
        {
            // LoadImage resizes the texture to the decoded image, so textureWidth and
            // textureHeight set only its starting size.
            bool ok = frameTexture.LoadImage(frameData);
            Debug.Log($"MJPEG decode success: {ok} | Bytes: {frameData.Length}");

            if (ok)
            {
                frameTexture.Apply();
                img.texture = frameTexture;
            }
            else
            {
                Debug.LogWarning("Failed to decode MJPEG frame.");
            }
        }
    }

    // --- UDP Receive Logic ---

    void StartReceiver()
    {
        udpClient = new UdpClient(listenPort);
        // 1 << 13 = 8192 bytes of OS queue. Datagrams that arrive while it is full are dropped.
        udpClient.Client.ReceiveBufferSize = 1 << 13; // Reasonable buffer size to prevent socket errors
        receiving = true;

        receiveThread = new Thread(() =>
        {
            while (receiving)
            {
                // Close in StopReceiver makes the blocked Receive throw. The empty catch swallows
                // that, and the loop ends once receiving is false.
                try
                {
                    IPEndPoint e = new IPEndPoint(IPAddress.Any, listenPort);
                    IPEndPoint drainEP = new IPEndPoint(IPAddress.Any, listenPort);

                    // Drain the OS receive queue: keep only the newest datagram
                    while (udpClient.Available > 0)
                        udpClient.Receive(ref drainEP);

                    // Block until we receive the next (newest) datagram
                    byte[] data = udpClient.Receive(ref e);

                    lock (frameLock)
                    {
                        latestFrameData = data;
                    }
                }
                catch { }
            }
        });

        // A background thread does not keep the process alive on exit.
        receiveThread.IsBackground = true;
        receiveThread.Start();
    }

    void StopReceiver()
    {
        receiving = false;

        // Close comes before Join so the blocked Receive returns and the thread can see receiving
        // == false. Join waits at most 500 ms.
        try { udpClient?.Close(); } catch { }
        try { receiveThread?.Join(500); } catch { }

        udpClient = null;
        receiveThread = null;
    }

    // --- Screenshot and Analysis Logic ---

    private IEnumerator TakeAndAnalyzeScreenshot()
    {
        // isAnalyzing blocks repeated Space presses only until StartAnalyzeImage is called, not
        // until the server answers.
        isAnalyzing = true;

        // Take and analyze the screenshot
        yield return CaptureScreenshot();

        // After capturing the screenshot, start the analysis by calling StartAnalyzeImage from FoodConector
        foodConector.StartAnalyzeImage();

        // Reset flags after analysis is triggered
        ResetAfterAnalysis();

        Transform parentTransform = this.transform.parent;

        if (parentTransform != null) // Check if the object has a parent
        {
            // Deactivating the parent also disables this component. OnDisable then stops the
            // receiver and destroys frameTexture.
            parentTransform.gameObject.SetActive(false); // Deactivate the parent GameObject
        }
    }

    /// <summary>
    /// ReadPixels must run after WaitForEndOfFrame. It copies the bottom-left textureWidth ×
    /// textureHeight region of the screen, not the received frame.
    /// </summary>
    private IEnumerator CaptureScreenshot()
    {
        // Wait until the frame has completed rendering
        yield return new WaitForEndOfFrame();

        // Capture the screenshot with the texture size
        Texture2D screenshot = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, false);
        screenshot.ReadPixels(new Rect(0, 0, textureWidth, textureHeight), 0, 0);
        screenshot.Apply();

        // Define the folder and file name
        string folderPath = Path.Combine(Application.dataPath, "Images");
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        // The fixed name is overwritten each time. FoodConector picks this file only if it is the
        // first image the folder lists.
        string filePath = Path.Combine(folderPath, "screenshot.png");
        File.WriteAllBytes(filePath, screenshot.EncodeToPNG());
        // Texture2D is not garbage-collected, so the temporary screenshot texture is destroyed
        // here.
        Destroy(screenshot);

        Debug.Log("Screenshot saved to: " + filePath);
    }

    private void ResetAfterAnalysis()
    {
        isAnalyzing = false;
        Debug.Log("Ready for the next analysis.");
    }
}
