using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;// Potřebné pro List<>
using System.Text; // Potřebné pro UTF8 encoding

// --- Datové třídy pro parsování JSON odpovědí ---
// Fungují pro JsonUtility.FromJson
[System.Serializable]
public class PingResponse
{
    /// <summary>
    /// JsonUtility matches JSON keys to fields by exact name, so these snake_case field names must
    /// stay identical to the server's keys.
    /// </summary>
    public string status;
    public string platform;
    public bool is_linux_detected;
}

[System.Serializable]
public class WifiNetwork
{
    public string ssid;
    public string signal;
}

// Wrapper pro deserializaci JSON pole - vyžaduje JsonUtility
[System.Serializable]
public class WifiNetworkListWrapper
{
    // Název proměnné 'networks' musí odpovídat klíči v JSONu,
    // pokud server vrací vnější objekt. Jinak je můžeš zrušit a
    // parsovat přímo pole pomocí pomocné metody nebo změnou serveru.
    // Pro jednoduchost necháme wrapper via server.
    public List<WifiNetwork> networks;
}


[System.Serializable]
public class WifiConnectPayload
{
    public string ssid;
    public string password;
}

[System.Serializable]
public class WifiConnectResponse
{
    public string status;
    public string message; // Přidáno pro případ chyby
    public string command; // Už ne tak relevantní, ale nechme
    public string output;
    public string error;
    public VpnRestartResponse vpn_restart; // Napojíme na VPN restart výsledek
}

[System.Serializable]
public class BatteryStatusResponse
{
    public string status; // "ok", "ok_mock", "shutdown_initiated", "shutdown_initiated_mock", "error", "disabled"
    public float capacity = -1; // Inicializace na -1 pro indikaci nenačtení nebo chyby
    public bool plugged_in = false;
    public string error; // Pro případ chybové odpovědi
    public float voltage = -1; // Indikace nenačtení v případě error/mock
    public string reason; // Důvod shutdownu, pokud status je "shutdown_initiated"
}

[System.Serializable]
public class LedFillPayload
{
    public int[] color;
    public int r;
    public int g;
    public int b;
}


[System.Serializable]
public class LedFillResponse
{
    public string status;
    public string message;
    public string command; // Už ne tak relevantní
    public string output;
    public string error;
}

// Struktura pro výsledek VPN restartu vnořená v wifi/connect odpovědi
[System.Serializable]
public class VpnRestartResponse
{
    public string status;
    public string output;
}


// --- Hlavní skript pro volání API ---
// Připojit k GameObjectu ve scéně (např. Ikonka v UI)
public class ApiService : MonoBehaviour
{
    private static ApiService instance; // Instance pro Singleton pattern
    public float CurrentBatteryCapacity { get; private set; } = -1f; // Default to -1 (unknown)
    public bool IsDevicePluggedIn { get; private set; } = false;   // Default to false

    // Zajištění opravdu jen jedné instance (Singleton)
    public static ApiService Instance
    {
        get
        {
            // Unity's overloaded equality applies here, so an ApiService destroyed along with its
            // scene also reads as null and triggers a new lookup.
            if (instance == null)
            {
                instance = FindObjectOfType<ApiService>();
                // Pokud ApiService není ve scéně, vytvoř ho
                if (instance == null)
                {
                    GameObject go = new GameObject("ApiService_Singleton");
                    // AddComponent runs Awake before it returns, and that Awake already sets
                    // instance to this same component, so the two assignments agree.
                    instance = go.AddComponent<ApiService>();
                    Debug.Log("ApiService Singleton created dynamically.");
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Static, so subscriptions outlive any single ApiService instance. It is raised only from
    /// GetBatteryStatus, and only for accepted statuses.
    /// </summary>
    public static event Action<float, bool> OnBatteryStatusUpdated;
    // Nastavení URL vašeho serveru
    // Pro PC: http://localhost:8080
    // Pro Pi (pokud Unity běží na stejném Pi): http://localhost:8080 nebo http://127.0.0.1:8080
    // Pro Pi (pokud Unity běží na jiném zařízení v síti): http://<IP_adresa_Pi>:8080
    private string baseUrl = "http://localhost:8080";
    
    void Awake()
    {
        // Nastavení instance pro Singleton
        if (instance == null)
        {
            // The first ApiService to awake becomes the instance. Without DontDestroyOnLoad it
            // goes away with its scene, and the getter then finds or creates a new one.
            instance = this;
            // Není třeba DontDestroyOnLoad, pokud je tento objekt na první scéně
        }
        else if (instance != this)
        {
            Debug.LogWarning("ApiService: Instance already exists, destroying duplicate!");
            Destroy(gameObject);
        }
    }

    public void GetPing()
    {
        // The callback also runs after a failed request, with whatever body text came back, which
        // may be null or empty.
        StartCoroutine(GetRequestCoroutine(baseUrl + "/ping", (jsonResponse) =>
        {
            var response = JsonUtility.FromJson<PingResponse>(jsonResponse);
            if (response != null)
            {
                Debug.Log($"Ping Status: {response.status}, Platform: {response.platform}, Linux Detected: {response.is_linux_detected}");
            }
        }));
    }

    public void GetWifiScan()
    {
        StartCoroutine(GetRequestCoroutine(baseUrl + "/wifi/scan", (jsonResponse) =>
        {
            // The scan endpoint returns a bare JSON array, and JsonUtility cannot parse one at top
            // level, so JsonHelper wraps it first.
            WifiNetwork[] networks = JsonHelper.FromJsonArray<WifiNetwork>(jsonResponse);

            if (networks != null && networks.Length > 0)
            {
                Debug.Log("Available Wi-Fi Networks:");
                foreach (WifiNetwork network in networks)
                {
                    Debug.Log($"- SSID: {network.ssid}, Signal: {network.signal}");
                }
            }
            else
            {
                Debug.LogWarning("Could not parse Wi-Fi scan response or no networks found.");
                // An empty or unparseable array may really be an error object, so it is reread as
                // WifiConnectResponse only to pick up message and output.
                WifiConnectResponse errorResponse = JsonUtility.FromJson<WifiConnectResponse>(jsonResponse);
                 if (errorResponse != null && !string.IsNullOrEmpty(errorResponse.message)) {
                     Debug.LogError($"Wi-Fi Scan Error: {errorResponse.message} (Details: {errorResponse.output})");
                 } else if (!string.IsNullOrEmpty(jsonResponse)) {
                     Debug.LogError($"Wi-Fi Scan raw error response: {jsonResponse}");
                 }
            }
        }));
    }

    public void PostWifiConnect(string ssid, string password)
    {
        if (string.IsNullOrEmpty(ssid))
        {
            Debug.LogError("SSID cannot be empty for Wi-Fi connect.");
            return;
        }

        var payload = new WifiConnectPayload { ssid = ssid, password = password };
        string jsonPayload = JsonUtility.ToJson(payload);

        StartCoroutine(PostRequestCoroutine(baseUrl + "/wifi/connect", jsonPayload, (jsonResponse) =>
        {
            var response = JsonUtility.FromJson<WifiConnectResponse>(jsonResponse);
            if (response != null)
            {
                 Debug.Log($"Wifi Connect Status: {response.status}");
                 // Status strings must match the server exactly. This endpoint's mock value is
                 // "mock_ok", while the battery endpoint uses "ok_mock".
                 if (response.status == "ok" || response.status == "mock_ok") // Přidáno mock_ok
                 {
                     Debug.Log($"Output: {response.output}");
                     // vpn_restart is read with ?. so a response without that object still gets
                     // logged.
                     Debug.Log($"VPN Restart Status: {response.vpn_restart?.status}, Output: {response.vpn_restart?.output}");
                 }
                 else
                 {
                     Debug.LogError($"Wifi Connect Error: {response.output} (Message: {response.message})");
                 }
            }
        }));
    }

    public void GetBatteryStatus() {
        StartCoroutine(GetRequestCoroutine(baseUrl + "/battery/status", (jsonResponse) => {
            // A failed request can hand over null or empty text, so it is rejected here before
            // parsing.
            if (string.IsNullOrEmpty(jsonResponse)) {
                Debug.LogError("GetBatteryStatus: Received null or empty response from server.");
                return;
            }

            BatteryStatusResponse response = null;
            try {
                // JsonUtility reports malformed JSON with ArgumentException, and only that type is
                // caught.
                response = JsonUtility.FromJson<BatteryStatusResponse>(jsonResponse);
            } catch (System.ArgumentException jsonEx) {
                Debug.LogError($"GetBatteryStatus: Failed to parse JSON. Error: {jsonEx.Message}. JSON: {jsonResponse}");
                return;
            }

            if (response != null) {
                Debug.Log($"Battery API Response: Status='{response.status}', Capacity='{response.capacity}', PluggedIn='{response.plugged_in}', Error='{response.error}'");

                // Shutdown statuses still carry capacity and plug state, so they update the cached
                // values just like a normal reading.
                if (response.status == "ok" || response.status == "ok_mock" || response.status == "shutdown_initiated" || response.status == "shutdown_initiated_mock") {
                    CurrentBatteryCapacity = response.capacity;
                    IsDevicePluggedIn = response.plugged_in;
                    Debug.Log($"Battery Status Updated in ApiService: Capacity = {CurrentBatteryCapacity}%, PluggedIn = {IsDevicePluggedIn}");
                    
                    // Subscribers are notified only after both properties hold the new values, and
                    // before the shutdown warning is logged.
                    OnBatteryStatusUpdated?.Invoke(CurrentBatteryCapacity, IsDevicePluggedIn);
    
                    if (response.status == "shutdown_initiated" || response.status == "shutdown_initiated_mock") {
                         Debug.LogWarning($"SHUTDOWN INITIATED! Reason: {response.reason}, Voltage: {response.voltage}V");
                    }
                } else if (!string.IsNullOrEmpty(response.error)) {
                    // Any status outside the four above leaves CurrentBatteryCapacity and
                    // IsDevicePluggedIn at their last accepted values, or at -1 and false if none
                    // has arrived yet.
                    Debug.LogError($"GetBatteryStatus: Error reported by API: {response.error}");
                } else {
                    Debug.LogWarning($"GetBatteryStatus: Received response with unhandled status '{response.status}'. Data: {jsonResponse}");
                }
            } else {
                Debug.LogError($"GetBatteryStatus: Failed to parse JSON response or response was null. Raw response: {jsonResponse}");
            }
        }));
    }
    public void PostLedFill(int r, int g, int b)
    {
        // The server receives the channels as separate r, g and b fields; the color array is not
        // set here.
        var payload = new LedFillPayload { r = r, g = g, b = b };
        string jsonPayload = JsonUtility.ToJson(payload);

        StartCoroutine(PostRequestCoroutine(baseUrl + "/led/fill", jsonPayload, (jsonResponse) =>
        {
            var response = JsonUtility.FromJson<LedFillResponse>(jsonResponse);
            if (response != null)
            {
                Debug.Log($"LED Fill Status: {response.status}, Message: {response.message}");
            }
        }));
    }
    
    // Metoda pro nastavení červené barvy
    public void SetLedRed() 
    {
        PostLedFill(255, 0, 0); 
    }
    
    // Metoda pro nastavení zelené barvy
    public void SetLedGreen() 
    {
        PostLedFill(0, 255, 0); 
    }
    
    // Metoda pro nastavení modré barvy
    public void SetLedBlue() 
    {
        PostLedFill(0, 0, 255); 
    }
    
    // Metoda pro vypnutí/černou barvu
    public void SetLedOff() 
    {
        PostLedFill(0, 0, 0); 
    }

    // --- Pomocné Coroutiny pro WWW požadavky ---

    private IEnumerator GetRequestCoroutine(string url, Action<string> callback)
    {
        // Použijte 'using' pro automatické uvolnění prostředků
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
             // Nastavení timeoutu (volitelné)
            webRequest.timeout = 10; // 10 sekund timeout

            // The timeout above is in seconds. A timeout ends with a non-Success result and takes
            // the error branch.
            Debug.Log($"Sending GET request to: " + url);
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                // The body is still passed on, because the server may send a JSON error object
                // together with a non-2xx code.
                Debug.LogError($"Error on GET {url}: {webRequest.error} (Code: {webRequest.responseCode})");
                 // Vyvolá callback i v případě chyby, aby uživatel mohl handle chybu v callbacku
                callback?.Invoke(webRequest.downloadHandler?.text); // Pokusíme se vrátit text chyby
            }
            else
            {
                Debug.Log($"Received from GET {url}: " + webRequest.downloadHandler.text);
                // Vyvolá callback s odpovědí
                callback?.Invoke(webRequest.downloadHandler.text);
            }
        } // UnityWebRequest uvolní prostředky na konci 'using' bloku
    }


    private IEnumerator PostRequestCoroutine(string url, string jsonPayload, Action<string> callback)
    {
        // Použijte 'using' pro automatické uvolnění prostředků
        using (UnityWebRequest webRequest = new UnityWebRequest(url, "POST"))
        {
            // Callers always pass ToJson output here, so the payload is never null.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            // The (url, method) constructor attaches no download handler. Without this buffer,
            // downloadHandler would be null and no response text could be read.
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            // This makes the server see JSON rather than the raw upload handler's default content
            // type.
            webRequest.SetRequestHeader("Content-Type", "application/json");
            // Nastavení timeoutu (volitelné)
             webRequest.timeout = 10; // 10 sekund timeout

            Debug.Log($"Sending POST request to: " + url);
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Error on POST {url}: {webRequest.error} (Code: {webRequest.responseCode})");
                 // Vyvolá callback i v případě chyby
                callback?.Invoke(webRequest.downloadHandler?.text); // Pokusíme se vrátit text chyby
            }
            else
            {
                Debug.Log($"Received from POST {url}: " + webRequest.downloadHandler.text);
                // Vyvolá callback s odpovědí
                 callback?.Invoke(webRequest.downloadHandler.text);
            }
        } // UnityWebRequest uvolní prostředky na konci 'using' bloku
    }
}

// Pomocná statická třída pro JsonUtility, protože ta neumí parsovat pole přímo.
public static class JsonHelper
{
    public static T[] FromJsonArray<T>(string json)
    {
        // Null here makes GetWifiScan treat the reply as having no networks.
        if (string.IsNullOrEmpty(json)) return null; // Prázdná odpověď (např. chyba spojení) není pole
        // Example: [{"ssid":"A","signal":"70"}] becomes { "items": [{"ssid":"A","signal":"70"}]},
        // which maps onto Wrapper<T>.items.
        string newJson = "{ \"items\": " + json + "}";
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
        // If the reply is an object without an items key, the caller sees no networks and falls
        // back to its error handling.
        return wrapper?.items;
    }

    [System.Serializable]
    private class Wrapper<T>
    {
        /// <summary>
        /// The field name items must match the key added in FromJsonArray.
        /// </summary>
        public T[] items;
    }
}
