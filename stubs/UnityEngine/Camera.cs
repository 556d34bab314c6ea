// Stand-in for UnityEngine.Camera (Unity engine): projection between screen and world (orthographic, or perspective), nothing is drawn.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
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

        public float aspect => targetTexture != null ? targetTexture.width / (float)targetTexture.height : Screen.width / (float)Screen.height;
        float pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public void Render() { }

        // Camera-space offset (x right, y up, z forward) of a screen point at depth z; origin bottom-left.
        Vector3 ToCameraSpace(Vector3 screen)
        {
            float nx = screen.x / pixelWidth * 2f - 1f, ny = screen.y / pixelHeight * 2f - 1f;
            float halfH = orthographic ? orthographicSize : screen.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * halfH * aspect, ny * halfH, screen.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * ToCameraSpace(position);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : c.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((c.x / (halfH * aspect) + 1f) * 0.5f * pixelWidth, (c.y / halfH + 1f) * 0.5f * pixelHeight, c.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.rotation * Vector3.forward);
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
        }
    }
}
