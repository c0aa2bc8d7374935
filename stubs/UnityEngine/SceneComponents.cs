// Stand-in for UnityEngine's Camera, Collider, BoxCollider, Renderer, MeshRenderer, ParticleSystem and
// ParticleSystemRenderer: they keep their settings; nothing is drawn or simulated.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        // No mesh is drawn, so the world bounds are an empty box at the object's position.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class ParticleSystem : Component
    {
        Vector3 shapeBox = Vector3.one;

        public ShapeModule shape => new ShapeModule(this);

        // A view on the system's emitter shape: writing through a copy changes the system.
        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public Vector3 box { get => system.shapeBox; set => system.shapeBox = value; }
        }
    }
}
