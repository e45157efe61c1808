/*
 * Shows a seconds countdown in label and re-lays the optional PPAutoHorizontalLayout only when the
 * text length moves enough to matter. Repeated values are skipped entirely.
 */
using UnityEngine;

namespace BravelandOnline
{
	public class TimerGroup : MonoBehaviour
	{
		public PPTextMesh label;

		private PPAutoHorizontalLayout _layout;

		private int _currentLength;

		/// <summary>
		/// int.MinValue means nothing has been shown yet, which forces the first layout.
		/// </summary>
		private int _currentTime = int.MinValue;

		private void Awake()
		{
			_layout = GetComponent<PPAutoHorizontalLayout>();
		}

		public void Set(int seconds)
		{
			if (seconds != _currentTime)
			{
				string text = Utilities.MakeTime(seconds);
				// Relayout happens on the first call or when the length differs by more than 2
				// from the length at the last layout. For example, if the last layout was at 5
				// characters, 8 triggers a relayout but 7 does not. _currentLength changes only on
				// relayout, so small changes are measured against the same baseline.
				bool relayout = _layout && (_currentTime == int.MinValue || Mathf.Abs(text.Length - _currentLength) > 2);
				_currentTime = seconds;
				label.text = text;
				if (relayout)
				{
					_layout.Layout(null);
					_currentLength = text.Length;
				}
			}
		}
	}
}
