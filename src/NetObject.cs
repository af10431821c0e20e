/*
 * Synchronizes one object's transform between two online players. On Player1's side Sync runs
 * sentRate times per second and on every collision, packing position, optional velocity, rotation,
 * scale and wake state into an "UpdateTransform" package sent through Net.AddData under SendID.
 * Incoming packages for ReciveID are queued by AddAction with their due time. FixedUpdate calls
 * Process to apply due ones, then on Player2's side interpolates rotation, position and scale
 * toward the last targets over one send interval. isInvertTransform mirrors received values for
 * the opposite view.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

public class NetObject : MonoBehaviour
{
	/// <summary>
	/// One queued package: time is the local millisecond when it becomes due, and isDelete marks it
	/// as applied.
	/// </summary>
	public class Action
	{
		public long time;

		public SFSObject package;

		public bool isDelete;
	}

	public string SendID;

	public string ReciveID;

	public bool isRotate;

	public bool isRigidbody;

	public bool isPosLerp;

	public bool isScaleLerp;

	public bool isNoPosRecive;

	public bool isInvertTransform;

	public bool isWake;

	/// <summary>
	/// Sends per second; 1/sentRate is both the Sync period and the interpolation window, e.g. 5
	/// gives 0.2 s.
	/// </summary>
	public int sentRate = 5;

	private Rigidbody2D rig;

	private Quaternion lerpRotQuartOld;

	private Quaternion lerpRotQuartNew;

	private float lerpRotTimeNew;

	private Vector3 lerpPosOld;

	private Vector3 lerpPosNew;

	private float lerpPosTimeNew;

	private Vector3 lerpScaleOld;

	private Vector3 lerpScaleNew;

	private float lerpScaleTimeNew;

	public GameObject wakeObj;

	public GameObject obj;

	public bool isNotSync;

	public List<Action> actions;

	public List<Action> removeActions;

	public void AddAction(string id, long time, SFSObject package)
	{
		// Every NetObject gets every object message, so packages for other ids are ignored here.
		if (ReciveID == id)
		{
			Action action = new Action();
			action.time = time;
			action.package = package;
			lock (action)
			{
				actions.Add(action);
			}
		}
	}

	public void Sync()
	{
		if (Session.CurrentPlayer != Player.eType.Player1 || !Session.IsOnlineMode() || isNotSync)
		{
			return;
		}
		SFSObject data = new SFSObject();
		data.PutUtfString("CMD", "UpdateTransform");
		data.PutBool("isRigidbody", isRigidbody);
		// Velocity is read only when isRigidbody, the same condition under which Awake fetches
		// rig.
		if (isRigidbody)
		{
			data.PutFloat("Vel_X", rig.velocity.x);
			data.PutFloat("Vel_Y", rig.velocity.y);
		}
		data.PutFloat("Pos_X", obj.transform.localPosition.x);
		data.PutFloat("Pos_Y", obj.transform.localPosition.y);
		data.PutBool("isRotate", isRotate);
		if (isRotate)
		{
			data.PutFloat("Rot_Z", obj.transform.rotation.eulerAngles.z);
		}
		data.PutBool("isScaleLerp", isScaleLerp);
		if (isScaleLerp)
		{
			data.PutFloat("Scale_X", obj.transform.localScale.x);
			data.PutFloat("Scale_Y", obj.transform.localScale.y);
			data.PutFloat("Scale_Z", obj.transform.localScale.z);
		}
		data.PutBool("isWake", isWake);
		if (isWake)
		{
			// Sends the wake object's own active flag so the receiver can mirror it.
			data.PutBool("isWakeObj", wakeObj.gameObject.activeSelf);
		}
		Net.AddData(SendID, data);
	}

	public void Process()
	{
		if (actions != null)
		{
			foreach (Action action in actions)
			{
				// Actions wait until their time has passed; isDelete skips entries applied but not
				// yet removed.
				if (Tools.GetMilliSeconds() < action.time || action.isDelete)
				{
					continue;
				}
				string cmd = action.package.GetUtfString("CMD");
				if (cmd != "UpdateTransform")
				{
					// A "Force" package applies the received impulse, negated when inverted, then
					// deselects all players and calls Game's turn, puck and zone resets.
					if (cmd == "Force")
					{
						Config.isKicked = true;
						Vector2 force = new Vector2(action.package.GetFloat("x"), action.package.GetFloat("y"));
						if (isInvertTransform)
						{
							force *= -1f;
						}
						rig.AddForce(force, ForceMode2D.Impulse);
						foreach (Player player in Game.Instance.players)
						{
							player.Deselect();
						}
						Game.Instance.SetTimeToResetTurn();
						Game.Instance.SetShaibaToRigidbody();
						Game.Instance.ClearZone();
					}
				}
				else
				{
					if (action.package.GetBool("isRigidbody"))
					{
						Vector2 velocity = new Vector2(action.package.GetFloat("Vel_X"), action.package.GetFloat("Vel_Y"));
						if (isInvertTransform)
						{
							velocity *= -1f;
						}
						rig.velocity = velocity;
					}
					if (!isNoPosRecive)
					{
						if (!isPosLerp)
						{
							// Z is kept from the object's current world position; only X and Y
							// come from the package.
							Vector3 localPosition = new Vector3(action.package.GetFloat("Pos_X"), action.package.GetFloat("Pos_Y"), obj.transform.position.z);
							if (isInvertTransform)
							{
								localPosition *= -1f;
							}
							obj.transform.localPosition = localPosition;
						}
						else
						{
							Vector3 position = new Vector3(action.package.GetFloat("Pos_X"), action.package.GetFloat("Pos_Y"), obj.transform.position.z);
							if (isInvertTransform)
							{
								position *= -1f;
							}
							// Lerp mode stores start and target; FixedUpdate moves between them
							// until lerpPosTimeNew, one interval later.
							lerpPosOld = obj.transform.localPosition;
							lerpPosNew = position;
							lerpPosTimeNew = Time.time + 1f / sentRate;
						}
					}
					if (action.package.GetBool("isRotate"))
					{
						lerpRotQuartOld = obj.transform.rotation;
						lerpRotQuartNew = Quaternion.Euler(0f, 0f, action.package.GetFloat("Rot_Z"));
						lerpRotTimeNew = Time.time + 1f / sentRate;
						if (isInvertTransform)
						{
							// The inverted view adds 180 degrees to the z rotation, e.g. 30
							// becomes 210.
							lerpRotQuartNew = Quaternion.Euler(0f, 0f, action.package.GetFloat("Rot_Z") + 180f);
						}
					}
					if (action.package.GetBool("isScaleLerp"))
					{
						lerpScaleOld = obj.transform.localScale;
						lerpScaleNew = new Vector3(action.package.GetFloat("Scale_X"), action.package.GetFloat("Scale_Y"), action.package.GetFloat("Scale_Z"));
						lerpScaleTimeNew = Time.time + 1f / sentRate;
					}
					if (action.package.GetBool("isWake"))
					{
						wakeObj.SetActive(action.package.GetBool("isWakeObj"));
					}
				}
				// Applied actions are collected and removed after the loop, because the list can't
				// be changed while it is enumerated.
				action.isDelete = true;
				removeActions.Add(action);
			}
		}
		if (removeActions.Count <= 0)
		{
			return;
		}
		foreach (Action removeAction in removeActions)
		{
			actions.Remove(removeAction);
		}
		removeActions.Clear();
	}

	private void Awake()
	{
		// Lists exist before anything queues actions, and obj defaults to this GameObject; the
		// first Sync runs after one interval.
		actions = new List<Action>();
		removeActions = new List<Action>();
		if (obj == null)
		{
			obj = base.gameObject;
		}
		if (isRigidbody)
		{
			rig = obj.GetComponent<Rigidbody2D>();
		}
		float time = 1f / sentRate;
		InvokeRepeating("Sync", time, time);
	}

	private void Start()
	{
		// Net.instance is assigned in Net.Awake, before this Start.
		Net.instance.OnObjectMessage += AddAction;
	}

	private void OnDestroy()
	{
		Net.instance.OnObjectMessage -= AddAction;
	}

	private void OnCollisionEnter2D(Collision2D obj)
	{
		Sync();
	}

	private void FixedUpdate()
	{
		Process();
		if (Session.CurrentPlayer != Player.eType.Player2 || !Session.IsOnlineMode())
		{
			return;
		}
		if (isRotate)
		{
			// rotT goes from 0 at receipt to 1 at lerpRotTimeNew; with sentRate 5, 0.1 s after
			// receipt it is 1 - 0.1/0.2 = 0.5, and Quaternion.Lerp clamps it.
			float rotT = 1f - (lerpRotTimeNew - Time.time) / (1f / sentRate);
			// A zero z component excludes the all-zero default before any package arrives; results
			// containing NaN are discarded.
			if (lerpRotQuartNew.z != 0f)
			{
				Quaternion quaternion = Quaternion.Lerp(lerpRotQuartOld, lerpRotQuartNew, rotT);
				if (!float.IsNaN(quaternion.x) && !float.IsNaN(quaternion.y) && !float.IsNaN(quaternion.z) && !float.IsNaN(quaternion.w))
				{
					obj.transform.rotation = quaternion;
				}
			}
		}
		if (isPosLerp)
		{
			float posT = 1f - (lerpPosTimeNew - Time.time) / (1f / sentRate);
			// Position moves only inside the window, so afterwards it stays at the last value set.
			if (posT >= 0f && posT <= 1f)
			{
				Vector2 position = Vector2.Lerp(lerpPosOld, lerpPosNew, posT);
				obj.transform.localPosition = new Vector3(position.x, position.y, obj.transform.localPosition.z);
			}
		}
		if (isScaleLerp)
		{
			float t = 1f - (lerpScaleTimeNew - Time.time) / (1f / sentRate);
			// Vector3.Lerp clamps t, so the scale holds at the target once the window has passed.
			obj.transform.localScale = Vector3.Lerp(lerpScaleOld, lerpScaleNew, t);
		}
	}
}
