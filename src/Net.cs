/*
 * Batches outgoing game actions and dispatches incoming ones for online play. AddData and
 * AddSystemData queue ActionData items stamped with local milliseconds into a static list.
 * SentData, repeated every timeToSend seconds from Start, serializes that list to XML, clears it
 * and sends it through Fox. ReciveData parses incoming XML, moves each item's time by the
 * nullTime/snulltime offset plus buffer, and raises OnSystemMessage or, once isInit,
 * OnObjectMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Sfs2X.Entities.Data;
using UnityEngine;

public class Net : MonoBehaviour
{
	[Serializable]
	public class ActionData
	{
		public string id;

		public long time;

		public string data;

		public bool isSystem;
	}

	public static Net instance;

	public bool isInit;

	/// <summary>
	/// Delay in seconds added to every incoming action time; 1 adds 1000 ms.
	/// </summary>
	public float buffer = 1f;

	public float timeToSend = 0.15f;

	public long snulltime;

	public long nullTime;

	[SerializeField]
	public static List<ActionData> actionData = new List<ActionData>();

	public Action<long, SFSObject, long> OnSystemMessage = delegate
	{
	};

	public Action<string, long, SFSObject> OnObjectMessage = delegate
	{
	};

	public void ReciveData(string data)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<ActionData>));
		StringReader textReader = new StringReader(data);
		XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
		// With no XmlResolver the reader resolves no external entities or DTDs.
		xmlReaderSettings.XmlResolver = null;
		List<ActionData> list = xmlSerializer.Deserialize(XmlReader.Create(textReader, xmlReaderSettings)) as List<ActionData>;
		foreach (ActionData item in list)
		{
			// Example: nullTime 5000, snulltime 2000, item time 2500, buffer 1 gives 5000 + 2500 -
			// 2000 + 1000 = 6500.
			long time = nullTime + item.time - snulltime + (long)(buffer * 1000f);
			if (!item.isSystem)
			{
				if (isInit)
				{
					OnObjectMessage(item.id, time, SFSObject.NewFromJsonData(item.data));
				}
			}
			else
			{
				// System messages also receive the sender's unshifted time as the third argument.
				OnSystemMessage(time, SFSObject.NewFromJsonData(item.data), item.time);
			}
		}
	}

	public void SentData()
	{
		if (actionData.Count > 0)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<ActionData>));
			StringWriter stringWriter = new StringWriter();
			xmlSerializer.Serialize(stringWriter, actionData);
			lock (actionData)
			{
				actionData.Clear();
			}
			string xml = stringWriter.ToString();
			Fox.Instance.SendRoomData(xml);
		}
	}

	public static void AddData(string id, SFSObject package)
	{
		// Object actions are dropped unless an initialized Net exists; AddSystemData queues
		// regardless.
		if (instance != null && instance.isInit)
		{
			ActionData item = new ActionData();
			item.time = Tools.GetMilliSeconds();
			item.data = package.ToJson();
			item.id = id;
			lock (actionData)
			{
				actionData.Add(item);
			}
		}
	}

	public static void AddSystemData(SFSObject package)
	{
		ActionData item = new ActionData();
		item.time = Tools.GetMilliSeconds();
		item.isSystem = true;
		item.data = package.ToJson();
		item.id = string.Empty;
		lock (actionData)
		{
			actionData.Add(item);
		}
	}

	private void OnLeaveRoomUser(string login)
	{
		if (!Session.isEndGame)
		{
			Game.Instance.SetWin(userLeave: true);
		}
	}

	private void Awake()
	{
		// Static entry point used by AddData and by NetObject to subscribe.
		instance = GetComponent<Net>();
		Fox.Instance.OnUpdateData += ReciveData;
		Fox.Instance.OnLeaveRoomUser += OnLeaveRoomUser;
	}

	private void OnDestroy()
	{
		Fox.Instance.OnUpdateData -= ReciveData;
		Fox.Instance.OnLeaveRoomUser -= OnLeaveRoomUser;
	}

	private void Start()
	{
		InvokeRepeating("SentData", timeToSend, timeToSend);
	}

	private void Update()
	{
	}
}
