/*
 * Forwards Unity's Start and Update to the singleton; returning its IEnumerator runs StartInternal
 * as a coroutine, and nothing happens without a singleton.
 */
using System.Collections;

public sealed class PPSoundManagerHelper : GlobalSingletonHelper<PPSoundManager, PPSoundManagerHelper>
{
  private IEnumerator Start()
  {
    if (this._singleton == null)
      return null;
    return this._singleton.StartInternal();
  }

  private void Update()
  {
    if (this._singleton == null)
      return;
    this._singleton.UpdateInternal();
  }
}
