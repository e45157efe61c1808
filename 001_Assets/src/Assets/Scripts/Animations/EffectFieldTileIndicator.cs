/// <summary>
/// Floating tile indicator that drifts up or down at a chosen speed and shows only the child
/// matching the effect type; isReleased is set just before it is destroyed.
/// </summary>
public class EffectFieldTileIndicator : FieldTileIndicator
{
	public UnityEngine.GameObject[] types;

	public bool isReleased { get; private set; }

	public void Configure(bool up, EffectFieldTileIndicatorType type, float speed)
	{
		direction = up ? 1f : -1f;
		this.speed = speed;
		for (int i = 0; types != null && i < types.Length; i++)
		{
			if (types[i])
			{
				types[i].SetActive(i == (int)type);
			}
		}
	}

	protected override void Finish()
	{
		isReleased = true;
		base.Finish();
	}
}

public enum EffectFieldTileIndicatorType
{
	Attack,
	Defense,
	Initiative,
	Speed
}
