// Stand-in for UnityEngine.UI.InputField: a click activates it (if interactable); while active it takes Input.inputString ('\b' erases, return ends), and deselection stops it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		[SerializeField]
		string m_Text = string.Empty;
		bool m_Active;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsInteractable()) m_Active = true;
		}

		internal override void OnDeselected() { m_Active = false; }

		void Update()
		{
			if (!m_Active) return;
			foreach (var c in Input.inputString)
			{
				if (c == '\n' || c == '\r')
				{
					m_Active = false;
					return;
				}
				if (c != '\b') m_Text += c;
				else if (m_Text.Length > 0) m_Text = m_Text.Substring(0, m_Text.Length - 1);
			}
		}
	}
}
