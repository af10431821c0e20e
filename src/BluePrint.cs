/*
 * Keeps a game piece's home position, places the piece there and can slide it back. Start loads
 * this piece's candidate positions from the "positions" text resource, then places the piece at
 * slot 0, or at the saved slot for Player1; Player2's positions are mirrored through the origin.
 * SetToBluePrintPosition starts a 0.5 s move that Update plays toward BluePrintPosition, and while
 * it runs netObj.isNotSync stays true. The set and save flags copy the current position into a
 * slot and write this piece's slots back to the XML file.
 */
using System.IO;
using System.Xml;

using UnityEngine;

public class BluePrint : MonoBehaviour
{
	/// <summary>
	/// Target of the return move; SetPosition writes it and Update's interpolation ends on it.
	/// </summary>
	public Vector3 BluePrintPosition;
	bool isMoveToBluePrintPosition;
	float timeBluePrintPosition;
	Vector3 oldBluePrintPosition;

	public NetObject netObj;
	public Player player;
	public int id;
	/// <summary>
	/// Load writes into this array by the "pos" attribute, so it must already be sized for every
	/// pos index the resource holds for this id.
	/// </summary>
	public Vector2[] positions;
	public int posI;
	public bool save;
	public bool set;
	public static string posStr;

	public void SetToBluePrintPosition()
	{
		isMoveToBluePrintPosition = true;
		// The move lasts 0.5 s.
		timeBluePrintPosition = Time.time + 0.5f;

		// Captured so the interpolation starts from wherever the piece is now, not from its
		// previous home.
		oldBluePrintPosition = transform.localPosition;
	}

	void Start()
	{
		if (player != null)
		{
			// Load must run before SetPosition, which reads from positions.
			Load();
			SetPosition(0);

			if (player.type == Player.eType.Player1)
			{
				// A saved slot outside 0 to 3 is ignored by SetPosition, which leaves the piece at
				// slot 0.
				int id = Prefs.GetInt("selectedPosition");
				SetPosition(id); 
			}
		}
	}

	public void SetPosition(int pos)
	{
		if (player.type == Player.eType.Player1 && pos >= 0 && pos <= 3)
		{
			transform.localPosition = positions[pos];
			BluePrintPosition = transform.localPosition;
		}

		if (player.type == Player.eType.Player2)
		{
			// Mirrors through the origin, so a stored (1.5, -2) places Player2's piece at (-1.5,
			// 2).
			transform.localPosition = positions[pos] * -1f;
			BluePrintPosition = transform.localPosition;
		}
	}

	void Load()
	{
		string text = Resources.Load<TextAsset>("positions").ToString();

		XmlDocument xml = new XmlDocument();
		xml.XmlResolver = null;
		xml.LoadXml(text);
		XmlTextReader xmlReader = new XmlTextReader(new StringReader(text));
		xmlReader.XmlResolver = null;

		while (xmlReader.Read())
		{
			// Matches elements named "pos" and keeps only those whose id equals this piece's id;
			// other pieces' entries are skipped.
			if (xmlReader.Name == "pos")
			{
				int idParsed = int.Parse(xmlReader.GetAttribute("id"));
				if (idParsed == id)
				{
					int posId = int.Parse(xmlReader.GetAttribute("pos"));
					Vector2 posV = new Vector2(float.Parse(xmlReader.GetAttribute("x")), float.Parse(xmlReader.GetAttribute("y")));
					positions[posId] = posV;
				}
			}
		}
	}

	void Update()
	{
		if (isMoveToBluePrintPosition)
		{
			// With 0.5 s left, f = 1 - 0.5 / 0.5 = 0; once the end time passes f exceeds 1 and the
			// snap branch runs.
			float f = 1f - (timeBluePrintPosition - Time.time) / 0.5f;
			if (f <= 1f)
			{
				transform.localPosition = Vector3.Lerp(oldBluePrintPosition, BluePrintPosition, f);
			}
			else
			{
				transform.localPosition = BluePrintPosition;
				isMoveToBluePrintPosition = false;
			}
		}

		// Holds true for the whole move and drops to false on the frame after the snap.
		netObj.isNotSync = isMoveToBluePrintPosition;

		if (set)
		{
			set = false;
			// The Vector3 converts to Vector2, so z is dropped from the stored slot.
			positions[posI] = transform.localPosition;
		}

		if (save)
		{
			save = false;

			int p = 0;
			posStr = string.Empty;
			foreach (Vector2 v in positions)
			{
				// p is the array index, so the written pos attributes run 0, 1, 2 and so on in
				// slot order.
				posStr += "<pos id=\"" + id + "\" pos=\"" + p + "\" x=\"" + v.x + "\" y=\"" + v.y + "\"/>\n";
				p++;
			}

			// This piece's entries take the place of its old ones; the other pieces' entries stay.
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.Load("Assets/Resources/positions.xml");
			XmlNodeList old = xml.SelectNodes("/Positions/pos[@id='" + id + "']");
			for (int i = old.Count - 1; i >= 0; i--)
			{
				old[i].ParentNode.RemoveChild(old[i]);
			}
			// Appended as raw text, so posStr must be well-formed XML fragments.
			xml.DocumentElement.InnerXml += posStr;
			xml.Save("Assets/Resources/positions.xml");
		}
	}
}
