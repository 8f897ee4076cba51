using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class NativeToUnityCalls : MonoBehaviour {
   
    public StartupConfig configLink;
   
    public bool         startLive;
    public bool         startHist;
    public bool         reset;

    public bool         maintainInEditor = false;

    private StateController stateLink;
    
    void Awake () {
#if UNITY_IPHONE == false
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.Android ||
            (maintainInEditor && Application.isEditor))
        {
#endif
            DontDestroyOnLoad(this);
#if UNITY_IPHONE == false
        }
#endif
        SetAppID("AC_iPad");
        StartCoroutine(FindStateController());
    }
   
    public void Exit()
    {
        Application.Quit();
    }
    
    public void SetAppID(string ourPlatform)
    {
    }
    
    public IEnumerator FindStateController()
    {
        while (Application.loadedLevel != 1) yield return 0;
        
        while(stateLink == false)
        {
            stateLink = GameObject.FindGameObjectWithTag("Engine").GetComponent<StateController>();
            yield return 0;
        }
       
        OBJCPlugin.SendNotificationFromViewer("AWAKE");
    }    
    
    public void ViewerStatus(string dummy)
    {
        OBJCPlugin.SendNotificationFromViewer(stateLink ? "OK;ViewerStatus" : "NOK;ViewerStatus");
    }
    
    public void ViewerPause(string dummy)
    {
        OBJCPlugin.SendNotificationFromViewer("PAUSED");
    }

    public void StartViewerLive(string dummy)
    {
        if(stateLink)
        {
			stateLink.setRunModeLive();

			OBJCPlugin.SendNotificationFromViewer("OK;StartViewerLive");

			StartCoroutine(NotifyHasLoaded("LIVE"));
		}
		else
		{
			OBJCPlugin.SendNotificationFromViewer("NOK;statelink is missing");
		}
	}
        
    protected IEnumerator NotifyHasLoaded(string type)
	{
        while (stateLink.connecting() && stateLink.loadingRelease())
        {
            yield return 0;
        }
        if (!stateLink.loadingRelease())
        {
            OBJCPlugin.SendNotificationFromViewer("NOK;no data " + type);
            yield break;
        }
        Debug.Log(type + ": viewer has data");
        OBJCPlugin.SendNotificationFromViewer("HASDATA;Viewer has data " + type);
	}
    
    public void StartViewerHistorical(string eventNum)
    {
        if(!stateLink || !configLink)
        {
            OBJCPlugin.SendNotificationFromViewer("NOK;statelink or configlink are missing");
            return;
        }

        int sessionID = 0;
        if (!int.TryParse(eventNum, out sessionID))
        {
            OBJCPlugin.SendNotificationFromViewer("NOK;not a valid argument");
            return;
        }
        if(sessionID < 0 || configLink.menuItems.Length <= sessionID)
        {
            OBJCPlugin.SendNotificationFromViewer("NOK;index out of range " + eventNum);
            return;
        }

        if(stateLink)
        {
            StartCoroutine(stateLink.runModeShared(configLink.menuItems[sessionID], true));
        }
        OBJCPlugin.SendNotificationFromViewer("OK;StartViewerHistorical " + eventNum);

        StartCoroutine(NotifyHasLoaded("HIST"));
    }
    
    public void ClearAudioStreams()
    {
        if(stateLink)
        {
            stateLink.ClearAudioStreams();
            OBJCPlugin.SendNotificationFromViewer("OK;Audio streams cleared");
        }
		else
		{
			OBJCPlugin.SendNotificationFromViewer("NOK;statelink is missing");
		}
	}
        
    public void AddAudioStream(string audioStreamParams)
    {
        string url = string.Empty;
        string type = string.Empty;
        string id = string.Empty;

        string[] ourParams = audioStreamParams.Split(',');

		for(int i = 0; i < ourParams.Length; i++)
		{
            string[] keyValPair = ourParams[i].Split(new char[] { '=' }, 2);
            if (keyValPair.Length < 2) continue;
            string key = keyValPair[0].Trim().Replace("\"", string.Empty);
            string val = keyValPair[1].Trim().Replace("\"", string.Empty);

            if (key == "url")
                url = val;
            else if (key == "type")
                type = val;
            else if (key == "id")
                id = val;
		}
        Debug.Log("AddAudioStream url : " + url + " type : " + type + " id: " + id);

        if(stateLink)
        {
        }
        else
        {
            OBJCPlugin.SendNotificationFromViewer("NOK;statelink is missing");
        }
        
    }

    public void ResetViewer(string dummy)
	{
		if(stateLink)
		{
			stateLink.setRunModeNotSet();
			stateLink.ClearAudioStreams();
			OBJCPlugin.SendNotificationFromViewer("OK;ResetViewer");
            Resources.UnloadUnusedAssets();
		}
		else
		{
			OBJCPlugin.SendNotificationFromViewer("NOK;statelink is missing");
		}
	}
    
    public void SetLiveIPandPort(string ip_port)
    {
        if(stateLink)
        {
            string[] arr = ip_port.Split(':');
            if (arr.Length != 2)
            {
                OBJCPlugin.SendNotificationFromViewer("NOK;IP Port missing param");
                return;
            }
            string ip = arr[0];
            int port = 0;
            if (!int.TryParse(arr[1], out port))
            {
                OBJCPlugin.SendNotificationFromViewer("NOK;Port Parse error");
                return;
            }
                
            stateLink.configLink.mobileServerIP = ip;
            stateLink.configLink.mobilePort = port;
            OBJCPlugin.SendNotificationFromViewer("OK;Set IP and Port");
        }
        else
        {
            OBJCPlugin.SendNotificationFromViewer("NOK;statelink is missing");
        }
    }

    public void Update () {
        // Editor test helpers
        if (startLive)
        {
            StartViewerLive(string.Empty);
            startLive = false;
        }
        if (startHist)
        {
            StartViewerHistorical("0");
            startHist = false;
        }
        if (reset)
        {
            ResetViewer(string.Empty);
            reset = false;
        }
	}

    public void AudioStreamStatus(string status)
	{
        Debug.Log("OBJCPlugin.AudioStreamStatus " + status);
    }
}
