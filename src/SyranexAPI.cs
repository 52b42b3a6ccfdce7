/*
 * Connects a Unity app to a remote service: it registers the installation, keeps a device token,
 * and sends signed HTTP requests for usage events, user info and purchase receipts. On Awake the
 * component checks the network, then runs CheckDeviceToken. That either refreshes an existing
 * installation or runs Install, which chains RegistrationRequest, DeviceTokenRequest and
 * UserInfoRequest. SendCustomEvent queues events in EventBatchList, and Update sends them as one
 * batch on a timer. When a batch fails or the list grows too long, the events are spilled to JSON
 * files under a Cache folder and re-sent later. Every request signs its body, path and query with
 * HMAC-SHA256 through GetSignature, using the timestamp stored in currentTimestamp.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;


public class SyranexAPI : MonoBehaviour {
    
    /// <summary>
    /// Integer codes for the eventType field of queued events; SendCustomEvent takes the raw int,
    /// so callers pass these values cast to int.
    /// </summary>
    public enum Events : int
    {
        ViewFocus=1,
        ObjectAction=2,
        ObjectProcess=3,
        HitMap=4,
        SessionStart=5,
        SessionEnd=6,
        GameStart=7,
        GameFinish=8,
        Kills=9,
        Info=10,
        Login = 11,
        FBLogin=10
    }
    /// <summary>
    /// Selects which trial rule GetAppStatus applies when the app is not marked as paid.
    /// </summary>
    public enum FreemiumType
    {
        TriesCount=0,
        TrialLevel =1
    }

    /// <summary>
    /// Inspector flags that stand in for server answers; GetAppStatus, GetAppLicenseCode and
    /// GetAppLicenseCodeStatus read these instead of any response.
    /// </summary>
    public bool testPaid;
    public bool testLicenseCode;
    public bool testLicenseCodeStatus;
    public int testTriesLeft;

    /// <summary>
    /// ToString on these members produces the lowercase OS name that is written into the
    /// registration payload.
    /// </summary>
    public enum OSNames:int
    {
        ios=0,
        android=1
    }

    /// <summary>
    /// Set in Awake to the SyranexAPI component on this GameObject, so other scripts can reach the
    /// API through the class.
    /// </summary>
    public static SyranexAPI Instance;
    /// <summary>
    /// Written only by GetNetworkStatus; CheckDeviceToken and the Init callback read it to choose
    /// between installing, refreshing or blocking.
    /// </summary>
    public bool NetworkAvailable { get; private set; }
    public bool LoggedIn { get; private set; }
    /// <summary>
    /// Set to true at the end of CheckDeviceToken whatever branch ran. Awake skips Init when this
    /// is already true, for example when it is ticked in the scene.
    /// </summary>
    public bool Initialized = false;
    public bool HasLicenseCode { get; private set; }
    public bool LicenseCodeActive { get; private set; }
    public bool FullProfile { get; private set; }
    public bool TrialActive { get; private set; }
    public int TrialTriesLeft { get; private set; }
    public bool IsPurchased { get; private set; }
    /// <summary>
    /// Once EventBatchList holds this many events, Update writes them to a cache file and clears
    /// the list instead of keeping them in memory.
    /// </summary>
    public int MaxEventBatchSize = 10;
    public int LicenceCodeHoursLeft { get; private set; }
    public event EventHandler<AppBlockEventArgs> BlockApplication;
    public event EventHandler NetworkStatusChecked;
    public event EventHandler APIInitialized;



    public string appName;
    public string clientId;
    public string clientSecret;                                                          // THIS vALUE SHOULD EXIST only on client side, NEVER pass client secret to server

    /// <summary>
    /// Shared between the Authorization header and GetSignature. Each request sets it and uses it
    /// before its first yield, so requests running side by side do not mix up their timestamps.
    /// </summary>
    private int currentTimestamp;
    public FreemiumType AppFreemiumType;

    public string serverURL = "http://203.0.113.10";
    public string NetworkCheckURL = "http://www.google.com";
    /// <summary>
    /// Stays null until RegistrationRequest reads a location header. Install treats null as a
    /// failed registration and stops.
    /// </summary>
    private string URLInstallationsGetToken;
    public string UserInfoPath;
    public string SignupSilentPath;
    public string InstallationsPath;
    public string EventPath;
    public string EventPathBatch;
    public string ReceiptsGooglePath;
    public string ReceiptsApplePath;
    public string AppPaymentsPath;
    public string InstallationsGetTokenPath;

    /// <summary>
    /// Identity values filled in by DeviceTokenRequest, or reloaded from the token file and
    /// PlayerPrefs, and copied into every queued event.
    /// </summary>
    private string DeviceToken;
    private string UserGuid;
    private string InstallationGuid;
    private string SessionGuid;
    private string AppGuid;

    /// <summary>
    /// Assigned in CheckDeviceToken and later passed to WriteDeviceToken by DeviceTokenRequest, so
    /// CheckDeviceToken must run before any install.
    /// </summary>
    private string tokenpath;
    public List<SyranexAPIEvents.AppCustomEvent> EventBatchList = new List<SyranexAPIEvents.AppCustomEvent>();
    /// <summary>
    /// Seconds between Update timer ticks that check the disk cache and send the in-memory batch.
    /// </summary>
    public float EventBatchSendRate;
    /// <summary>
    /// Time.time of the next tick. It starts at 0, so the first Update after load fires a tick at
    /// once.
    /// </summary>
    private float nextEventBatch = 0;
    /// <summary>
    /// True while SendCachedEvents is working through files, so CheckEventsCache does not start a
    /// second pass over the same files.
    /// </summary>
    private bool sendingCache;
    /// <summary>
    /// Snapshot of the events currently being sent from memory; null means no batch is in flight,
    /// and Update only starts a new one then.
    /// </summary>
    private SyranexAPIEvents.AppCustomEvent[] sentBatch;

    /// <summary>
    /// Raises APIInitialized with empty args; nothing happens when there are no subscribers.
    /// </summary>
    public void OnAPIInitialized()
    {
        if (APIInitialized != null)
            APIInitialized(this, new EventArgs());
    }

    /// <summary>
    /// Reads the stored try count, defaulting to 0 when the key is missing, and caches it in
    /// TrialTriesLeft. The result is true only for a positive count, so 0 and negative counts give
    /// false.
    /// </summary>
    private bool GetAppTrialStatus()
    {
        TrialTriesLeft = PlayerPrefs.GetInt("AppTriesCount", 0);
        if (TrialTriesLeft > 0)
            return true;
        else
            return false;
    }

    private bool GetAppLicenseCode()
    {
        return testLicenseCode;  
    }

    private bool GetAppLicenseCodeStatus()
    {
        return testLicenseCodeStatus;
    }

    /// <summary>
    /// Decides whether the app may run. A paid app always passes. An unpaid app passes when both
    /// licence flags are set, or when the freemium rule allows it. With TriesCount, testTriesLeft
    /// of 3 returns true, while 0 falls through to false. TrialLevel always returns true.
    /// </summary>
    private bool GetAppStatus()
    {

        //SYRANEX SERVER : CHECK IsPaid
        if (!testPaid) 
        {
            //CHECK LicenseCode WHEN App is in Trial mode (NOT Paid)
            if (testLicenseCode && testLicenseCodeStatus)
                return true;

            switch(AppFreemiumType)
            {
                case FreemiumType.TriesCount:
                    if (testTriesLeft > 0)
                        return true;
                    break;
                case FreemiumType.TrialLevel:
                    return true;
            }
        }//ASK USER TO PAY!
        else
            return true;

        return false;
    }

   
    
    /// <summary>
    /// Picks the startup path from two stored pieces: the token file on external storage and three
    /// GUIDs in PlayerPrefs. With both present and the network up, it refreshes the registration,
    /// fetches user info and raises APIInitialized. With only the file, it reinstalls and sends the
    /// old token. With no file, it installs fresh. Offline cases that need an install raise
    /// BlockApplication with NetworkUnavailable instead.
    /// </summary>
    private IEnumerator CheckDeviceToken()
    {
        tokenpath = "/storage/emulated/0/testfolder/dtoken.txt";

        //check if file with token exists
        if (File.Exists(tokenpath))
        {
            Debug.Log("SyranexAPI:Device token exists, checking values");
            DeviceToken = ReadDeviceToken(tokenpath);

            //Check if prefs are set
            if (PlayerPrefs.HasKey("UserGUID") && PlayerPrefs.HasKey("InstallationGUID") && PlayerPrefs.HasKey("AppGUID"))
            {
                Debug.Log("SyranexAPI:PlayerPrefs values OK");
                // Restores the identity saved by DeviceTokenRequest, so later requests and events
                // use the same user, installation and app GUIDs.
                UserGuid = PlayerPrefs.GetString("UserGUID");
                InstallationGuid = PlayerPrefs.GetString("InstallationGUID");
                AppGuid = PlayerPrefs.GetString("AppGUID");

                // When the network is unavailable here, the stored values are kept but neither
                // APIInitialized nor BlockApplication is raised.
                if (NetworkAvailable)
                {
                    yield return StartCoroutine(UpdateRegistrationInfoRequest());
                    yield return StartCoroutine(UserInfoRequest());
                    OnAPIInitialized();
                }
                    
             
            }
            //Setup new installation, because prefs are not set(reinstallation)
            else
            {
                if (NetworkAvailable)
                {
                    Debug.Log("SyranexAPI:PlayerPrefs values not found, setting up new installation");
                    // Passing true makes RegistrationRequest add the token read from the file as a
                    // deviceToken query parameter and sign it.
                    yield return StartCoroutine(Install(true));
                }
                else
                {
                    Debug.Log("SyranexAPI:PlayerPrefs values not found, network unavailable, blocking app");
                    OnBlockApplication(AppBlockEventArgs.BlockEventType.NetworkUnavailable);
                }

               
            }
        }
        //Setup new installation, because device token doesnt exist
        else
        {

            if (NetworkAvailable)
            {
                Debug.Log("SyranexAPI:Device token not found, setting up new installation");
                yield return StartCoroutine(Install(false));
            }
            else
            {
                Debug.Log("SyranexAPI:Device token not found, network unavailable, blocking app");
                OnBlockApplication(AppBlockEventArgs.BlockEventType.NetworkUnavailable);
            }

           
        }

        // Reached after whichever branch ran, including the blocking ones, so Initialized only
        // means startup finished, not that registration succeeded.
        Initialized = true;
    }

    /// <summary>
    /// Runs the install steps strictly in order, because each step needs what the previous one
    /// stored. The location URL comes from registration, and the user GUID comes from the token
    /// request. A missing value ends the sequence without raising APIInitialized.
    /// </summary>
    private IEnumerator Install(bool includeToken)
    {
        yield return StartCoroutine(RegistrationRequest(includeToken));
        if (URLInstallationsGetToken == null)
            yield break;
        yield return StartCoroutine(DeviceTokenRequest());    
        if (UserGuid == null)
            yield break;
        yield return StartCoroutine(UserInfoRequest());
        OnAPIInitialized();
    }

    void Awake () {
        Debug.Log(SystemInfo.deviceUniqueIdentifier);
        Debug.Log("SyranexAPI:Awake");
        // Instance is overwritten by every SyranexAPI that runs Awake, so the last one to wake is
        // the one other code reaches.
        Instance = gameObject.GetComponent<SyranexAPI>();

        if(!Initialized)
            Init();
      
       
	}

    void Init()
    {
        Debug.Log("SyranexAPI:Init");
        // Keeps this object, and with it the running coroutines and queued events, alive across
        // scene loads.
        DontDestroyOnLoad(gameObject);
        Debug.Log("SyranexAPI:Getting network availability");
        //Get Internet availabillity
        StartCoroutine(GetNetworkStatus(()=>{
            
            //Generate new session GUID
            Guid sessionGuid = Guid.NewGuid();
            // A fresh session GUID is made on every launch. It is created inside the callback, so
            // it exists before CheckDeviceToken or any cache sending starts.
            SessionGuid = sessionGuid.ToString();
            StartCoroutine(CheckDeviceToken());

            // Cached event files are only sent when the network check passed. Otherwise the Update
            // timer tries again later.
            if (NetworkAvailable)
            {
                //Check if any events that were not sent before
                CheckEventsCache();
            }



        }));
        
      


    }

    /// <summary>
    /// Fetches NetworkCheckURL and treats any WWW error as no network. The callback runs first and
    /// NetworkStatusChecked is raised after it, so subscribers see the session GUID already set and
    /// CheckDeviceToken already started.
    /// </summary>
    private IEnumerator GetNetworkStatus(Action onComplete)
    {
        WWW www = new WWW(NetworkCheckURL);
        yield return www;
        NetworkAvailable = string.IsNullOrEmpty(www.error);
        if (NetworkAvailable)
            Debug.Log("SyranexAPI:Network available");
        else
        {
            Debug.Log("SyranexAPI:Network unavailable");
            Debug.Log("SyranexAPI:Network error:" + www.error);
        }

        onComplete();
        OnNetworkStatusChecked();
        
    }

    
    private void OnNetworkStatusChecked()
    {
        if (NetworkStatusChecked != null)
            NetworkStatusChecked(this, new EventArgs());
    }

    /// <summary>
    /// Builds the event args with the given reason only when someone is subscribed, so an app with
    /// no handler is never blocked by this call.
    /// </summary>
    private void OnBlockApplication(AppBlockEventArgs.BlockEventType blockEventType)
    {
       
        if (BlockApplication != null)
        {
            AppBlockEventArgs eventargs = new AppBlockEventArgs();
            eventargs.AppBlockType = blockEventType;
            BlockApplication(this, eventargs);    
        }


    }

    /// <summary>
    /// Checks if any events were saved locally
    /// </summary>
    private void CheckEventsCache()
    {
        Debug.Log("SyranexAPI:Checking events cache");
        // Event batches are stored as one file per batch in this folder. Only this method and
        // WriteEventsCache use the path, and a missing folder simply means nothing is cached.
        string path = Application.persistentDataPath + "/Cache";
        if(Directory.Exists(path))
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] info = dir.GetFiles();

            // The check on sendingCache stops the per-tick call in Update from starting a second
            // sender while the first is still posting these files.
            if(info.Length > 0 && !sendingCache)
            {
                Debug.Log("SyranexAPI:Custom event cache found");

                foreach(FileInfo i in info)
                {
                    Debug.Log(i);
                }

                // The FileInfo array is a snapshot. Files written after this point wait for the
                // next check once sendingCache is false again.
                StartCoroutine(SendCachedEvents(info));
                
            }
        }
    }
    //Sends all events previously saved on local device when network become available
    private IEnumerator SendCachedEvents(FileInfo[] eventCache)
    {
        // StartCoroutine runs this body up to its first yield right away, so the flag is already
        // set when CheckEventsCache returns.
        sendingCache = true;
        for(int i = 0; i < eventCache.Length; i++)
        {
           
                string eventBatchJson = File.ReadAllText(eventCache[i].FullName);
                // Each file is sent on its own and deleted only on success; a failed file stays on
                // disk and is retried on a later check. The loop waits for each send, so i still
                // points at the current file when the delete callback runs.
                yield return StartCoroutine(CustomEventBatch(eventBatchJson, () => eventCache[i].Delete(), ()=> { }));
            
        }
        sendingCache = false;
    }

    /// <summary>
    /// Saves x event to local drive
    /// x is defined by MaxEventBatchSize
    /// </summary>
    private void WriteEventsCache()
    {
        // Each call writes the whole current EventBatchList as one JSON array to a file named with
        // a new GUID, so files never overwrite each other. It then empties the list.
        string path = Application.persistentDataPath + "/Cache";
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        Debug.Log("SyranexAPI:Writing custom event batch");
        File.WriteAllText(path + "/ebatch"+Guid.NewGuid()+ ".txt",LitJson.JsonMapper.ToJson(EventBatchList.ToArray()));
        EventBatchList.Clear();
    }

    /// <summary>
    /// Update drives all sending of queued events. Pressing F5 wipes every PlayerPrefs key, so the
    /// next CheckDeviceToken sees missing GUIDs and reinstalls.
    /// </summary>
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.F5))
        {
            PlayerPrefs.DeleteAll();
            Debug.Log("SyranexAPI:Clearing player prefs");
        }

        if(Time.time > nextEventBatch)
        {
            Debug.Log("EventBatch Timer");
            // With EventBatchSendRate 5 and a tick at 0.02 s, the next tick is at 5.02 s. A rate
            // of 0 makes a tick fire on nearly every frame.
            nextEventBatch = Time.time + EventBatchSendRate;

            CheckEventsCache();
            if(EventBatchList.Count > 0 && sentBatch == null)
            {
                // The snapshot marks which events belong to this request. Events added while it is
                // in flight stay in the list and go out with a later batch.
                sentBatch = EventBatchList.ToArray();
                // On success only the snapshot's events are removed from the list. On failure the
                // entire current list, including newer events, is written to a cache file and
                // cleared. Either way sentBatch is reset so the next tick can send again.
                StartCoroutine(CustomEventBatch(LitJson.JsonMapper.ToJson(sentBatch),()=>{ EventBatchList.RemoveAll(sentBatch.Contains); sentBatch = null; }, () => { WriteEventsCache(); sentBatch = null; }));
            }
        }

        // This is checked every frame, not just on ticks. With MaxEventBatchSize 10, the tenth
        // queued event spills the list to disk in the same frame, and the disk cache then sends
        // it.
        if(EventBatchList.Count >= MaxEventBatchSize)
        {
            Debug.Log("SyranexAPI:EventBatchList Count: " + EventBatchList.Count);
            WriteEventsCache();
            
        }
    }

    /// <summary>
    /// Creates the fixed folder if needed, then overwrites any existing file at path with the token
    /// as its only content.
    /// </summary>
    private void WriteDeviceToken(string path,  string token)
    {
        Debug.Log("SyranexAPI:Writing token at path: " + path);
        if (!Directory.Exists("/storage/emulated/0/testfolder/"))
            Directory.CreateDirectory("/storage/emulated/0/testfolder/");

        File.WriteAllText(path, token);
        Debug.Log("SyranexAPI:File writed at path:" + path);
    }

    /// <summary>
    /// Only the first line is used. An empty file has no lines, so lines[0] throws
    /// IndexOutOfRangeException.
    /// </summary>
    private string ReadDeviceToken(string path)
    {
        Debug.Log("SyranexAPI:Reading file at path: " + path);
        string[] lines = File.ReadAllLines(path);
        Debug.Log("SyranexAPI:Device token read");
        return lines[0];
    }



    /// <summary>
    /// Produces UTC time with millisecond precision followed by a literal Z. The T in the format is
    /// not a format specifier, so it is copied as is.
    /// </summary>
    private string GetFormattedW3CDate()
    {
        string formatStr = "yyyy-MM-ddTHH:mm:ss.fff";
        return System.DateTime.UtcNow.ToString(formatStr) + "Z";
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, truncated to Int32. A time 90.7 s after the epoch
    /// gives 90.
    /// </summary>
    private int getTimestamp()
    {
        return (Int32)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
    }

    /// <summary>
    /// Builds a signed string from the client id, verb, path, the MD5 hex of the query and body,
    /// and currentTimestamp. For example:
    /// clientId=abc;HTTPVerb=POST;path=/p;query=&lt;hex&gt;;body=&lt;hex&gt;;timestamp=1500000000;.
    /// A per-request key is first derived as base64 of HMAC-SHA256, keyed by the timestamp text
    /// over verb plus clientSecret. The result is base64 of HMAC-SHA256 over the signed string,
    /// keyed with that base64 text.
    /// </summary>
    string GetSignature(string mbody, string httpVerb, string methodPath, string queryStr)
    {

        string queryStrMD5 = GetHashMD5(queryStr);
        string mbodyStrMD5 = GetHashMD5(mbody);
        // Uses the field, not a fresh clock read, so the signature covers exactly the timestamp
        // the caller writes into the Authorization header.
        int timestamp = currentTimestamp;

        string signingString = string.Format("clientId={0};HTTPVerb={1};path={2};query={3};body={4};timestamp={5};",clientId,httpVerb,methodPath,queryStrMD5,mbodyStrMD5,timestamp);
        string key = Convert.ToBase64String(HashHMAC(Encoding.UTF8.GetBytes(timestamp.ToString()), Encoding.UTF8.GetBytes(httpVerb + clientSecret)));

        string signature = Convert.ToBase64String(HashHMAC(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(signingString)));

        return signature;
    }

    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters, two per byte of the
    /// 16-byte hash.
    /// </summary>
    private static string GetHashMD5(string data)
    {

        MD5 md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
        string str = string.Empty;
        foreach (byte bt in hash)
        {
            str += bt.ToString("x2");
        }

        return str;
    }

    /// <summary>
    /// HMAC-SHA256 of message under key, always 32 bytes; GetSignature base64-encodes the result.
    /// </summary>
    private static byte[] HashHMAC(byte[] key, byte[] message)
    {
        var hash = new HMACSHA256(key);
        return hash.ComputeHash(message);

    }

    /// <summary>
    /// Returns the local UTC offset as hours and minutes, two digits each with no separator; an
    /// offset of +5:30 gives 0530.
    /// </summary>
    private string GetTimeZoneOffset()
    {
        
        System.TimeSpan hoursOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);
        string offsetH = hoursOffset.Hours.ToString("00");
        string offsetMin = hoursOffset.Minutes.ToString("00");
        return offsetH + offsetMin;
    }

    /// <summary>
    /// Posts a JSON array of events to EventPathBatch, signed with an empty query. The caller
    /// decides what happens next: onSuccess runs only when the request had no exception and the
    /// response reports success. An exception or any other response runs onFail.
    /// </summary>
    IEnumerator CustomEventBatch(string batch,Action onSuccess,Action onFail)
    {
        Debug.Log(batch);
        currentTimestamp = getTimestamp();
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(batch, "POST", EventPathBatch, string.Empty));
        //CustomEventBatch
        HTTPRequest eventBatchRequest = new HTTPRequest(new Uri(serverURL + EventPathBatch), HTTPMethods.Post);
        eventBatchRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        eventBatchRequest.AddHeader("Authorization", authHeader);
        eventBatchRequest.RawData = System.Text.Encoding.UTF8.GetBytes(batch);
        eventBatchRequest.Send();
        // Send starts the request, and yielding on the HTTPRequest suspends this coroutine until
        // the request has finished.
        yield return StartCoroutine(eventBatchRequest);

        if (eventBatchRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/events/batch: Message:" + eventBatchRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/events/batch: Status Code:" + eventBatchRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/events/batch: Downloaded Data:" + eventBatchRequest.Response.DataAsText);
            if (eventBatchRequest.Response.IsSuccess)
                onSuccess();
            else
                onFail();
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/events/batch:" + eventBatchRequest.Exception.Message);
            onFail();
        }
    }

    //Sends custom event to syranex
    public void SendCustomEvent(int eventType,string[] eventParams)
    {

        SyranexAPIEvents.AppCustomEvent appEvent = new SyranexAPIEvents.AppCustomEvent();
        appEvent.deviceToken = DeviceToken;
        appEvent.eventType = eventType;
        appEvent.sessionGuid = SessionGuid;
        appEvent.appId = AppGuid;
        appEvent.installationGuid = InstallationGuid;
        appEvent.userGuid = UserGuid;
        appEvent.googleCID = string.Empty;
        appEvent.param1 = eventParams[0];
        appEvent.param2 = eventParams[1];
        appEvent.param3 = eventParams[2];
        appEvent.param4 = eventParams[3];
        appEvent.param5 = eventParams[4];
        appEvent.param6 = eventParams[5];
        appEvent.param7 = eventParams[6];
        appEvent.param8 = eventParams[7];
        appEvent.param9 = eventParams[8];
        appEvent.param10 = eventParams[9];
        appEvent.createdAt = GetFormattedW3CDate();
        //append event to EventBatchList
        EventBatchList.Add(appEvent);
    }

    /// <summary>
    /// Posts a single event to EventPath, serialised with JsonUtility rather than LitJson. The
    /// outcome is only logged and does not touch EventBatchList.
    /// </summary>
    IEnumerator CustomEvent(SyranexAPIEvents.AppCustomEvent appEvent)
    {
        
        string jsonStr = JsonUtility.ToJson(appEvent);
        Debug.Log(jsonStr);
        currentTimestamp = getTimestamp();


        //CREATE AUTHORIZATION HEADER
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(jsonStr, "POST", EventPath, string.Empty));
       
        //Event
        HTTPRequest eventRequest = new HTTPRequest(new Uri(serverURL + EventPath), HTTPMethods.Post);
        eventRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        eventRequest.AddHeader("Authorization", authHeader);
        eventRequest.RawData = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        eventRequest.Send();
        yield return StartCoroutine(eventRequest);

        if (eventRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/events: Message:" + eventRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/events: Status Code:" + eventRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/events: Downloaded Data:" + eventRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/events:" + eventRequest.Exception.Message);
        }

    }

    /// <summary>
    /// Sends the current device details as a PUT for the stored installation, with the device token
    /// as a signed query parameter. CheckDeviceToken runs it on startup when the stored identity is
    /// complete. The response is only logged.
    /// </summary>
    IEnumerator UpdateRegistrationInfoRequest()
    {
        currentTimestamp = getTimestamp();
        SyranexAPIDeviceInfo.InstallationInfo installationInfo = new SyranexAPIDeviceInfo.InstallationInfo();

        // WindowsPlayer reports android as well. Any other platform leaves os.name at whatever
        // InstallationInfo sets by default.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                installationInfo.os.name = OSNames.android.ToString();
                break;
            case RuntimePlatform.IPhonePlayer:
                installationInfo.os.name = OSNames.ios.ToString();
                break;
            case RuntimePlatform.WindowsPlayer:
                installationInfo.os.name = OSNames.android.ToString();
                break;
        }
        
        installationInfo.resolution.height = Screen.height;
        installationInfo.resolution.width = Screen.width;
        installationInfo.supports.accelerometer = SystemInfo.supportsAccelerometer;
        installationInfo.supports.gyroscope = SystemInfo.supportsGyroscope;
        installationInfo.memory.graphicMemorySize = SystemInfo.graphicsMemorySize;
        installationInfo.memory.maxTextureSize = SystemInfo.maxTextureSize;
        installationInfo.memory.systemMemorySize = SystemInfo.systemMemorySize;
        installationInfo.datetime.timezone = GetTimeZoneOffset();
        installationInfo.app.id = Application.bundleIdentifier;
        installationInfo.app.name = appName;
        installationInfo.app.version = Application.version;

        SyranexAPIDeviceInfo.DeviceInfo deviceInfo = new SyranexAPIDeviceInfo.DeviceInfo();
        deviceInfo.device = installationInfo;

        string jsonStr = JsonUtility.ToJson(deviceInfo);
        Debug.Log(jsonStr);

        // The signed path is built from the literal /v3/installations/ prefix, while the request
        // URL below uses InstallationsPath. The query text signed here matches the one appended to
        // the URL.
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(jsonStr, "PUT", "/v3/installations/" + InstallationGuid, "deviceToken=" + DeviceToken));

        HTTPRequest regRequest = new HTTPRequest(new Uri(serverURL + InstallationsPath + "/" + InstallationGuid + "?deviceToken=" + DeviceToken), HTTPMethods.Put);
        regRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        regRequest.AddHeader("Authorization", authHeader);
        regRequest.RawData = System.Text.Encoding.UTF8.GetBytes(jsonStr);

        regRequest.Send();
        yield return StartCoroutine(regRequest);

        if (regRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/installations/{installationGuid}(UpdateInfo): Message:" + regRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/installations/{installationGuid}(UpdateInfo): Status Code:" + regRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/installations/{installationGuid}(UpdateInfo): Downloaded Data:" + regRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/installations/{installationGuid}(UpdateInfo):" + regRequest.Exception.Message);
        }
    }

    /// <summary>
    /// Fetches the new installation's identity from the URL taken from the registration location
    /// header. It stores the user, installation and app GUIDs and the device token in fields, then
    /// persists the token to tokenpath and the GUIDs to PlayerPrefs. That persisted data is what
    /// lets the next launch skip installing. On an exception nothing is stored, so Install stops at
    /// its UserGuid check.
    /// </summary>
    IEnumerator DeviceTokenRequest()
    {

        currentTimestamp = getTimestamp();
        

        // The signature covers only the path part of the location URL, from /v3 on, while the
        // request goes to the full URL.
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(string.Empty, "GET", InstallationsGetTokenPath, string.Empty));
        //installationsGetToken
        HTTPRequest installationsGetTokenRequest = new HTTPRequest(new Uri(URLInstallationsGetToken), HTTPMethods.Get);
        installationsGetTokenRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        installationsGetTokenRequest.AddHeader("Authorization", authHeader);
        installationsGetTokenRequest.Send();
        yield return StartCoroutine(installationsGetTokenRequest);
        
        if (installationsGetTokenRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/installations/{installationGuid}: Message:" + installationsGetTokenRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/installations/{installationGuid}: Status Code:" + installationsGetTokenRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/installations/{installationGuid}: Downloaded Data:" + installationsGetTokenRequest.Response.DataAsText);

            string responseJSON = installationsGetTokenRequest.Response.DataAsText;
            LitJson.JsonData itemData = LitJson.JsonMapper.ToObject(responseJSON);
            UserGuid = itemData["data"]["userGuid"].ToString();
            DeviceToken = itemData["data"]["deviceToken"].ToString();
            InstallationGuid = itemData["data"]["installationGuid"].ToString();
            AppGuid = itemData["data"]["applicationGuid"].ToString();

            // The file write comes before the PlayerPrefs writes. If the prefs are later lost, the
            // next launch finds the file alone and reinstalls with the old token.
            WriteDeviceToken(tokenpath, DeviceToken);
            PlayerPrefs.SetString("UserGUID", UserGuid);
            PlayerPrefs.SetString("InstallationGUID", InstallationGuid);
            PlayerPrefs.SetString("AppGUID", AppGuid);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/installations/{installationGuid}:" + installationsGetTokenRequest.Exception.Message);
        }

    }

    /// <summary>
    /// Posts device details to create an installation. It optionally adds the existing device token
    /// as a signed query parameter, as CheckDeviceToken does when the token file survived but
    /// PlayerPrefs did not. Its only lasting result is the location header, which sets both the
    /// token URL and its /v3 path for DeviceTokenRequest.
    /// </summary>
    IEnumerator RegistrationRequest(bool includeToken)
    {
        SyranexAPIDeviceInfo.InstallationInfo installationInfo = new SyranexAPIDeviceInfo.InstallationInfo();

        switch(Application.platform)
        {
            case RuntimePlatform.Android:
                installationInfo.os.name = OSNames.android.ToString();
                break;
            case RuntimePlatform.IPhonePlayer:
                installationInfo.os.name = OSNames.ios.ToString();
                break;
            case RuntimePlatform.WindowsPlayer:
                installationInfo.os.name = OSNames.android.ToString();
                break;
        }
        
       
        installationInfo.resolution.height = Screen.height;
        installationInfo.resolution.width = Screen.width;
        installationInfo.supports.accelerometer = SystemInfo.supportsAccelerometer;
        installationInfo.supports.gyroscope = SystemInfo.supportsGyroscope;
        installationInfo.memory.graphicMemorySize = SystemInfo.graphicsMemorySize;
        installationInfo.memory.maxTextureSize = SystemInfo.maxTextureSize;
        installationInfo.memory.systemMemorySize = SystemInfo.systemMemorySize;
        installationInfo.datetime.timezone = GetTimeZoneOffset();
        installationInfo.app.id = Application.bundleIdentifier;
        installationInfo.app.name = appName;
        installationInfo.app.version = Application.version;

        SyranexAPIDeviceInfo.DeviceInfo deviceInfo = new SyranexAPIDeviceInfo.DeviceInfo();
        deviceInfo.device = installationInfo;
       
        string jsonStr = JsonUtility.ToJson(deviceInfo);
        Debug.Log(jsonStr);


        currentTimestamp = getTimestamp();


        // The query argument must match what the URL carries: deviceToken=value when includeToken
        // is true, otherwise empty.
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(jsonStr, "POST", InstallationsPath, includeToken ? "deviceToken=" + DeviceToken : string.Empty));
        //Installations
        HTTPRequest installationsRequest = new HTTPRequest(new Uri( includeToken ? serverURL + InstallationsPath + "?deviceToken=" + DeviceToken : serverURL + InstallationsPath), HTTPMethods.Post);
        installationsRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        installationsRequest.AddHeader("Authorization", authHeader);
        installationsRequest.RawData = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        installationsRequest.Send();
        yield return StartCoroutine(installationsRequest);

        if (installationsRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/installations: Message:" + installationsRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/installations: Status Code:" + installationsRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/installations: Data Text:" + installationsRequest.Response.DataAsText);

            foreach(KeyValuePair<string,List<string>> kvp in installationsRequest.Response.Headers)
            {
                Debug.Log(kvp.ToString());
            }

            // Only the first location value is used. If the header is missing,
            // URLInstallationsGetToken keeps its previous value, and on a first install that value
            // is null, so Install stops.
            if(installationsRequest.Response.Headers.ContainsKey("location"))
            {
                List<string> lstlocation = installationsRequest.Response.Headers["location"];
                Debug.Log(lstlocation[0]);
                URLInstallationsGetToken = lstlocation[0];
                // Takes the location from the first /v3 onward; a location ending in
                // /v3/installations/g yields /v3/installations/g. A location without /v3 gives
                // IndexOf -1, and Substring then throws ArgumentOutOfRangeException.
                InstallationsGetTokenPath = lstlocation[0].Substring(lstlocation[0].IndexOf("/v3"));
                Debug.Log(InstallationsGetTokenPath);
            }
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/installations:" + installationsRequest.Exception.Message);
        }
    }

    /// <summary>
    /// Posts a sign-up body holding an email and the current device token to SignupSilentPath; the
    /// response is only logged.
    /// </summary>
    IEnumerator SignupSilentRequest()
    {
        SyranexAPIDeviceInfo.SignupData signupData = new SyranexAPIDeviceInfo.SignupData();
        signupData.email = "test@test.com";
        signupData.deviceToken = DeviceToken;
        string jsonStr = JsonUtility.ToJson(signupData);
        Debug.Log(jsonStr);

        currentTimestamp = getTimestamp();
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(jsonStr, "POST", SignupSilentPath, string.Empty));
        //SignupSilent
        HTTPRequest signupSilentRequest = new HTTPRequest(new Uri(serverURL + SignupSilentPath), HTTPMethods.Post);
        signupSilentRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        signupSilentRequest.AddHeader("Authorization", authHeader);
        signupSilentRequest.RawData = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        signupSilentRequest.Send();
        yield return StartCoroutine(signupSilentRequest);

        if (signupSilentRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/users/signup/silent: Message:" + signupSilentRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/users/signup/silent: Status Code:" + signupSilentRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/users/signup/silent: Downloaded Data:" + signupSilentRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/users/signup/silent:" + signupSilentRequest.Exception.Message);
        }
    }

    /// <summary>
    /// Gets the user record for UserGuid with a signed GET and an empty body. Install and
    /// CheckDeviceToken wait for it before raising APIInitialized, but the response is only logged.
    /// </summary>
    IEnumerator UserInfoRequest()
    {

        currentTimestamp = getTimestamp();
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(string.Empty, "GET", UserInfoPath + "/" + UserGuid, string.Empty));
        //UserInfo
        HTTPRequest userInfoRequest = new HTTPRequest(new Uri(serverURL + UserInfoPath + "/" + UserGuid), HTTPMethods.Get);
        userInfoRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        userInfoRequest.AddHeader("Authorization", authHeader);
        userInfoRequest.Send();
        yield return StartCoroutine(userInfoRequest);

        if (userInfoRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/users/{userGuid}: Message:" + userInfoRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/users/{userGuid}: Status Code:" + userInfoRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/users/{userGuid}: Downloaded Data:" + userInfoRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/users/{userGuid}:" + userInfoRequest.Exception.Message);
        }
    }

    /// <summary>
    /// Posts a Google Play receipt together with UserGuid to ReceiptsGooglePath; the result is only
    /// logged, so callers learn nothing about acceptance.
    /// </summary>
    IEnumerator SendAndroidPurchase(string receipt)
    {
        SyranexAPIPayments.AndroidPurchase androidPurchase = new SyranexAPIPayments.AndroidPurchase();
        androidPurchase.UserGUID = UserGuid;
        androidPurchase.Receipt = receipt;
        string jsonStr = JsonUtility.ToJson(androidPurchase);
        Debug.Log(jsonStr);

        currentTimestamp = getTimestamp();
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(jsonStr, "POST", ReceiptsGooglePath, string.Empty));
        //GooglePurchase
        HTTPRequest googlePurchaseRequest = new HTTPRequest(new Uri(serverURL + ReceiptsGooglePath), HTTPMethods.Post);
        googlePurchaseRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        googlePurchaseRequest.AddHeader("Authorization", authHeader);
        googlePurchaseRequest.RawData = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        googlePurchaseRequest.Send();
        yield return StartCoroutine(googlePurchaseRequest);

        if (googlePurchaseRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/payments/receipts/google: Message:" + googlePurchaseRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/payments/receipts/google: Status Code:" + googlePurchaseRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/payments/receipts/google: Downloaded Data:" + googlePurchaseRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/payments/receipts/google:" + googlePurchaseRequest.Exception.Message);
        }

    }

    /// <summary>
    /// Posts an App Store receipt together with UserGuid to ReceiptsApplePath; as with the Android
    /// version, the outcome is only logged.
    /// </summary>
    IEnumerator SendIOSPurchase(string receipt)
    {
        SyranexAPIPayments.IOSPurchase iosPurchase = new SyranexAPIPayments.IOSPurchase();
        iosPurchase.UserGUID = UserGuid;
        iosPurchase.Receipt = receipt;
        string jsonStr = JsonUtility.ToJson(iosPurchase);
        Debug.Log(jsonStr);

        currentTimestamp = getTimestamp();
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(jsonStr, "POST", ReceiptsApplePath, string.Empty));
        //ApplePurchase
        HTTPRequest applePurchaseRequest = new HTTPRequest(new Uri(serverURL + ReceiptsApplePath), HTTPMethods.Post);
        applePurchaseRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        applePurchaseRequest.AddHeader("Authorization", authHeader);
        applePurchaseRequest.RawData = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        applePurchaseRequest.Send();
        yield return StartCoroutine(applePurchaseRequest);

        if (applePurchaseRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/payments/receipts/apple: Message:" + applePurchaseRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/payments/receipts/apple: Status Code:" + applePurchaseRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/payments/receipts/apple: Downloaded Data:" + applePurchaseRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing /v3/payments/receipts/apple:" + applePurchaseRequest.Exception.Message);
        }

    }

    /// <summary>
    /// Asks for the purchases recorded for this installation with a GET on AppPaymentsPath plus the
    /// installation GUID; the response is only logged.
    /// </summary>
    IEnumerator GetApplicationPurchases()
    {
        currentTimestamp = getTimestamp();
        string authHeader = "Signature " + string.Format("clientId=\"{0}\",algorithm=\"{1}\",timestamp=\"{2}\",signature=\"{3}\"", clientId, "hmac-sha256", currentTimestamp, GetSignature(string.Empty, "GET", AppPaymentsPath + "/" + InstallationGuid, string.Empty));
        HTTPRequest getApplicationPurchaseRequest = new HTTPRequest(new Uri(serverURL + AppPaymentsPath + "/" + InstallationGuid), HTTPMethods.Get);
        getApplicationPurchaseRequest.SetHeader("Content-Type", "application/json; charset=UTF-8");
        getApplicationPurchaseRequest.AddHeader("Authorization", authHeader);
        getApplicationPurchaseRequest.Send();
        yield return StartCoroutine(getApplicationPurchaseRequest);

        if (getApplicationPurchaseRequest.Exception == null)
        {
            Debug.Log("SyranexAPI:/v3/payments/installations/{installationId}: Message:" + getApplicationPurchaseRequest.Response.Message);
            Debug.Log("SyranexAPI:/v3/payments/installations/{installationId}: Status Code:" + getApplicationPurchaseRequest.Response.StatusCode);
            Debug.Log("SyranexAPI:/v3/payments/installations/{installationId}: Downloaded Data:" + getApplicationPurchaseRequest.Response.DataAsText);
        }
        else
        {
            Debug.Log("SyranexAPI:Error processing/v3/payments/installations/{installationId}:" + getApplicationPurchaseRequest.Exception.Message);
        }
    }




    /// <summary>
    /// Payload of BlockApplication, telling handlers why the app should be blocked; the shown code
    /// only raises it with NetworkUnavailable.
    /// </summary>
    public class AppBlockEventArgs : EventArgs
    {
        public enum BlockEventType
        {
            TrialEnd,
            NetworkUnavailable
        }
        public BlockEventType AppBlockType { get; set; }
    }
}
