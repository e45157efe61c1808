/*
 * Particle-driven visual that plays when started. When stopped, it lets remaining particles finish
 * before destroying its own game object.
 */
using System.Collections;
using UnityEngine;
public class ParticleEffectVisualObject : EffectVisualObject
{
    #region Props
    public ParticleSystem particles;
    #endregion

    /*************************************************************************/
    public override void StartVisualization(CreatureStack stack)
    {
        particles.Play();
    }
    
    /*************************************************************************/
    public override void StopVisualization(CreatureStack stack)
    {
        particles.Stop();
        // Started by name, so renaming MonitorDestroy without updating this string stops the
        // cleanup.
        StartCoroutine("MonitorDestroy");
    }

    IEnumerator MonitorDestroy()
    {
        while (true)
        {

            // Checked once per frame. A destroyed ParticleSystem tests false through Unity's
            // object bool, and IsAlive turns false once no particles remain.
            if ( !particles || !particles.IsAlive())
            {
                GameObject.Destroy(gameObject);
                break;
            }
            yield return null;
        }
    }
}
