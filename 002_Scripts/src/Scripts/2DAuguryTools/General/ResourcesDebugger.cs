/*
 * A debug singleton that writes resource counts to the Unity console. Each frame it follows one
 * touch from the ground touch layer. If that touch stays Stationary for two seconds, it calls
 * LogStats; any other state drops the touch. The B key logs the same counts, and the N key asks
 * PPTextureManager to dump its textures. LogStats puts the engine's own counters for textures,
 * materials, quad meshes and sound clips next to Unity's counts of live Material and Mesh objects.
 */
using UnityEngine;
using System.Text;
using RalteNex;

namespace RalteNex
{
    public class ResourcesDebugger : GlobalSingletonBehaviour<ResourcesDebugger>
    {
        private PPTouchInfo _touch;
        private float _timeLeft;

        private void Update()
        {
            PPTouchLayer.TouchesCollection touches = PPTouchManager.current.groundLayer.Touches;
            if (_touch != null) {
                if (_touch.State != PPTouchState.Stationary) {
                    // Release balances the Retain taken when the touch was picked up below.
                    _touch.Release();
                    _touch = null;
                } else {
                    _timeLeft -= Time.deltaTime;
                    if (_timeLeft <= 0)
                    {
                        LogStats();
                        _touch.Release();
                        _touch = null;
                    }
                }
            }
            if (_touch == null) {
                for (int i = touches.Count - 1; i >= 0; i--) {
                    PPTouchInfo touch = touches[i];
                    if (touch.State == PPTouchState.Began) {
                        _touch = touch.Retain();
                        // Starts a two-second countdown, which is reduced by Time.deltaTime on
                        // each frame the touch stays Stationary.
                        _timeLeft = 2.0f;
                    }

                }
            }
            if(Input.GetKeyUp(KeyCode.B)) {
                LogStats();
            }

            if(Input.GetKeyUp(KeyCode.N)) {
                PPTextureManager.current.DumpTextures();
            }
        }

        public void LogStats() {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("------------");

            builder.AppendLine("textures - " + PPTextureManager.current.loadedTextures.ToString());
            builder.AppendLine("materials - " + PPMaterial.loadedMaterials.ToString());
            builder.AppendLine("meshes - " + PPQuadMesh.loadedMeshes.ToString());
            builder.AppendLine("sounds - " + PPSoundManager.current.loadedClips.ToString());
            builder.AppendLine("unity materials - " + FindObjectsOfType(typeof(Material)).Length.ToString());
            builder.AppendLine("unity meshes - " + FindObjectsOfType(typeof(Mesh)).Length.ToString());

            builder.AppendLine("------------");
            Debug.Log(builder.ToString());
            builder.Length = 0;
        }
    }
}
