/*
 * Releases each registered ref-counted object once at the end of the frame in which it was
 * registered, because the global helper's LateUpdate calls ReleaseAll.
 */
using System.Collections.Generic;

namespace RalteNex
{
    public class AutoReleaseManager : GlobalSingletonWithBehaviour<AutoReleaseManager, AutoReleaseManager.Helper>
    {
        public class Helper : GlobalSingletonHelper<AutoReleaseManager, Helper>
        {
            private void LateUpdate()
            {
                if (_singleton != null)
                    _singleton.ReleaseAll();
            }
        }

        private readonly List<IRefCountObject> _objects = new List<IRefCountObject>();

        public void Register(IRefCountObject obj)
        {
            _objects.Add(obj);
        }

        private void ReleaseAll()
        {
            // The list is copied and cleared first, so objects registered during a Release call
            // wait for the next frame.
            var objects = _objects.ToArray();
            _objects.Clear();
            for (int i = 0; i < objects.Length; i++)
                objects[i].Release();
        }
    }
}
