// Stand-in for Unity's rendering objects (Camera, Canvas, CanvasGroup, Sprite, Texture, Material, Shader). Nothing
// is drawn: they hold the state that the code reads, and Camera projects as a plain pinhole camera.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Texture : Object { }

    public class Shader : Object
    {
        public bool isSupported { get; set; }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_cameras = new List<Camera>();

        public Camera() { s_cameras.Add(this); }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first live, active and enabled camera.</summary>
        public static Camera main
        {
            get
            {
                s_cameras.RemoveAll(c => c.m_destroyed);
                return s_cameras.Find(c => c.isActiveAndEnabled);
            }
        }

        /// <summary>Screen pixels from the bottom-left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.localRotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (p.z == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            return new Vector3(Screen.width * 0.5f + focal * p.x / p.z, Screen.height * 0.5f + focal * p.y / p.z, p.z);
        }
    }
}
