/*
 * Extends ParticleReference so trail renderers found with the loaded object switch on and off with
 * playback. LoadObjects collects the trails, and the play, stop and load hooks set each trail's
 * enabled flag after the base logic has run.
 */
using System;
using UnityEngine;

public class FXReference : ParticleReference
{
  /// <summary>
  /// Shared empty array for objects that are not trail renderers, avoiding an allocation per load.
  /// </summary>
  private static readonly TrailRenderer[] zero = new TrailRenderer[0];
  protected TrailRenderer[] _trails;

  private TrailRenderer[] trails
  {
    get
    {
      // Loads on first access so the play and stop hooks work before anything was loaded.
      if (!this._objectsLoaded)
        this.Load();
      return this._trails;
    }
  }

  protected override void LoadSetPlaying()
  {
    base.LoadSetPlaying();
    if (this._trails.Length <= 0)
      return;
    int index = this._trails.Length - 1;
    while (index >= 0)
    {
      if (this._effectivePlaying != this._trails[index].enabled)
        this._trails[index].enabled = this._effectivePlaying;
      --index;
    }
  }

  protected override void LoadObjects(bool isGo, GameObject go, UnityEngine.Object obj)
  {
    base.LoadObjects(isGo, go, obj);
    if (isGo)
    {
      this._trails = go.GetComponentsInChildren<TrailRenderer>();
    }
    else
    {
      TrailRenderer trailRenderer = obj as TrailRenderer;
      this._trails = trailRenderer != null ? new TrailRenderer[1]
      {
        trailRenderer
      } : FXReference.zero;
    }
  }

  protected override void PlayInternal()
  {
    base.PlayInternal();
    if (!this._effectivePlaying)
      return;
    int index = this.trails.Length - 1;
    while (index >= 0)
    {
      // Destroyed trails compare as false and are skipped.
      if (this.trails[index])
        this.trails[index].enabled = true;
      --index;
    }
  }

  protected override void StopInternal()
  {
    base.StopInternal();
    int index = this.trails.Length - 1;
    while (index >= 0)
    {
      if (this.trails[index])
        this.trails[index].enabled = false;
      --index;
    }
  }

  protected override void ClearInternal()
  {
    base.ClearInternal();
  }

  protected override bool IsAliveOrLoop()
  {
    return base.IsAliveOrLoop();
  }
}
