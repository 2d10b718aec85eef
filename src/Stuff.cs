/*
 * Plain serializable data shapes for JSON requests and responses: ping, Wi-Fi networks and
 * connect, VPN restart, battery status and LED fill. Field names, snake_case ones included, serve
 * as the JSON keys, since no attributes rename them.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class PingResponse
{
    public string status;
    public string platform;
    public bool is_linux_detected;
}

[Serializable]
public class WifiNetwork
{
    public string ssid;
    public string signal;
}

[Serializable]
public class WifiConnectPayload
{
    public string ssid;
    public string password;
}

[Serializable]
public class VpnRestartInfo
{
    public string status;
    public string output;
}

[Serializable]
public class WifiConnectResponse
{
    public string status;
    public string output;
    /// <summary>
    /// Nested object carrying the VPN restart result inside a connect response.
    /// </summary>
    public VpnRestartInfo vpn_restart;
    public string message;
}

[Serializable]
public class BatteryStatusResponse
{
    public string status;
    public float capacity;
    public float voltage;
    public bool plugged_in;
    public string reason;
    public string error;
}

[Serializable]
public class LedFillPayload
{
    /// <summary>
    /// Colour channels are plain ints, and no range is enforced here.
    /// </summary>
    public int r;
    public int g;
    public int b;
}

[Serializable]
public class LedFillResponse
{
    public string status;
    public string message;
}
