using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OnScreenLog : MonoBehaviour {
    /// <summary>
    /// Static, so every instance shares one log.
    /// </summary>
    private static List<string> log = new List<string>();  // The log contents

    public int verticalSpacing = 10;               // Vertical spacing from top if the window
    public int horizSpacing = 10;                  // Horizontal spacing from the left in the window

    public int maxLines = 60;                      // The max number of lines to keep in the log
    public bool trackConsole = false;

    private static int _maxLines;

    static int fontSize = 16;                 // Font size
    private static string _logText = "";

    void Start()
    {
        // Add uses this static limit, so the Start that runs last sets it for all instances;
        // before any Start it is 0.
        _maxLines = maxLines;
        if (trackConsole) {
            // Only with trackConsole are Unity log messages forwarded, and then shown on
            // canvasText if one is assigned.
            Application.logMessageReceived += HandleLog;
        }
    }

    private static int msgCount = 0;
    private int frameCount;

    void Update() {
        frameCount++;
    }

    void HandleLog(string logString, string stackTrace, LogType type) {
        Add(logString);

        if (this.canvasText) {
            this.canvasText.text = _logText;
        }
    }

    public Text canvasText;
    void OnGUI()
    {
        // With a canvas Text assigned, nothing is drawn through IMGUI.
        if (this.canvasText) {
            return;
        }

        // GetStyle returns the skin's own Label style, so these settings also affect other labels
        // drawn with it.
        GUIStyle guiStyle = GUI.skin.GetStyle("Label");
        guiStyle.fontSize = fontSize;
        guiStyle.alignment = TextAnchor.UpperLeft;
        guiStyle.wordWrap = false;

        // The label grows with the entries held, while the box is sized for maxLines + 1 lines.
        float htmlBoxHeight = log.Count * guiStyle.lineHeight + 6f;

        Rect outerBox = new Rect(horizSpacing, verticalSpacing, Screen.width-2*horizSpacing, guiStyle.lineHeight*(maxLines+1));
        GUI.Box(outerBox, "");

        if (this.canvasText == null) {
            GUI.color = Color.yellow;

            GUI.Label(new Rect(outerBox.x + 5, outerBox.y + 5, outerBox.width - 10, htmlBoxHeight), _logText, guiStyle);
        }
    }

    // you should add entries using this method rather than by directly poking the log private field
    public static void Add(string msg)
    {
        // Keep each message on a single line
         string s = msg.Replace("\r", " ");
         s = s.Replace("\n", " ");

        log.Add(s);
        
        msgCount++;
        // msgCount counts every message ever added; once past the limit, each add drops the oldest
        // entry and rebuilds the text, so with 60 lines the 61st message removes the first.
        if (msgCount > _maxLines)
        {
            log.RemoveAt(0);
            _logText = "";
            foreach (string m in log)
            {
                _AddLogLine(m);
            }
        }
        else
        {
            _AddLogLine(s);
        }
    }

    private static void _AddLogLine(string s)
    {
        // Each line is a leading space, the message and a newline.
        _logText = _logText + " " + s;
        _logText = _logText + "\n";

    }
}
