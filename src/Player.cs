/*
 * Drives one playing piece per side. It loads its side's team bonuses and skin, and on that side's
 * turn lets the user press the piece, drag to aim and release to kick it with a physics impulse. A
 * quick tap instead opens TouchMenu, which calls RevertShot or MegaShot by name to flip the aim or
 * add force to the next shot. Each kick sets Config.isKicked, notifies Game and sends a "Force"
 * message through Net. SetIsAnimTeleportTrue and SetIsAnimTeleportFalse move the piece to the
 * teleportPos chosen by ParkingFines.
 */
using UnityEngine;

public class Player : MonoBehaviour {

    public enum eType
    {
        None,
        Player1,
        Player2
    }

    /// <summary>
    /// Compared with Session.CurrentPlayer to decide whose turn it is, and with ParkingFine.type to
    /// pick a slot.
    /// </summary>
    public eType type = eType.None;


    public Shaiba shaiba;

    public GameObject pricel;

    public SpriteRenderer pricelSpr;

    public GameObject activeCircle;

    public ZoneShaiba zoneShaiba;

    /// <summary>
    /// When set, the shot is forced to full power and the puck is carried along the aim line in
    /// front of the piece.
    /// </summary>
    public bool isShaibaInZone;

    bool isSelected;

    public bool isRevertShot = false;

    public bool isMegaShot = false;

    /// <summary>
    /// Deadline 0.2 s after a press. A release before it counts as a tap that opens the touch menu
    /// instead of shooting.
    /// </summary>
    float timeToTouchMenu;

    public Rigidbody2D rig;

    public bool inVorota;
    public bool leftVorota;
    public bool rightVorota;

    public GameObject flare;

    public TouchMenu touchMenu;

    /// <summary>
    /// Team bonuses from SetTeam: aim only scales the aim marker's length, while force is added to
    /// every kick's strength.
    /// </summary>
    float aim = 1;
    float force = 0;

    public AnimationCurve curveForce;

    public SpriteRenderer skin;

    /// <summary>
    /// Copies the owning user's team bonuses, e.g. ratings of 3 give aim 0.96, a 14 s turn and +40
    /// kick force. A piece of type None keeps aim 1 and force 0.
    /// </summary>
    public void SetTeam()
    {
        if (type == eType.Player1)
        {
            aim = Users.User1.Team.GetAddAim();
            Users.User1.timeTurn = 10f + Users.User1.Team.GetAddTime();
            force = Users.User1.Team.GetAddForce();
            skin.sprite = SkinCache.instance.GetSkin(Users.User1.Team.Name);            
        }
        if(type == eType.Player2)
        {
            aim = Users.User2.Team.GetAddAim();
            Users.User2.timeTurn = 10f + Users.User2.Team.GetAddTime();
            force = Users.User2.Team.GetAddForce();

            // If Player2's team name equals Player1's, it is swapped to a Star colour other than
            // its own so the skins differ; this rewrites Users.User2.Team.Name itself.
            if (Users.User1.Team.Name == Users.User2.Team.Name)
            {
                if (Users.User2.Team.Name == "Star Blue")
                    Users.User2.Team.Name = "Star Red";
                else if (Users.User2.Team.Name == "Star Red")
                    Users.User2.Team.Name = "Star Blue";
                else
                    Users.User2.Team.Name = "Star Red";
            }
            skin.sprite = SkinCache.instance.GetSkin(Users.User2.Team.Name);
        }
    }

    /// <summary>
    /// Clears the selection, both shot modifiers and the puck-zone flag, and closes the touch menu
    /// and the puck zone.
    /// </summary>
    public void Deselect()
    {
        isSelected = false;
        pricel.SetActive(false);
        activeCircle.SetActive(false);
        isRevertShot = false;
        isMegaShot = false;
        isShaibaInZone = false;
		touchMenu.Hide();
        zoneShaiba.Hide();
    }

    void Start()
    {
        pricel.SetActive(false);
        activeCircle.SetActive(false);

        rig = GetComponent<Rigidbody2D>();

        SetTeam();

        pricelSpr = pricel.GetComponent<SpriteRenderer>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (Session.CurrentPlayer == type)
        {
            flare.SetActive(true);
        } else
        {
            flare.SetActive(false);
        }

        // Input is taken only when nothing is moving or being kicked, no goal is pending, a mode is
        // set and this piece is not fouled.
        if (!Config.isKicked && !Config.isMotion && Session.InstanceType != Session.eType.none && !Game.Instance.isGoal && isFoul == 0)
        {
            if (Session.CurrentPlayer == type && Session.GetTryTouch())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (Config.GetActiveLayer(0))
                    {
                        timeToTouchMenu = Time.time + 0.2f;

                        // Casts along z at the cursor; a hit on this piece selects it and shows
                        // the aim marker in place of the ring.
                        RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);
                        for (int i = 0; i < hits.Length; i++)
                        {
                            if (hits[i].collider != null)
                            {
                                if (hits[i].collider.gameObject == gameObject)
                                {
                                    isSelected = true;
                                    pricel.SetActive(true);
                                    activeCircle.SetActive(false);
                                }
                            }
                        }
                    }
                }

                // While it is this side's turn and nothing is selected, the ring marks the piece
                // as selectable.
                if (!activeCircle.activeSelf && !isSelected)
                    activeCircle.SetActive(true);

                // A release within 0.2 s of the press is a tap. It deselects, so the shot block
                // below skips, and opens the menu over this piece.
                if (Input.GetMouseButtonUp(0) && Time.time < timeToTouchMenu && isSelected)
                {
                    isSelected = false;
                    touchMenu.SetObject(gameObject.transform);
                }

            }

            if (isSelected)
            {
                Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                float mouseAngle = Tools.Angle2(transform.position, mousePos) - 90;
                if (isRevertShot)
                {
                    // A reverse shot turns the marker 180 degrees to match the flipped kick
                    // direction.
                    mouseAngle += 180f;
                }
                pricel.transform.rotation = Quaternion.Euler(0, 0, mouseAngle);
                // A drag of 1.4 world units maps to the maximum 3. Drags shorter than 0.42 units
                // (value below 0.9) count as no power.
                float mouseDistance = Vector2.Distance(transform.position, mousePos) / 1.4f * 3f;
                if (mouseDistance < 0.9f) mouseDistance = 0;                

                if (mouseDistance > 3) mouseDistance = 3;

                if (isShaibaInZone)
                {
                    mouseDistance = 3;
                }

                // Marker colour follows the power fraction from 0 to 1.
                pricelSpr.color = gradientColorPricel.Evaluate(mouseDistance / 3);

                // Marker length is the fraction times the aim bonus, e.g. half power with aim 0.96
                // gives 0.48.
                mouseDistance = mouseDistance / 3f * aim;

                if (isShaibaInZone)
                {
                    mouseDistance = 1f * aim;
                }

                // Keeps the marker 0.35 units out from the piece along the aim direction.
                Vector2 pc = Tools.Angle2Vector(mouseAngle + 90) * 0.35f;
                pricel.transform.position = new Vector2(transform.position.x + pc.x, transform.position.y + pc.y);

                pricel.transform.localScale = new Vector3(1, mouseDistance, 1);

                if (isShaibaInZone)
                {
                    // The puck is pinned 0.8 units out along the aim line while aiming.
                    Vector2 pc_shaiba = Tools.Angle2Vector(mouseAngle + 90) * 0.8f;
                    shaiba.transform.position = new Vector2(transform.position.x + pc_shaiba.x, transform.position.y + pc_shaiba.y);
                    shaiba.SetLerp();
                    zoneShaiba.Hide();
                }
            }

            if (Input.GetMouseButtonUp(0) && isSelected && Session.GetTryMove())
            {
                Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Points from the cursor back to the piece, so dragging away shoots the opposite
                // way. A reverse shot uses the drag direction itself.
                Vector3 mouseDirection = new Vector3((transform.position - mousePos).x, (transform.position - mousePos).y).normalized;

                if (isRevertShot)
                {
                    mouseDirection = new Vector3((mousePos - transform.position).x, (mousePos - transform.position).y).normalized;
                }

                // Same mapping as for the marker. Here the full-power override comes first and the
                // clamp comes before the dead-zone check.
                float mouseDistance = Vector2.Distance(transform.position, mousePos) / 1.4f * 3f;

                if (isShaibaInZone)
                {
                    mouseDistance = 3f;
                }

                if (mouseDistance > 3) mouseDistance = 3;

                if (mouseDistance < 0.9f) mouseDistance = 0;

                if (mouseDistance >= 0.9f)
                {
                    if (mouseDistance > 1.4f)
                    {
                        Sound.Instance.PlaySound("Move", 0.5f, false, true);
                    }                    

                    float addMegaShotForce = 0;
                    if (isMegaShot)
                    {
                        addMegaShotForce = 50f;
                        touchMenu.MegaShotUsed();
                    }

                    // Impulse = direction × (fraction × 110 + team force + 50 for a mega shot) ×
                    // curveForce(fraction). E.g. a full drag with force 40 and no mega shot gives
                    // 150 × curveForce(1).
                    Vector3 impulse = (mouseDirection * (mouseDistance / 3f * 110f + force + addMegaShotForce)) * curveForce.Evaluate(mouseDistance / 3f);

                    // An impulse with both components at most 0.6 is multiplied by 3.5.
                    if (Mathf.Abs(impulse.x) <= 0.6f && Mathf.Abs(impulse.y) <= 0.6f)
                    {
                        impulse *= 3.5f;
                    }

                    rig.AddForce(impulse, ForceMode2D.Impulse);                    


                    activeCircle.SetActive(false);
                    // Sets the kick lock checked by the input guard above, then hands turn timing,
                    // puck physics and zone clean-up to Game.
                    Config.isKicked = true;
                    isMegaShot = false;
                    isShaibaInZone = false;

                    Game.Instance.SetTimeToResetTurn();

                    Game.Instance.SetShaibaToRigidbody();

                    Game.Instance.ClearZone();

                    // Sends the same impulse to the other side, keyed by this piece's SendID.
                    var data = new Sfs2X.Entities.Data.SFSObject();
                    data.PutUtfString("CMD", "Force");
                    data.PutFloat("x", impulse.x);
                    data.PutFloat("y", impulse.y);
                    Net.AddData(GetComponent<NetObject>().SendID, data);
                }
            }
        }

        // Any release with a selection drops both modifiers, kick or not. A menu choice therefore
        // applies only to the next drag.
        if (Input.GetMouseButtonUp(0) && isSelected)
        {
            isRevertShot = false;
            isMegaShot = false;
        }

        #region Проверка при уходе в замедление

        if (Config.isMotion || Session.CurrentPlayer != type)
        {
            if (activeCircle.activeSelf)
            {
                activeCircle.SetActive(false);
            }
                
        }

        // Runs after the shot block, so on the release frame the kick is handled before the
        // selection is cleared.
        if (!Input.GetMouseButton(0) && isSelected)
        {
            isSelected = false;
            pricel.SetActive(false);
            isRevertShot = false;
        }

        if (Session.InstanceType == Session.eType.none)
        {
            pricel.SetActive(false);
            activeCircle.SetActive(false);
        }

        #endregion

        if (Config.isMotion)
        {
            pricel.SetActive(false);
        }

        #region Слой

        // Child colliders follow Config layer 0. isLayerActive makes each switch happen once
        // rather than every frame.
        if (Config.GetActiveLayer(0) && !isLayerActive)
        {
            isLayerActive = true;

            Collider2D[] cs = transform.GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < cs.Length; i++)
            {
                cs[i].enabled = true;
            }
        }

        if (!Config.GetActiveLayer(0) && isLayerActive) {
            isLayerActive = false;

            Collider2D[] cs = transform.GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < cs.Length; i++)
            {
                cs[i].enabled = false;
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Reached by name through SendMessage from TouchMenu; renaming it breaks the menu's reverse
    /// button.
    /// </summary>
    void RevertShot()
    {
        isRevertShot = true;
    }

    /// <summary>
    /// Reached by name through SendMessage from TouchMenu; renaming it breaks the mega-shot button.
    /// </summary>
    void MegaShot()
    {
        isMegaShot = true;
    }

    bool isLayerActive = false;

    /// <summary>
    /// Any nonzero value blocks aiming and shooting for this piece in Update.
    /// </summary>
    public int isFoul = 0;
    public bool isUnParking = false;   

    void OnCollisionEnter2D(Collision2D collision)
    {
            // Volume is speed/10 capped at 1, times 0.7, e.g. speed 5 gives 0.35. Hits on another
            // piece also flash at the first contact point.
            float F = rig.velocity.magnitude / 10f; // сила удара
            if (F > 1) F = 1;
            float volume = (F * 0.7f) / 1f;
            if (collision.collider.tag == "Player")
            {
                Flare.Instance.Set(collision.contacts[0].point);
                Sound.Instance.PlaySound("Player", volume, false, true);
            }
            if (collision.collider.tag == "Shaiba")
            {
                Sound.Instance.PlaySound("Player", volume, false, true);               
            }
            if (collision.collider.tag == "Border")
            {
                Sound.Instance.PlaySound("Board", volume, false, true);
            }
    }

    public bool isAnimTeleport = false;
    /// <summary>
    /// While true, ParkingFines starts no second teleport. teleportPos holds the slot position it
    /// chose.
    /// </summary>
    public bool isAnimTeleportCheck = false;
    public Vector3 teleportPos;

    public void SetIsAnimTeleportTrue()
    {
        isAnimTeleport = true;
        // Moves the piece in local space and syncs the result through NetObject.
        transform.localPosition = teleportPos;
        GetComponent<NetObject>().Sync();
    }

    public void SetIsAnimTeleportFalse()
    {
        isAnimTeleport = false;
        // Clearing both flags lets the piece be parked again; teleportPos is also removed from
        // Game.teleportPositions.
        isAnimTeleportCheck = false;

        if (Game.Instance.teleportPositions.Contains(teleportPos))
        {
            Game.Instance.teleportPositions.Remove(teleportPos);
        }
    }

    

    public Gradient gradientColorPricel;

}
