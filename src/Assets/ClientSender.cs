using UnityEngine;
using System.Net.Sockets;
using System.Text;


/*      Do Unity (ClientSender.cs):

        Skript, který pošle zprávu na server.

        Nastavení správné IP adresy serveru.

        Poslání textové zprávy přes TCP */
public class ClientSender : MonoBehaviour
{
    // Proměnné pro IP adresu a port serveru
    private string serverIP = "127.0.0.1"; // Zde nastavte správnou IP adresu serveru
    private int serverPort = 5000; // Zde nastavte správný port serveru

    // Funkce pro odeslání zprávy na server
    public void SendMessageToServer(string message)
    {
        // Connecting and writing are synchronous, so the calling frame waits until both finish or
        // fail.
        try
        {
            // Vytvoření spojení se serverem
            using (TcpClient client = new TcpClient(serverIP, serverPort))
            {
                // Each call opens its own connection and sends raw UTF-8 with no length or
                // terminator, so the server finds the end of the message only when the socket
                // closes.
                NetworkStream stream = client.GetStream();

                // Převod zprávy na byty a odeslání na server
                byte[] data = Encoding.UTF8.GetBytes(message);
                stream.Write(data, 0, data.Length);
            }

            Debug.Log("Zpráva poslána: " + message);
        }
        catch (SocketException)
        {
            Debug.LogError("Nepodařilo se připojit k serveru.");
        }
    }

    // Pošle zprávu při startu (pro testování)
    void Start()
    {
        SendMessageToServer("Ahoj ze Unity!"); // Pošleme zprávu ihned po spuštění
    }
}
