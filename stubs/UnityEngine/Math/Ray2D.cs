// Stand-in for UnityEngine.Ray2D: the members the game calls, computed for real.
namespace UnityEngine
{
    public struct Ray2D
    {
        Vector2 m_Origin;
        Vector2 m_Direction;

        // The direction is stored normalized, as in Unity.
        public Ray2D(Vector2 origin, Vector2 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector2 origin { get => m_Origin; set => m_Origin = value; }
        public Vector2 direction { get => m_Direction; set => m_Direction = value.normalized; }

        public override string ToString() => string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction);
    }
}
