using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using Newtonsoft.Json;

/// <summary>
/// Takes the first image in the Images folder under Application.dataPath and posts it to serverURL.
/// On a response of Food == "Ano" it raises SendFoodForBar and starts a cooldown of
/// cooldownDuration seconds.
/// </summary>
public class FoodConector : MonoBehaviour
{
    [SerializeField] private string serverURL = "http://10.53.26.211:5000/analyze_image";
    private string imagesFolderPath;
    private bool isCooldownActive = false; // Cooldown flag
    /// <summary>
    /// The cooldown is counted in Update with Time.deltaTime, so it advances only while this
    /// component is updating and follows Time.timeScale.
    /// </summary>
    private float cooldownDuration = 3600f;  // 1 hour in seconds
    private float cooldownElapsed = 0f;  // Time elapsed since cooldown started

    // Define a class that matches the structure of the JSON response
    [System.Serializable]
    public class FoodResponse
    {
        public string Food;
    }

    void Start()
    {
        // Define the folder path
        imagesFolderPath = Path.Combine(Application.dataPath, "Images");
    }

    void Update()
    {
        // Update the cooldown timer if cooldown is active
        if (isCooldownActive)
        {
            // Time.deltaTime is scaled time, so a paused game (timeScale 0) does not run the
            // cooldown down.
            cooldownElapsed += Time.deltaTime;

            if (cooldownElapsed >= cooldownDuration)
            {
                // Cooldown finished
                isCooldownActive = false;
                cooldownElapsed = 0f;
                Debug.Log("Cooldown ended. You can now send food again.");
            }
        }
    }

    // Public method to trigger the image analysis
    public void StartAnalyzeImage()
    {
        // Only the cooldown gates a new upload. The cooldown starts only after a positive
        // response, so calls made before a response arrives each send their own request.
        if (!isCooldownActive) // Check if cooldown is not active
        {
            StartCoroutine(FindAndAnalyzeImage());
        }
        else
        {
            // If cooldown is active, log the remaining time
            LogCooldownTimeRemaining();
        }
    }

    // Log remaining cooldown time
    private void LogCooldownTimeRemaining()
    {
        float remainingTime = cooldownDuration - cooldownElapsed;
        // N0 rounds to whole seconds with a group separator, e.g. 3600 - 12.4 = 3587.6 logs
        // "3,588" (the separator depends on the culture).
        Debug.Log($"Please wait {remainingTime:N0} more seconds to analyze food again.");
    }

    /// <summary>
    /// This is a static event, so it outlives any instance. Subscribers must remove themselves, as
    /// FoodManager does in OnDestroy.
    /// </summary>
    public static event System.Action SendFoodForBar;

    public BehaviorHandler behaviorHandler;


    private IEnumerator FindAndAnalyzeImage()
    {
        // Get the first image path from the folder
        string imagePath = GetFirstImagePath();

        if (string.IsNullOrEmpty(imagePath))
        {
            Debug.Log("Žádný obrázek nenalezen.");
            yield break;
        }

        Debug.Log("Nalezen obrázek: " + imagePath);
        yield return AnalyzeImage(imagePath);
    }

    private string GetFirstImagePath()
    {
        // Get the first valid image file from the folder
        string[] validExtensions = new string[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };
        // This throws DirectoryNotFoundException if the folder does not exist yet. UdpCamFixed
        // creates it when it first saves a screenshot. The files come back in the order the file
        // system returns them, so "first" means first in that order.
        string[] files = Directory.GetFiles(imagesFolderPath);

        foreach (string file in files)
        {
            // The extension is lowercased so ".JPG" matches ".jpg".
            string extension = Path.GetExtension(file).ToLower();

            if (System.Array.Exists(validExtensions, ext => ext == extension))
            {
                return file; // Return the first valid image
            }
        }
        return null; // No valid image found
    }

    private IEnumerator AnalyzeImage(string imagePath)
    {
        if (!File.Exists(imagePath))
        {
            Debug.LogError("Image file not found at path: " + imagePath);
            yield break;
        }

        // Load the image
        byte[] imageBytes = File.ReadAllBytes(imagePath);
        Debug.Log("Image read successfully!");

        // Send to server
        Debug.Log("Sending image to server...");

        WWWForm form = new WWWForm();
        // The part is always named uploaded_image.jpg with type image/jpeg, whatever the file's
        // extension. The bytes are sent unchanged.
        form.AddBinaryData("file", imageBytes, "uploaded_image.jpg", "image/jpeg");

        // The using block disposes the request once the coroutine leaves it, after the response
        // has been read.
        using (UnityWebRequest www = UnityWebRequest.Post(serverURL, form))
        {
            yield return www.SendWebRequest();  // Send the request and wait for the response

            // Check for connection errors
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Error sending image to server: " + www.error);
            }
            else
            {
                Debug.Log("Image uploaded successfully.");
                Debug.Log("Response from server: " + www.downloadHandler.text); // Print the response

                // Try to parse the response into a FoodResponse object
                try
                {
                    // Deserialize the outer string first
                    string intermediateString = JsonConvert.DeserializeObject<string>(www.downloadHandler.text);

                    // Now deserialize the intermediate string into the actual FoodResponse object
                    Debug.Log("Intermediate string: " + intermediateString);
                    // The body is JSON-encoded twice. The raw text "\"{\\\"Food\\\":
                    // \\\"Ano\\\"}\"" becomes {"Food": "Ano"} after the first pass and a
                    // FoodResponse after the second.
                    FoodResponse foodResponse = JsonConvert.DeserializeObject<FoodResponse>(intermediateString);

                    // The match is exact and case-sensitive. A null response, a missing Food or
                    // any other value takes the noFood branch. A parse failure goes to the catch
                    // instead and sets nothing.
                    if (foodResponse != null && foodResponse.Food == "Ano") // If food is recognized
                    {
                        Debug.Log("Poslání jídla");
                        SendFoodForBar?.Invoke();
                        // The cooldown starts only on recognised food, so a miss can be retried at
                        // once.
                        StartCooldown(); // Start cooldown
                    }
                    else
                    {
                        BehaviorHandler.Instance.noFood = true;
                        Debug.Log("Jídlo nebylo nalezeno.");
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Failed to parse JSON response: " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Calling this again restarts the full duration from zero.
    /// </summary>
    private void StartCooldown()
    {
        isCooldownActive = true;
        cooldownElapsed = 0f;  // Reset the cooldown timer
        Debug.Log("Cooldown started for 1 hour.");
    }
}
