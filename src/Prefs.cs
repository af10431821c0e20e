/*
 * Wraps PlayerPrefs so that each non-local Set call both saves locally and queues a record of
 * type, id, key and value for the server. The queue lives in prefs and is mirrored into the
 * PrefsList pref as an XML list of JSON strings, so Awake can restore it after a restart. Update
 * sends the oldest record through Fox every 30 seconds while connected and logged in, and
 * RemovePref drops a record by id.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Sfs2X.Entities.Data;


public class Prefs : MonoBehaviour
{
    private static Prefs Instance_ = null;
    public static Prefs Instance
    {
        get
        {

            if (Instance_ == null)
            {
                // Created on first access and kept across scene loads by Awake.
                Instance_ = new GameObject("Prefs").AddComponent<Prefs>().GetComponent<Prefs>();
            }
            return Instance_;
        }
    }

    public List<Sfs2X.Entities.Data.SFSObject> prefs;

    private int id_ = 0;
    /// <summary>
    /// Last record id issued. The setter persists it under idPref with the local-only SetInt; this
    /// matters because the queued SetInt increments id and would otherwise recurse endlessly.
    /// </summary>
    public int id
    {
        get
        {
            return id_;
        }
        set
        {
            id_ = value;
            SetInt("idPref",value,true);
        }
    }

    /// <summary>
    /// Adds under the lock and rewrites the whole saved list each time, so PrefsList matches the
    /// queue after every add.
    /// </summary>
    public void AddPref(Sfs2X.Entities.Data.SFSObject pref)
    {
        lock (prefs)
        {
            prefs.Add(pref);

            XmlSerializer ser = new XmlSerializer(typeof(List<string>));
            StringWriter stringWriter = new StringWriter();

            prefsJsons.Clear();
            foreach(SFSObject obj in prefs)
            {
                prefsJsons.Add(obj.ToJson());
            }
            ser.Serialize(stringWriter,prefsJsons);
           
            PlayerPrefs.SetString("PrefsList", stringWriter.ToString());
        }
        
    }

    /// <summary>
    /// Removes the first record with the given id; unknown ids change nothing. A removal resets
    /// timeOut to 0, so Update sends the next record on its following frame.
    /// </summary>
    public void RemovePref(int id)
    {
        

        lock (prefs)
        {
            SFSObject pref = null;
            foreach(SFSObject p in prefs)
            {   
                if(p.GetInt("id") == id)
                {
                    pref = p;
                    break;
                }
            }

            if (pref != null) {
                prefs.Remove(pref);
                timeOut = 0;
                XmlSerializer ser = new XmlSerializer(typeof(List<string>));
                StringWriter stringWriter = new StringWriter();

                prefsJsons.Clear();
                foreach (SFSObject obj in prefs) {
                    prefsJsons.Add(obj.ToJson());
                }

                ser.Serialize(stringWriter, prefsJsons);

                PlayerPrefs.SetString("PrefsList", stringWriter.ToString());
                print("Remove Record: "+id);
            }

       }

    }

    [SerializeField] private List<string> prefsJsons = new List<string>();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // Restores the counter before any record is made. With no saved value PlayerPrefs returns
        // 0, so the first record gets id 1.
        id = GetInt("idPref");

        prefs = new List<Sfs2X.Entities.Data.SFSObject>();
        string jsonText = GetString("PrefsList");

        // An empty PrefsList means nothing is pending.
        if (jsonText.Length > 0)
        {
           

            XmlSerializer ser = new XmlSerializer(typeof(List<string>));
            XmlTextReader reader = new XmlTextReader(new StringReader(jsonText));
            reader.XmlResolver = null;
            List<string> jsons = ser.Deserialize(reader) as List<string>;
            foreach (string j in jsons) {
                prefs.Add(SFSObject.NewFromJsonData(j) as SFSObject);
            }
        }

        print("Prefs Count:" + prefs.Count);
    }

    // Use this for initialization
    void Start()
    {

    }

    public float timeOut;

    // Update is called once per frame
    void Update() {
        if(Fox.Instance != null){
            if (Fox.Instance.isConnected && Fox.Instance.isLogin)
            {
                if (prefs.Count > 0)
                {
                    // Sends the head record and then waits 30 seconds, e.g. a send at Time.time 12
                    // allows the next at 42. The head stays queued and is resent until RemovePref
                    // takes it out.
                    if (Time.time > timeOut)
                    {
                        timeOut = Time.time + 30;
                        Fox.Instance.SendPref(prefs[0]);
                        print("Send Record: " + prefs[0].GetInt("id"));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves locally, then queues a record with the next id, e.g. SetInt with key coins and value 5
    /// when id is 7 queues type int, id 8, key coins, value 5.
    /// </summary>
    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);

        SFSObject obj = new SFSObject();
        obj.PutUtfString("type","int");
        Instance.id++;
        obj.PutInt("id",Instance.id);
        obj.PutUtfString("key",key);
        obj.PutInt("value",value);

        Instance.AddPref(obj);
    }

    /// <summary>
    /// isLocal true skips the queue; false behaves like the two-argument overload.
    /// </summary>
    public static void SetInt(string key,int value, bool isLocal)
    {
        if (isLocal)
        {
            PlayerPrefs.SetInt(key,value);
        }
        else
        {
            SetInt(key, value);
        }
    }

    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        SFSObject obj = new SFSObject();
        obj.PutUtfString("type","string");
        Instance.id++;
        obj.PutInt("id", Instance.id);
        obj.PutUtfString("key", key);
        obj.PutUtfString("value", value);

        Instance.AddPref(obj);
    }

    public static void SetString(string key, string value, bool isLocal)
    {
        if (isLocal)
        {
            PlayerPrefs.SetString(key, value);
        }
        else
        {
            SetString(key, value);
        }
    }

    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
        SFSObject obj = new SFSObject();
        obj.PutUtfString("type","float");
        Instance.id++;
        obj.PutInt("id", Instance.id);
        obj.PutUtfString("key", key);
        obj.PutFloat("value", value);

        Instance.AddPref(obj);
    }
    public static void SetFloat(string key, float value,bool isLocal)
    {
        if (isLocal)
        {
            PlayerPrefs.SetFloat(key,value);
        }
        else
        {
            SetFloat(key, value);
        }
    }

    public static float GetFloat(string key)
    {
        return PlayerPrefs.GetFloat(key);
    }
}
