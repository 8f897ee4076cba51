/*
 * Captures Unity log messages into a short history with the newest first, folds immediate repeats
 * into a count, and shows the result in an on-screen console text. HandleLog runs as the log
 * callback, edits messageHistory and calls createMessages. createMessages trims the history to
 * numberOfLines and rebuilds the text only while bDisplayOn is set. Update polls Shift+backquote
 * and Escape to open or close the console, and UIConsoleSubmit runs the slash commands typed into
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// One history entry. message holds the raw text, plus the stack trace for errors. fullMessage is
/// the displayed line with its prefix and repeat count. color keeps the prefix so fullMessage can
/// be rebuilt.
/// </summary>
[System.Serializable]
public class messageItem
{
    public string fullMessage;
    public string message;
    public int repeats;
    public string color;
}

public class DebugSystem : MonoBehaviour
{

    public int numberOfLines = 5;
    public Text guiTxt;
    public UIInput ourInput;
    /// <summary>
    /// Mirrors messageHistory.Count after each change, and createMessages trims the history while
    /// this exceeds numberOfLines.
    /// </summary>
    private int messageHistoryLength;
    private string displayText;
    public List<messageItem> messageHistory = new List<messageItem>();

    public bool bDisplayOn = false;
    public GameObject debugTools;	// Debug Panel (Game Tools).  Turned on and off with /toolkit command when bDisplayOn is true in console.

    private string cleanQuit = "quitValid";
    private string crashText = "crashText";
    public int lastQuitStatus = -1;
    /// <summary>
    /// Set by the open keys and by /clear so that the next Update rebuilds the display.
    /// </summary>
    private bool refreshMessages = false;
    private string _lastMessage;
    private string savedText = string.Empty;

    void Awake()
    {
        // Registering in both Awake and OnEnable puts the callback in place from the start and
        // again after the object is disabled and re-enabled.
        Application.RegisterLogCallback(HandleLog);
    }

    void handleCrashQuit()
       {
        Debug.Log("Crash Notice:");
   }

    void OnEnable()
    {
        Application.RegisterLogCallback(HandleLog);
    }

    void OnDisable()
    {
        // Remove callback when object goes out of scope
        Application.RegisterLogCallback(null);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {

        }
    }

    void OnApplicationQuit()
    {

    }

    void HandleLog(string message, string stackTrace, LogType type)
    {
        //Check that the previous log was not an equivelent (an error's stored text also holds its stack trace)
        if (messageHistory.Count > 0 && (message == messageHistory[0].message || messageHistory[0].message.StartsWith(message + "\nStackTrace:")))
        {
            //If the equivelent and at the front of the log repeat and update
            messageHistory[0].repeats++;
            // The same warning logged three times reads "War: text x3". The line is rebuilt from
            // the new message, so an error's stored stack trace stays out of the display.
            messageHistory[0].fullMessage = messageHistory[0].color + message + " x" + messageHistory[0].repeats;

        }

        //Otherwise add a new entry

        else
        {
            // Every branch below overwrites this value, and plain logs end up with no prefix.
            string color = "[FFFFFF]";
            //Sets the colours of the log
            if (type == LogType.Error)
            {
                color = "Err: ";
            }
            else if (type == LogType.Exception)
            {
                color = "Exp: ";
            }
            else if (type == LogType.Warning)
            {
                color = "War: ";
            }
            else if (type == LogType.Assert)
            {
                color = "Asrt: ";
            }
            else
            {
                color = string.Empty;
            }
            messageItem messItem = new messageItem();

            messItem.message = message;
            if (type == LogType.Error)
            {
                // The stack trace is appended only for errors. It goes into message, not into the
                // displayed fullMessage.
                messItem.message += "\nStackTrace:===========================\n" + stackTrace;
            }
            messItem.color = color;
            messItem.repeats = 1;
            messItem.fullMessage = color + message;

            //And add it into the message list
            if (messageHistory.Count > 0)
            {
                // Inserting at index 0 keeps the newest entry first, which both the repeat check
                // above and the display loop depend on.
                messageHistory.Insert(0, messItem);
            }
            else
            {
                messageHistory.Add(messItem);
            }
            messageHistoryLength = messageHistory.Count;
        }

        createMessages();
    }

    //Print out the messages in the message history to the screen
    public void createMessages()
    {

        //Cut down the history to the quanity of lines were showing
        while (messageHistoryLength > numberOfLines)
        {
            // Removes from the end, where the oldest entries are. With 5 lines, a sixth message
            // drops the oldest one.
            messageHistory.RemoveAt(messageHistory.Count - 1);
            messageHistoryLength = messageHistory.Count;
        }

        if (bDisplayOn)
        {
            displayText = string.Empty;

            // Each older entry is prepended, so the text shows the oldest line at the top and the
            // newest at the bottom.
            for (int i = 0; i < messageHistory.Count; i++)
            {
                if (i == 0)
                {
                    displayText = messageHistory[i].fullMessage;
                    savedText = messageHistory[i].message;
                }
                else
                {
                    displayText = messageHistory[i].fullMessage + "\n" + displayText;
                    savedText = messageHistory[i].message + "\n" + savedText;
                }
            }

            guiTxt.text = displayText;
        }
        // Cleared even while the console is hidden. Reopening sets the flag again, so logs from
        // the hidden period appear then.
        refreshMessages = false;
    }

    void Update()
    {
        consoleCommands();

        if (refreshMessages) createMessages();

        // The visibility of the text, the input and the toolkit follows bDisplayOn each frame, so
        // Escape also hides the toolkit.
        guiTxt.gameObject.SetActive(bDisplayOn);

        if (ourInput)
        {
            ourInput.gameObject.SetActive(bDisplayOn);
        }

        if (!bDisplayOn && debugTools != null)
        {
            debugTools.SetActive(false); // When Console is off, toolkit is off (Menu/Tools)
        }
    }

    private void consoleCommands()
    {

        // GetKey is true on every frame the keys are held, so holding them sets both flags again
        // on each of those frames.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {

            if (Input.GetKey(KeyCode.BackQuote))
            {
                refreshMessages = true;
                bDisplayOn = true;
            }
        }
        if (Input.GetKey(KeyCode.Escape))
        {
            bDisplayOn = false;
        }

    }

    public void UIConsoleSubmit(string command)
    {
        // Commands are matched case-insensitively after trimming, so " /Clear " works. Anything
        // unmatched is logged as unrecognised, including /toolkit when there is no debugTools
        // object.
        if (command.ToLower().Trim() == "/makeitso")
        {
            Debug.Log("Command: enable live data");
        }

        else if (command.ToLower().Trim() == "/unmakeitso")
        {
            Debug.Log("Command: disable live data");
        }

        else if (command.ToLower().Trim() == "/sysmem")
        {
            return;
        }
        else if (command.ToLower().Trim() == "/checkdata")
        {
            // Flips the shared checkData flag and logs its new value.
            ServerData.Instance.checkData = !ServerData.Instance.checkData;
            Debug.Log("Set checkData: " + ServerData.Instance.checkData);
        }

        else if (command.ToLower().Trim() == "/clear")
        {
            // /clear empties both the history and its count, and the refresh flag makes the next
            // Update blank the display.
            messageHistory.Clear();
            messageHistoryLength = 0;
            refreshMessages = true;
        }

        else if (command.ToLower().Trim() == "/help")
        {
            Debug.Log("Ask MacGyver");
        }

        else if (command.ToLower().Trim() == "/macgyver")
        {
            Debug.Log("System Commands:\n/checkdata\t displays data packets as they come in\n/toolkit\t toggles scene toolbox\n/clear\t clears text in debug log");
        }

        else if (command.ToLower().Trim() == "/sdown")
        {
            Debug.Log("Wait screen down");
        }
        else if (command.ToLower().Trim() == "/toolkit" && debugTools != null)	// Toggle toolkit off / on
        {
            debugTools.SetActive(!debugTools.activeSelf);
        }

        else
        {
            Debug.Log("Command: " + command + " unrecognised");
        }
        return;
    }

    public void OnConsoleSubmit()
    {

    }

}
