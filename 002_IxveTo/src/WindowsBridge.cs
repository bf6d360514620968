/*
 * Hosts a named pipe server that a Flutter client connects to, and carries text both ways for
 * CommunicationManager. When communication is enabled, Start loops until shutdown. Each pass
 * creates a single-instance pipe, waits for a client, starts the handshake, and reads until the
 * client leaves; the pipe is then disposed and a fresh one waits. Each read is stored as one
 * pending message, which Update hands to keyword routing into CommunicationManager or to a quit.
 * SendToFlutter writes UTF-8 text on the current pipe, and OnApplicationQuit sends a last notice
 * and stops the loop.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public class WindowsBridge : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. CommunicationManager sends through it and logs an error when it is null.
    /// </summary>
    public static WindowsBridge Instance;
    /// <summary>
    /// A client must open this exact pipe name to connect.
    /// </summary>
    const string PIPE_NAME = "FlutterUnityPipe";

    private NamedPipeServerStream pipeServer;
    /// <summary>
    /// Set only in OnApplicationQuit, and it ends both the accept loop in Start and ReadLoop.
    /// </summary>
    private bool shuttingDown = false;
    /// <summary>
    /// This flag and _incomingMessage form a one-slot mailbox between ReadLoop and Update. A second
    /// read before the next frame replaces a message that has not been handled yet.
    /// </summary>
    private bool _hasNewMessage = false;
    private string _incomingMessage = "";

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        Debug.Log("🔷 [NamedPipeServer] Awake called. Instance set.");
    }

    async void Start()
    {
        Debug.Log("🔷 [NamedPipeServer] Start called.");

        // With the manager missing or communication disabled, no pipe is ever opened.
        if (CommunicationManager.Instance != null && CommunicationManager.Instance.isCommunicate)
        {
            // runInBackground keeps frames, and so the message handling in Update, running while
            // the Flutter window has focus.
            Application.runInBackground = true;
            Debug.Log("🔷 [NamedPipeServer] Communication ENABLED. Starting Server Loop...");

            while (!shuttingDown)
            {
                Debug.Log("🔷 [NamedPipeServer] Creating new Pipe Stream...");
                // One server instance allows one client at a time, and Asynchronous opens the pipe
                // for the overlapped I/O used by the awaited calls below.
                pipeServer = new NamedPipeServerStream(
                    PIPE_NAME,
                    PipeDirection.InOut,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous
                );

                try
                {
                    Debug.Log("⏳ [NamedPipeServer] Waiting for Flutter connection...");
                    await pipeServer.WaitForConnectionAsync();

                    Debug.Log("✅ [NamedPipeServer] Flutter Connected! 🚀");

                    Debug.Log("👉 [NamedPipeServer] Calling CommunicationManager.OnFlutterConnected()...");
                    // Every new connection restarts the handshake, so reconnecting sends the
                    // user-details request again.
                    CommunicationManager.Instance.OnFlutterConnected();   // ✅ EXISTING LOGIC

                    Debug.Log("📥 [NamedPipeServer] Starting ReadLoop...");
                    // Returns when the client disconnects, a read fails or shutdown starts. The
                    // finally block then disposes this pipe and the loop creates the next one.
                    await ReadLoop();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("⚠️ [NamedPipeServer] Error: " + e.Message);
                }
                finally
                {
                    Debug.Log("🛑 [NamedPipeServer] Pipe session ended. Cleaning up.");
                    CleanupPipe();
                }
            }
        }
        else
        {
            Debug.Log("⚠️ [NamedPipeServer] Communication is DISABLED in Manager.");
        }
    }

    void Update()
    {
        if (_hasNewMessage)
        {
            string json = _incomingMessage;
            _hasNewMessage = false;

            Debug.Log($"🔄 [NamedPipeServer] Processing Message on Main Thread: '{json}'");
            // Messages are handled here, from Update, rather than inside ReadLoop, so each one is
            // processed at most once per frame.
            HandleIncomingMessage(json);
        }
    }

    private void HandleIncomingMessage(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            Debug.LogWarning("⚠️ [NamedPipeServer] Received Empty JSON string.");
            return;
        }

        // Check for keywords in JSON to decide which function to call
        if (json.Contains("user_id"))
        {
            Debug.Log("✅ [NamedPipeServer] Routing to UserDetails handler.");
            CommunicationManager.Instance.GetUserDetailsFromFlutter(json);
        }
        else if (json.Contains("scene_name"))
        {
            Debug.Log("✅ [NamedPipeServer] Routing to SceneDetails handler.");
            CommunicationManager.Instance.LoadSceneFromFlutter(json);
        }
        else if (json == "exit")
        {
            Debug.Log("🛑 [NamedPipeServer] EXIT command received. Quitting Application.");
            Application.Quit();
        }
        else
        {
            Debug.LogWarning($"❓ [NamedPipeServer] Unknown message format: {json}");
        }
    }

    private async Task ReadLoop()
    {
        // Each read of up to 4096 bytes is treated as one whole message; nothing joins or splits
        // messages across reads.
        byte[] buffer = new byte[4096];

        while (pipeServer != null && pipeServer.IsConnected && !shuttingDown)
        {
            int bytes = 0;
            try
            {
                bytes = await pipeServer.ReadAsync(buffer, 0, buffer.Length);
            }
            catch
            {
                Debug.LogError("❌ [NamedPipeServer] Read Failed (Pipe Broken).");
                break;
            }

            // A zero-byte read means the client closed its end of the pipe.
            if (bytes == 0)
            {
                Debug.Log("⚠️ [NamedPipeServer] 0 Bytes read. Client Disconnected.");
                break;
            }

            // Trim removes surrounding whitespace and newlines, so exit followed by a newline
            // still matches the exit check.
            string json = Encoding.UTF8.GetString(buffer, 0, bytes).Trim();
            Debug.Log($"📨 [NamedPipeServer] RAW DATA RECEIVED: {json}");

            _incomingMessage = json;
            _hasNewMessage = true;
        }
    }

    /// <summary>
    /// async void: callers carry on at once and cannot await this method or catch its failures, and
    /// only IOException is caught here.
    /// </summary>
    public async void SendToFlutter(string message)
    {
        if (pipeServer == null || !pipeServer.IsConnected)
        {
            Debug.LogWarning("⚠️ [NamedPipeServer] Cannot send. Pipe NOT Connected.");
            return;
        }

        try
        {
            Debug.Log($"📤 [NamedPipeServer] Sending to Flutter: '{message}'");
            byte[] data = Encoding.UTF8.GetBytes(message);
            await pipeServer.WriteAsync(data, 0, data.Length);
            await pipeServer.FlushAsync();
            Debug.Log("✅ [NamedPipeServer] Send Complete.");

            // Sending either of these exact texts ends the app after the write and flush complete;
            // a failed write skips the quit.
            if (message == "QuitApplication" || message == "Car Selected")
            {
                Application.Quit();
            }
        }
        catch (IOException e)
        {
            Debug.LogError($"❌ [NamedPipeServer] Write Error: {e.Message}");
        }
    }

    private void CleanupPipe()
    {
        // The null-conditional dispose lets this run both from the loop's finally block and from
        // OnApplicationQuit.
        pipeServer?.Dispose();
        pipeServer = null;
    }

    void OnApplicationQuit()
    {
        Debug.Log("🛑 [NamedPipeServer] Application Quitting.");
        // The final notice is started before the flag is set and the pipe is cleaned up, and
        // nothing here waits for the write to finish.
        SendToFlutter("Application Quitted");
        shuttingDown = true;
        CleanupPipe();
    }
}
