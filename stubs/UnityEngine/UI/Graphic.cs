// Stand-in for UnityEngine.UI.Graphic: a uGUI element that raycasts hit; with no RectTransform here, its rectangle (m_Rect, local units around the object, as RectTransform.rect) is its own serialized field.
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		[SerializeField]
		internal Rect m_Rect;

		internal bool Contains(Vector3 worldPoint)
		{
			var p = transform.position;
			var s = transform.lossyScale;
			var r = new Rect(p.x + m_Rect.x * s.x, p.y + m_Rect.y * s.y, m_Rect.width * s.x, m_Rect.height * s.y);
			return r.Contains(worldPoint);
		}
	}
}
