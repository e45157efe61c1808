/*
 * Places and animates the hero marker on the world map. Configure must run first: it caches the
 * clip controller, the transform and the current faction's "map" skin. The position setter then
 * keeps z in step with y through the map's GetZForY. SetNode moves the hero flag from the old node
 * to the new one. SetWalking and SetIdle swap the skin's clips on the Flash clip controller.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class WorldMapHero: MonoBehaviour
    {
        public WorldMapView map;

        [System.NonSerialized]
        public string skinId;
        public float speed;
        #region Private data

        private FTRuntime.SwfClipController _clipController;
        private Skin _skin;
        private Transform _transform;
        /// <summary>
        /// A cached copy of the transform position, so the position getter needs no transform
        /// access and z can be rewritten in one assignment.
        /// </summary>
        private Vector3 _position;

        #endregion

        #region Functions

        public Node node { get; private set; }
        public Node prevNode { get; private set; }
        public Vector2 position
        {
            get
            {
                return _position;
            }

            // Only x and y come from the caller. z comes from the map, for example 50 at y = 0 and
            // 40 at y = -map height, so the hero's depth follows its height on the map.
            set
            {
                _position.x = value.x;
                _position.y = value.y;
                _position.z = map.GetZForY(value.y);
                _transform.position = _position;
            }
        }

        #endregion

        #region MonoBehaviour

        public void Configure()
        {
            _clipController = GetComponent<FTRuntime.SwfClipController>();

            // With no current faction, skinId is null and Skin.Find receives null.
            skinId = GlobalSingleton<Core.Player>.current.currentFaction != null ? GlobalSingleton<Core.Player>.current.currentFaction.currentSkinId : null;
            _skin = Skin.Find("map", skinId);
            if(!_skin)
                Debug.LogError(string.Format("Doesn't exist skin {0}", skinId));

            _transform = transform;
            _position = _transform.position;
            _position.z = map.GetZForY(_position.y);
            _transform.position = _position;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Clears the hero flag on the previous node before replacing it, so at most the node set
        /// here carries it. A null prev makes prevNode equal to current. With setHero false the new
        /// node is recorded but not flagged.
        /// </summary>
        public void SetNode(Node current, Node prev, bool setHero)
        {
            if(node != null)
                node.SetHasHero(false);

            node = current;
            prevNode = prev != null ? prev : current;

            if(setHero && node != null)
                node.SetHasHero(true);
        }

        public void SetDirection(Vector2 direction)
        {
            // Mirrors the clip horizontally for leftward movement by setting x scale to -1. Zero
            // or positive x keeps the normal orientation.
            if(_clipController)
                _clipController.transform.localScale = (Vector3)(direction.x >= 0.0f ? Vector2.one : new Vector2(-1, 1));
        }

        /// <summary>
        /// Plays the skin's walk clip on a loop, with animationSpeed as the playback rate
        /// multiplier. It does nothing without a controller or skin.
        /// </summary>
        public void SetWalking(float animationSpeed)
        {
            if(_clipController == null || !_skin)
                return;

            _clipController.loopMode = FTRuntime.SwfClipController.LoopModes.Loop;
            _clipController.clip.clip = _skin.walkAnimation;
            _clipController.rateScale = animationSpeed;
            _clipController.Play(true);
        }

        public void SetIdle()
        {
            if(_clipController == null || !_skin)
                return;

            // The idle clip plays once instead of looping.
            _clipController.loopMode = FTRuntime.SwfClipController.LoopModes.Once;
            _clipController.clip.clip = _skin.idleAnimation;
            _clipController.Play(true);
        }

        #endregion
    }
}
