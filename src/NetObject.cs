using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

public class NetObject : MonoBehaviour
{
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
		SFSObject sFSObject = new SFSObject();
		sFSObject.PutUtfString("CMD", "UpdateTransform");
		sFSObject.PutBool("isRigidbody", isRigidbody);
		if (isRigidbody)
		{
			sFSObject.PutFloat("Vel_X", rig.velocity.x);
			sFSObject.PutFloat("Vel_Y", rig.velocity.y);
		}
		sFSObject.PutFloat("Pos_X", obj.transform.localPosition.x);
		sFSObject.PutFloat("Pos_Y", obj.transform.localPosition.y);
		sFSObject.PutBool("isRotate", isRotate);
		if (isRotate)
		{
			sFSObject.PutFloat("Rot_Z", obj.transform.rotation.eulerAngles.z);
		}
		sFSObject.PutBool("isScaleLerp", isScaleLerp);
		if (isScaleLerp)
		{
			sFSObject.PutFloat("Scale_X", obj.transform.localScale.x);
			sFSObject.PutFloat("Scale_Y", obj.transform.localScale.y);
			sFSObject.PutFloat("Scale_Z", obj.transform.localScale.z);
		}
		sFSObject.PutBool("isWake", isWake);
		if (isWake)
		{
			sFSObject.PutBool("isWakeObj", wakeObj.gameObject.activeSelf);
		}
		Net.AddData(SendID, sFSObject);
	}

	public void Process()
	{
		if (actions != null)
		{
			foreach (Action action in actions)
			{
				if (Tools.GetMilliSeconds() < action.time || action.isDelete)
				{
					continue;
				}
				string utfString = action.package.GetUtfString("CMD");
				if (!(utfString == "UpdateTransform"))
				{
					if (utfString == "Force")
					{
						float @float = action.package.GetFloat("x");
						float float2 = action.package.GetFloat("y");
						Config.isKicked = true;
						Vector2 vector = new Vector2(@float, float2);
						if (isInvertTransform)
						{
							vector *= -1f;
						}
						rig.AddForce(vector, ForceMode2D.Impulse);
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
						float float3 = action.package.GetFloat("Vel_X");
						float float4 = action.package.GetFloat("Vel_Y");
						Vector2 velocity = new Vector2(float3, float4);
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
							float float5 = action.package.GetFloat("Pos_X");
							float float6 = action.package.GetFloat("Pos_Y");
							Vector3 localPosition = new Vector3(float5, float6, obj.transform.position.z);
							if (isInvertTransform)
							{
								localPosition *= -1f;
							}
							obj.transform.localPosition = localPosition;
						}
						else
						{
							float float7 = action.package.GetFloat("Pos_X");
							float float8 = action.package.GetFloat("Pos_Y");
							Vector3 vector2 = new Vector3(float7, float8, obj.transform.position.z);
							if (isInvertTransform)
							{
								vector2 *= -1f;
							}
							lerpPosOld = obj.transform.localPosition;
							lerpPosNew = vector2;
							lerpPosTimeNew = Time.time + 1f / (float)sentRate;
						}
					}
					if (action.package.GetBool("isRotate"))
					{
						lerpRotQuartOld = obj.transform.rotation;
						lerpRotQuartNew = Quaternion.Euler(0f, 0f, action.package.GetFloat("Rot_Z"));
						lerpRotTimeNew = Time.time + 1f / (float)sentRate;
						if (isInvertTransform)
						{
							lerpRotQuartNew = Quaternion.Euler(0f, 0f, action.package.GetFloat("Rot_Z") + 180f);
						}
					}
					if (action.package.GetBool("isScaleLerp"))
					{
						float float9 = action.package.GetFloat("Scale_X");
						float float10 = action.package.GetFloat("Scale_Y");
						float float11 = action.package.GetFloat("Scale_Z");
						lerpScaleOld = obj.transform.localScale;
						lerpScaleNew = new Vector3(float9, float10, float11);
						lerpScaleTimeNew = Time.time + 1f / (float)sentRate;
					}
					if (action.package.GetBool("isWake"))
					{
						bool @bool = action.package.GetBool("isWakeObj");
						wakeObj.SetActive(@bool);
					}
				}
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
		float time = 1f / (float)sentRate;
		InvokeRepeating("Sync", time, time);
	}

	private void Start()
	{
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
			float num = 1f - (lerpRotTimeNew - Time.time) / (1f / (float)sentRate);
			if (lerpRotQuartNew.z != 0f)
			{
				Quaternion quaternion = Quaternion.Lerp(lerpRotQuartOld, lerpRotQuartNew, num);
				if (!float.IsNaN(quaternion.x) && !float.IsNaN(quaternion.y) && !float.IsNaN(quaternion.z) && !float.IsNaN(quaternion.w))
				{
					obj.transform.rotation = quaternion;
				}
			}
		}
		if (isPosLerp)
		{
			float num2 = 1f - (lerpPosTimeNew - Time.time) / (1f / (float)sentRate);
			if (num2 >= 0f && num2 <= 1f)
			{
				Vector2 vector = Vector2.Lerp(lerpPosOld, lerpPosNew, num2);
				obj.transform.localPosition = new Vector3(vector.x, vector.y, obj.transform.localPosition.z);
			}
		}
		if (isScaleLerp)
		{
			float t = 1f - (lerpScaleTimeNew - Time.time) / (1f / (float)sentRate);
			Vector3 vector2 = Vector3.Lerp(lerpScaleOld, lerpScaleNew, t);
			obj.transform.localScale = new Vector3(vector2.x, vector2.y, vector2.z);
		}
	}
}
