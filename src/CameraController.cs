/*
 * Keeps the camera on its target each late frame, clamped inside the rectangle from
 * SetCameraLimits or pinned to its top edge. AnimateCameraFocus hands the position to a tween
 * until FocusCameraOnTargetImmediatelly resumes following. Shake offsets are added on top of the
 * position and taken out again the next frame, so they never pile up.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Follows the target inside the current location's limits; can tilt into perspective mode,
/// animate to a focus point and shake.
/// </summary>
public class CameraController : MonoBehaviour
{
    public Transform cameraTransform;
    public Camera _camera;
    public Transform targetTransform;
    public bool follow = true;
    public bool perspectiveCameraMode;
    public float perspectiveAngle = 20;
    public Vector2 currentViewportResoltuion;

    private Vector2 minPosition = new Vector2(-999, -999);
    private Vector2 maxPosition = new Vector2(999, 999);
    private bool fixOnTop;
    private Vector3 shakeOffset;
    private Vector3 appliedShake;

    private static CameraController instance;
    public static CameraController Instance
    {
        get
        {
            // Falls back to a scene search when asked for before Awake has run.
            if (instance == null)
                instance = FindObjectOfType<CameraController>();
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
        currentViewportResoltuion = new Vector2(Screen.width, Screen.height);
    }

    private void LateUpdate()
    {
        if (follow && targetTransform != null)
        {
            // Following sets the absolute position, which drops last frame's shake, so there is
            // nothing left to subtract.
            cameraTransform.position = LimitedPosition(targetTransform.position);
            appliedShake = Vector3.zero;
        }
        // Without following, the previous offset is removed before the new one is added; offsets
        // 0.02 then 0.01 move the camera by +0.02, then -0.01.
        cameraTransform.localPosition += shakeOffset - appliedShake;
        appliedShake = shakeOffset;
    }

    private Vector3 LimitedPosition(Vector3 target)
    {
        // With fixOnTop the target's y is ignored and the camera stays at the top limit.
        float y = fixOnTop ? maxPosition.y : Mathf.Clamp(target.y, minPosition.y, maxPosition.y);
        return new Vector3(Mathf.Clamp(target.x, minPosition.x, maxPosition.x), y, cameraTransform.position.z);
    }

    public void SetCameraLimits(Vector2 min, Vector2 max, bool fixCameraOnTop, bool focusImmediately)
    {
        // Corners may come in any order: min (5, -3) and max (1, 2) give limits (1, -3) to (5, 2).
        minPosition = new Vector2(System.Math.Min(min.x, max.x), System.Math.Min(min.y, max.y));
        maxPosition = new Vector2(System.Math.Max(min.x, max.x), System.Math.Max(min.y, max.y));
        fixOnTop = fixCameraOnTop;
        if (focusImmediately)
            FocusCameraOnTargetImmediatelly();
    }

    public void FocusCameraOnTargetImmediatelly()
    {
        // Stops any glide from AnimateCameraFocus so it doesn't pull the camera away again.
        cameraTransform.DOKill();
        follow = true;
        if (targetTransform != null)
            cameraTransform.position = LimitedPosition(targetTransform.position);
    }

    /// <summary>
    /// Stops following and glides to position; FocusCameraOnTargetImmediatelly resumes.
    /// </summary>
    public void AnimateCameraFocus(Vector3 position, float duration)
    {
        follow = false;
        cameraTransform.DOKill();
        cameraTransform.DOMove(LimitedPosition(position), duration).SetEase(Ease.InOutQuad);
    }

    public void SetCameraMode(bool perspective)
    {
        perspectiveCameraMode = perspective;
        cameraTransform.localEulerAngles = new Vector3(perspective ? -perspectiveAngle : 0, 0, 0);
        if (LocationManager.Instance.currentLocation != null)
            LocationManager.Instance.currentLocation.ChangeToCameraMode(perspective);
    }

    /// <summary>
    /// strength is in pixels (32 a tile).
    /// </summary>
    public static void Shake(float duration, float strength, float delay = 0)
    {
        // Converts pixels to world units: strength 0.75 becomes about 0.023.
        Instance.StartCoroutine(Instance.ShakeRoutine(duration, strength / 32f, delay));
    }

    private IEnumerator ShakeRoutine(float duration, float strength, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            // A new random offset every frame, within ±strength on x and y.
            shakeOffset = new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength));
            yield return null;
        }
        // LateUpdate removes the last applied offset once this is zero.
        shakeOffset = Vector3.zero;
    }
}
