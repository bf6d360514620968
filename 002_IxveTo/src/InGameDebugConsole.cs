/*
 * Captures every Unity log message while enabled. It keeps colour-tagged copies in memory and
 * appends plain lines to GameLog.txt under the persistent data path. Awake keeps a single instance
 * and starts a fresh file. OnEnable and OnDisable attach and detach HandleLog from
 * Application.logMessageReceived, and each message then passes through HandleLog into both stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro; // Ensure you have TextMeshPro installed
using UnityEngine;
using UnityEngine.UI;

public class InGameDebugConsole : MonoBehaviour
{
    [Header("Settings")]
    private List<string> logs = new List<string>();
    private string logFilePath;

    // Singleton for easy access
    public static InGameDebugConsole Instance { get; private set; }

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Set file path to Persistent Data Path (accessible on iPad/Android)
        // Windows Path: C:\Users\Username\AppData\LocalLow\DefaultCompany\Project\GameLog.txt
        logFilePath = Path.Combine(Application.persistentDataPath, "GameLog.txt");

        // Clear old log on startup
        if (File.Exists(logFilePath)) File.Delete(logFilePath);
        LogToFile("--- NEW SESSION STARTED ---");
    }

    void OnEnable() { Application.logMessageReceived += HandleLog; }
    void OnDisable() { Application.logMessageReceived -= HandleLog; }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        string time = DateTime.Now.ToString("HH:mm:ss.fff");
        string colorHex = "white";

        // Color coding for UI
        if (type == LogType.Warning) colorHex = "yellow";
        if (type == LogType.Error || type == LogType.Exception) colorHex = "red";

        string entry = $"<color={colorHex}>[{time}] {logString}</color>";

        logs.Add(entry);
        // Dropping index 0 keeps the newest 150 entries: the 151st entry pushes out the oldest.
        if (logs.Count > 150) logs.RemoveAt(0);

        // Write to File
        string fileEntry = $"[{time}] [{type}] {logString}\n";
        // Only exceptions carry their stack trace into the file; errors and warnings write just
        // the message.
        if (type == LogType.Exception) fileEntry += "Stack Trace: " + stackTrace + "\n";
        LogToFile(fileEntry);
    }

    void LogToFile(string line)
    {
        // Any failed write is swallowed, so writing the file cannot throw back into the log
        // callback.
        try { File.AppendAllText(logFilePath, line); } catch { }
    }
}
