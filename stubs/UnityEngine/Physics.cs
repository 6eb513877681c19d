// Stand-in for the Unity engine, which is not rebuilt: a plain stand-in with only the members the
// project calls. An orthographic camera looking down z and a raycast that finds a BoxCollider.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Screen 800 x 600 px, its centre at the camera's x, y, 2 x orthographicSize world units high.
    /// </summary>
    public class Camera : Component
    {
        public float orthographicSize = 5;

        private float Unit => orthographicSize / 300;

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + new Vector3(position.x - 400, position.y - 300) * Unit + new Vector3(0, 0, position.z);

        /// <summary>
        /// Host side: where a world point is on the screen.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => (position - transform.position) * (1 / Unit) + new Vector3(400, 300);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y)), new Vector3(0, 0, 1));
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// The first BoxCollider on an active object whose box around its x, y holds the ray's x, y.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit
            {
                collider = GameObject.All.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<BoxCollider>()).FirstOrDefault(box => box != null
                    && Math.Abs(ray.origin.x - box.transform.position.x) * 2 <= box.size.x && Math.Abs(ray.origin.y - box.transform.position.y) * 2 <= box.size.y)
            };
            return hitInfo.collider != null;
        }
    }
}
