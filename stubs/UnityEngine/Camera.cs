// Stand-in for UnityEngine.Camera (Unity engine): orthographic projection between screen and world; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; } = 5f;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged "MainCamera" on an active object, else the first camera.
        public static Camera main
        {
            get
            {
                Camera[] all = FindObjectsOfType<Camera>();
                return Array.Find(all, c => c.enabled && c.CompareTag("MainCamera")) ?? (all.Length > 0 ? all[0] : null);
            }
        }

        float pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        float halfWidth => orthographicSize * pixelWidth / pixelHeight;

        public void Render() { }

        // Screen origin bottom-left, y up; orthographicSize is half the view's height; z is the depth in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation *
            new Vector3((position.x / pixelWidth * 2f - 1f) * halfWidth, (position.y / pixelHeight * 2f - 1f) * orthographicSize, position.z);

        // Host-facing: where a world point shows on the screen (the inverse of ScreenToWorldPoint).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((c.x / halfWidth + 1f) * 0.5f * pixelWidth, (c.y / orthographicSize + 1f) * 0.5f * pixelHeight, c.z);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.rotation * Vector3.forward);
    }
}
