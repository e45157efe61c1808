/*
 * MonoBehaviour configurations that create an effect and its cookies. CreatureStackEffectVisual
 * pairs start and stop calls through a returned token.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class CreatureStackEffectBuilder : MonoBehaviour, ICreatureStackEffectBuilder
{
	/// <summary>
	/// FormerlySerializedAs lets data saved under the field name className load into _className.
	/// </summary>
	[SerializeField]
	[FormerlySerializedAs("className")]
	protected string _className;

	public CreatureStackEffectVisual visualization;

	protected CreatureStackEffectBuilder() : base()
	{
	}

	public abstract CreatureStackEffect CreateEffect();

	public abstract CreatureStackEffectCookie CreateEffectCookie();

    public virtual string className
    {
        get
        {
            return _className;
        }
    }

	public virtual bool CanAffect(CreatureStack stack)
	{
		// Unity's bool conversion is false for a null or destroyed stack.
		return stack ? true : false;
	}
}

public abstract class CreatureStackEffectVisual : MonoBehaviour
{
    /// <summary>
    /// The returned object is what StopVisualization receives back.
    /// </summary>
    public abstract object StartVisualization(CreatureStack stack);

    public abstract void StopVisualization(object cookie, CreatureStack stack);

	public abstract bool OnTop();
}
