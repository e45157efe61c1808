// Stand-in for UnityEngine.EventSystems.IPointerClickHandler: a component that takes the clicks on its object and those below it.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
