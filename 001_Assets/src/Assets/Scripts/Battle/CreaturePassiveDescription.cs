using UnityEngine;

/// <summary>
/// A value of a creature's passive skill put into the skill's description in place of a mark (as #VALUE#).
/// </summary>
public class CreaturePassiveDescription : MonoBehaviour
{
	public string passiveId;

	public string mark = "#VALUE#";

	public string value;

	public string ProcessDescription(string id, string description)
	{
		if (id != passiveId || string.IsNullOrEmpty(description) || string.IsNullOrEmpty(mark))
			return description;

		return description.Replace(mark, value);
	}
}
