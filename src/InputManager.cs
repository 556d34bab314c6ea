/*
 * Turns touch, on-screen joystick and keyboard or gamepad axis input into one of four movement
 * directions each frame, and raises a "Swipe" event whenever that direction changes. Update picks
 * the source: the swipe joystick when alternative mode is off, the arrow or d-pad joystick when it
 * is on, or the Horizontal and Vertical axes when no touch is held. Each source becomes an angle,
 * which AnalogDirection or AnalogDirection360 buckets into a direction stored in direction, while
 * the shared GameManager arrow is rotated to that angle and dimmed between sectors. releasedTouch
 * records whether the current touch or axis push has ended, and StopPlayerMovement clears
 * detectionEnabled to stop all of this processing.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class InputManager : MonoBehaviour
{
	public static InputManager Instance;

	public JoystickSwipe joystickSwipe;
	public JoystickArrows joystickArrows;
    public JoystickArrows joystickDpad;

    public bool landscapeMode;
    /// <summary>
    /// False uses the swipe joystick; true uses the arrow or d-pad joystick. SetControlScheme sets
    /// it.
    /// </summary>
    public bool alternativeControlMode;
	/// <summary>
	/// True once the current touch or axis push has ended; Update, ReleasedAnalog and
	/// StopPlayerMovement set it.
	/// </summary>
	public bool releasedTouch;
	public bool detectionEnabled;

    /// <summary>
    /// Ratio of this device's screen height in inches to a reference screen 1920 pixels tall at 401
    /// dpi; Awake uses it to scale the swipe threshold.
    /// </summary>
    public float multiplierScreenInch;

    private int defaulDpi = 401;
    private int defaultScreenHeight = 1920;
    /// <summary>
    /// Offset the swipe joystick must exceed on either axis before it counts; Awake rescales it for
    /// the device and keeps it within 0.2 to 0.45.
    /// </summary>
    private float joystickMoveAmount = 0.45f;
    /// <summary>
    /// True while the keyboard or gamepad axes are at rest. It flips to false on the first frame an
    /// axis passes analogMinimumDistance, so the arrow is shown once, and back to true in
    /// ReleasedAnalog.
    /// </summary>
    private bool releasedAnalog = true;
    /// <summary>
    /// Value that either smoothed axis must exceed for IsTryingToMoveWithAxis to report movement.
    /// </summary>
    private float analogMinimumDistance = 0.5f;

	public float speedArrow = 10;
	RectTransform transformDpad;

	public CanvasGroup canvasAlternativeControls;

	public enum ControlType
	{
		Swipe,
		Arrows,
        Dpad
	}

    public enum DpadPosition
    {

        Left,
        Center,
        Right
    }

    /// <summary>
    /// Current committed direction; Update changes it only to Up, Down, Left or Right, or back to
    /// None on a new press or a release.
    /// </summary>
    public Extensions.Direction direction = Extensions.Direction.None;
	public Extensions.Direction lastDirection = Extensions.Direction.None;


    //analog stuffs
    private float analogAngle = 0;

    /// <summary>
    /// Interactable changes at once while the alpha tweens, fading in over 0.3 s and out over 0.2
    /// s.
    /// </summary>
    public void SetVisibleAlternativeControls(bool visible)
	{
		canvasAlternativeControls.interactable = visible;
		canvasAlternativeControls.DOFade(visible ? 1 : 0, visible ? 0.3f : 0.2f);
	}

	private void Awake()
	{
		Instance = this;
		detectionEnabled = true;

		transformDpad = joystickDpad.GetComponent<RectTransform>();

		// The reference height is 1920 / 401 ≈ 4.79 inches. A 2400-pixel screen at 480 dpi is 5
		// inches, giving a multiplier of about 1.04 and a threshold of 0.45 / 1.04 ≈ 0.43. A
		// 4-inch screen gives 0.45 / 0.84 ≈ 0.54, which the clamp caps at 0.45.
		float dpi_default = (float)defaultScreenHeight / defaulDpi;
		float dpi_device = Screen.height / Screen.dpi;
		multiplierScreenInch = dpi_device / dpi_default;

		joystickMoveAmount = Mathf.Clamp(joystickMoveAmount / multiplierScreenInch, 0.2f, 0.45f);
	}

	// Update is called once per frame
	void Update()
	{
		// Handled before the detectionEnabled check, so every release hides the arrow and zeroes
		// the arrow and d-pad joystick offsets, even while detection is off.
		if (Input.GetMouseButtonUp(0))
		{
			GameManager.Instance.arrowAngle.gameObject.SetActive(false);
			joystickArrows.posX = joystickArrows.posY = 0;
			joystickDpad.posX = joystickDpad.posY = 0;
		}
        
        // Submit, Cancel and Escape reach the screen manager whatever the state of
        // detectionEnabled or play.
        if (Input.GetButtonDown("Submit"))
        {
            ScreenManager.Instance.PressConfirm();
        }

        if (Input.GetButtonDown("Cancel") || Input.GetKeyDown(KeyCode.Escape))
        {
            ScreenManager.Instance.PressCancel();
        }

        if (detectionEnabled)
		{
			// A new press clears direction, so the first valid drag always counts as a change and
			// fires Swipe; releasedTouch drops to false only if the player is not already moving.
			if (Input.GetMouseButtonDown(0))
            {
                if(!GameManager.Instance.player.isMoving)releasedTouch = false;
                direction = Extensions.Direction.None;
                GameManager.Instance.arrowAngle.localEulerAngles = Vector3.zero;
			}
            if (Input.GetMouseButton(0))
            {
                // The arrow stays hidden while its rotation is exactly zero, which is what a fresh
                // press sets, until a drag rotates it.
                GameManager.Instance.arrowAngle.gameObject.SetActive(GameManager.Instance.arrowAngle.localEulerAngles.z != 0);
            }
            Extensions.Direction newDirection = Extensions.Direction.None;
            if (GameManager.Instance.isPlaying)
            {
                if (Input.GetMouseButton(0))
                {
                    // In the first-stage tutorial, any touch closes the tutorial animation if it
                    // is still showing.
                    if (GameManager.Instance.firstStageTutorial)
                    {
                        if (ScreenManager.Instance.screenFirstTutorial.canvasGroupTutorialGif.gameObject.activeSelf)
                        {
                            ScreenManager.Instance.screenFirstTutorial.ButtonCloseTutorial();
                        }
                    }
                    if (!alternativeControlMode)
                    {

                        if (Mathf.Abs(joystickSwipe.joyStickPosX) > joystickMoveAmount || Mathf.Abs(joystickSwipe.joyStickPosY) > joystickMoveAmount)
                        {
                            if (GameManager.Instance.firstStageTutorial)
                            {
                                // During that tutorial, a drag past the threshold with the finger
                                // in the top 40% of the screen only highlights the swipe area and
                                // leaves Update, so no direction is taken that frame.
                                if (Input.mousePosition.y > Screen.height * 0.6f)
                                {
                                    ScreenManager.Instance.screenFirstTutorial.HighlightSwipeArea();
                                    return;
                                }
                                else
                                {
                                    ScreenManager.Instance.screenFirstTutorial.UnfocusSwipeArea();
                                }
                            }
                            newDirection = AnalogDirection(new Vector2(joystickSwipe.joyStickPosX, joystickSwipe.joyStickPosY).VectorToAngle());
                            // Swipe fires only when the bucketed direction differs from the stored
                            // one, so a drag held in one sector fires once; the switch copies
                            // newDirection into direction.
                            if (newDirection != Extensions.Direction.None)
                            {
                                if (newDirection != direction)
                                {
                                    switch (newDirection)
                                    {
                                        case Extensions.Direction.Down:
                                            direction = Extensions.Direction.Down;
                                            break;
                                        case Extensions.Direction.Up:
                                            direction = Extensions.Direction.Up;
                                            break;
                                        case Extensions.Direction.Left:
                                            direction = Extensions.Direction.Left;
                                            break;
                                        case Extensions.Direction.Right:
                                            direction = Extensions.Direction.Right;
                                            break;
                                    }
                                    EventManager.TriggerEvent("Swipe");
                                }
                            }
                        }
                    }
                    // Arrow joystick input takes priority over the d-pad; if neither has an
                    // offset, the touch is treated as released and direction is reset.
                    if (alternativeControlMode)
                    {
                        if (joystickArrows.posX != 0 || joystickArrows.posY != 0)
                        {
                            newDirection = AnalogDirection(new Vector2(joystickArrows.posX, joystickArrows.posY).VectorToAngle());
                            if (newDirection != Extensions.Direction.None)
                            {
                                if (newDirection != direction)
                                {
                                    switch (newDirection)
                                    {
                                        case Extensions.Direction.Down:
                                            direction = Extensions.Direction.Down;
                                            break;
                                        case Extensions.Direction.Up:
                                            direction = Extensions.Direction.Up;
                                            break;
                                        case Extensions.Direction.Left:
                                            direction = Extensions.Direction.Left;
                                            break;
                                        case Extensions.Direction.Right:
                                            direction = Extensions.Direction.Right;
                                            break;
                                    }
                                    EventManager.TriggerEvent("Swipe");
                                }
                            }
                        }
                        else if (joystickDpad.posX != 0 || joystickDpad.posY != 0)
                        {
                            newDirection = AnalogDirection(new Vector2(joystickDpad.posX, joystickDpad.posY).VectorToAngle());
                            if (newDirection != Extensions.Direction.None)
                            {
                                if (newDirection != direction)
                                {
                                    switch (newDirection)
                                    {
                                        case Extensions.Direction.Down:
                                            direction = Extensions.Direction.Down;
                                            break;
                                        case Extensions.Direction.Up:
                                            direction = Extensions.Direction.Up;
                                            break;
                                        case Extensions.Direction.Left:
                                            direction = Extensions.Direction.Left;
                                            break;
                                        case Extensions.Direction.Right:
                                            direction = Extensions.Direction.Right;
                                            break;
                                    }
                                    EventManager.TriggerEvent("Swipe");
                                }
                            }
                        }
                        else
                        {
                            releasedTouch = true;
                            direction = Extensions.Direction.None;
                        }
                    }
                }
                else
                {
                    // With no touch held, the keyboard or gamepad axes drive movement. The
                    // smoothed GetAxis values decide whether input is active, while the raw values
                    // give the angle, bucketed with the gap-free AnalogDirection360.
                    if (IsTryingToMoveWithAxis())
                    {
                        if (releasedAnalog)
                        {
                            releasedAnalog = false;
                            GameManager.Instance.arrowAngle.gameObject.SetActive(true);
                        }
                        Vector2 rawAxis = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
                        // A zero raw vector maps straight to None instead of being turned into an
                        // angle.
                        newDirection = rawAxis == Vector2.zero ? Extensions.Direction.None : AnalogDirection360(rawAxis.VectorToAngle());
                        if (newDirection != Extensions.Direction.None)
                        {
                            if (newDirection != direction)
                            {
                                switch (newDirection)
                                {
                                    case Extensions.Direction.Down:
                                        direction = Extensions.Direction.Down;
                                        break;
                                    case Extensions.Direction.Up:
                                        direction = Extensions.Direction.Up;
                                        break;
                                    case Extensions.Direction.Left:
                                        direction = Extensions.Direction.Left;
                                        break;
                                    case Extensions.Direction.Right:
                                        direction = Extensions.Direction.Right;
                                        break;
                                }
                                EventManager.TriggerEvent("Swipe");
                            }
                        }
                    }
                    else
                    {
                        // Runs once per release, because ReleasedAnalog sets releasedAnalog back
                        // to true.
                        if (!releasedAnalog) ReleasedAnalog();

                    }
                }
                // Marks the touch released on the frame the button goes up, as long as the game is
                // playing.
                if (Input.GetMouseButtonUp(0))
                {
                    releasedTouch = true;
                }
            }
        }
    }


    /// <summary>
    /// Checks the smoothed GetAxis values rather than the raw ones used for the angle in Update.
    /// </summary>
    public bool IsTryingToMoveWithAxis()
    {
        return Mathf.Abs(Input.GetAxis("Horizontal")) > analogMinimumDistance || Mathf.Abs(Input.GetAxis("Vertical")) > analogMinimumDistance;
    }

    private void ReleasedAnalog()
    {
        direction = Extensions.Direction.None;
        releasedAnalog = true;
        releasedTouch = true;
        GameManager.Instance.arrowAngle.gameObject.SetActive(false);
    }


    /// <summary>
    /// Buckets an angle in degrees (0 right, 90 up, as the sector bounds and DirectionToAngle
    /// assume) into 70-degree sectors with 20-degree dead zones between them. For example, 90 gives
    /// Up, 50 gives None and 330 gives Right; the bounds are exclusive, so 55 also gives None. It
    /// also rotates the shared arrow to the angle and sets its alpha to 0.2 in a dead zone and 1
    /// otherwise.
    /// </summary>
    Extensions.Direction AnalogDirection(float angle)
    {
        Extensions.Direction dir = Extensions.Direction.None;
        analogAngle = angle;
        GameManager.Instance.arrowAngle.localEulerAngles = new Vector3(0, 0, angle);

        if (angle > 55 && angle < 125)
        {
            dir = Extensions.Direction.Up;
        }
        else if (angle > 145 && angle < 215)
        {
            dir = Extensions.Direction.Left;
        }
        else if (angle > 235 && angle < 305)
        {
            dir = Extensions.Direction.Down;
        }
        else if (angle > 325 || angle < 35)
        {
            dir = Extensions.Direction.Right;
        }
        if (dir == Extensions.Direction.None)
        {
            GameManager.Instance.spriteRendererArrowAngle.SetAlpha(.2f);
        }
        else
        {
            GameManager.Instance.spriteRendererArrowAngle.SetAlpha(1);
        }
        return dir;
    }

    /// <summary>
    /// Works like AnalogDirection, but the sectors are 90 degrees wide with no dead zones; only the
    /// exact boundaries 45, 135, 225 and 315 return None, e.g. 100 gives Up and 135 gives None.
    /// </summary>
    Extensions.Direction AnalogDirection360(float angle)
    {
        Extensions.Direction dir = Extensions.Direction.None;
        analogAngle = angle;
        GameManager.Instance.arrowAngle.localEulerAngles = new Vector3(0, 0, angle);

        if (angle > 45 && angle < 135)
        {
            dir = Extensions.Direction.Up;
        }
        else if (angle > 135 && angle < 225)
        {
            dir = Extensions.Direction.Left;
        }
        else if (angle > 225 && angle < 315)
        {
            dir = Extensions.Direction.Down;
        }
        else if (angle > 315 || angle < 45)
        {
            dir = Extensions.Direction.Right;
        }
        if (dir == Extensions.Direction.None)
        {
            GameManager.Instance.spriteRendererArrowAngle.SetAlpha(.2f);
        }
        else
        {
            GameManager.Instance.spriteRendererArrowAngle.SetAlpha(1);
        }
        return dir;
    }

    /// <summary>
    /// Uses the same sectors as AnalogDirection but leaves the arrow and analogAngle untouched, so
    /// it can be queried without changing what is shown.
    /// </summary>
    public Extensions.Direction GetAnalogDirection(float angle)
    {
        Extensions.Direction dir = Extensions.Direction.None;
        if (angle > 55 && angle < 125)
        {
            dir = Extensions.Direction.Up;
        }
        else if (angle > 145 && angle < 215)
        {
            dir = Extensions.Direction.Left;
        }
        else if (angle > 235 && angle < 305)
        {
            dir = Extensions.Direction.Down;
        }
        else if (angle > 325 || angle < 35)
        {
            dir = Extensions.Direction.Right;
        }
        return dir;
    }

    /// <summary>
    /// Inverse of the sector mapping, using each sector's centre; None falls to the default and
    /// returns 0, the same value as Right.
    /// </summary>
    float DirectionToAngle(Extensions.Direction direction)
	{
		switch (direction)
		{
			case Extensions.Direction.Up:
				return 90;

			case Extensions.Direction.Left:
				return 180;

			case Extensions.Direction.Down:
				return 270;

			case Extensions.Direction.Right:
				return 0;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Reads the swipe joystick on demand, independent of Update and alternativeControlMode. It
	/// returns None when no touch is held, the drag is under the threshold, or the angle is in a
	/// dead zone.
	/// </summary>
	public Extensions.Direction GetCurrentDirection()
	{
		if (Input.GetMouseButton(0))
		{
			if (Mathf.Abs(joystickSwipe.joyStickPosX) > joystickMoveAmount || Mathf.Abs(joystickSwipe.joyStickPosY) > joystickMoveAmount)
			{
				return GetAnalogDirection(new Vector2(joystickSwipe.joyStickPosX, joystickSwipe.joyStickPosY).VectorToAngle());
			}
		}
		return Extensions.Direction.None;
	}

	/// <summary>
	/// Hides the arrow, marks the touch released and turns off detection; within this class only
	/// Awake sets detectionEnabled back to true.
	/// </summary>
	public void StopPlayerMovement()
	{
		GameManager.Instance.arrowAngle.gameObject.SetActive(false);
		releasedTouch = true;
		detectionEnabled = false;
	}

	/// <summary>
	/// Swipe hides both on-screen joysticks, while Arrows and Dpad turn on alternativeControlMode
	/// and show only their own joystick; the choice is saved through SaveManager.
	/// </summary>
	public void SetControlScheme(ControlType type)
	{
		switch (type)
		{
			case ControlType.Swipe:
				alternativeControlMode = false;
				joystickArrows.gameObject.SetActive(false);
                joystickDpad.gameObject.SetActive(false);
                break;

			case ControlType.Arrows:
				alternativeControlMode = true;
				joystickArrows.gameObject.SetActive(true);
                joystickDpad.gameObject.SetActive(false);
                break;
            case ControlType.Dpad:
                alternativeControlMode = true;
                joystickArrows.gameObject.SetActive(false);
                joystickDpad.gameObject.SetActive(true);
                break;

        }
		SaveManager.Instance.ControlType = type;
	}

    /// <summary>
    /// Anchors the d-pad to the bottom-left, bottom-centre or bottom-right of its parent and
    /// offsets it 120 units inward from a side edge, or 0 at the centre; the choice is saved
    /// through SaveManager.
    /// </summary>
    public void SetDpadPosition(DpadPosition dpadPosition)
    {
        switch (dpadPosition)
        {
            case DpadPosition.Left:
                transformDpad.anchorMax = new Vector2(0, 0);
                transformDpad.anchorMin = new Vector2(0, 0);
                transformDpad.SetAnchoredPositionX(120);
                break;

            case DpadPosition.Center:
                transformDpad.anchorMax = new Vector2(0.5f, 0);
                transformDpad.anchorMin = new Vector2(0.5f, 0);
                transformDpad.SetAnchoredPositionX(0);
                break;

            case DpadPosition.Right:
                transformDpad.anchorMax = new Vector2(1, 0);
                transformDpad.anchorMin = new Vector2(1, 0);
                transformDpad.SetAnchoredPositionX(-120);
                break;

        }
        SaveManager.Instance.DpadPosition = dpadPosition;
    }
}
