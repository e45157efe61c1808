/*
 * Lists the visual states of a button, with Unknown as the default zero value.
 */
using UnityEngine;

public enum PPButtonState {
	Unknown,
	Normal,
	Pressed,
	Disabled,
	Hover
}
