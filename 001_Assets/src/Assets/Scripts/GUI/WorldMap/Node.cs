/*
 * A world-map node that owns the NodeEvent and NodeScript components beneath it, indexed by object
 * name, and keeps its saved state in the current player's world-map JSON under nodes, then its own
 * name. Configure loads the enabled override and each event's done flag. Activate makes sure every
 * event has a saved entry, then calls Refresh. Refresh shows the node by enabled state and marks
 * only the first unfinished event in child order. Every public lookup calls CollectChildren first,
 * so the caches fill lazily on whichever call comes first.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class Node : MonoBehaviour
    {
        public bool isStartNode;
        public bool startEnabled;
        public PPButtonBase button;
        public PPOpacityController opacityController;

        [System.NonSerialized]
        public readonly Dictionary<Node, Road> roads = new Dictionary<Node, Road>();
        [System.NonSerialized]
        public readonly Dictionary<string, NodeEvent> events = new Dictionary<string, NodeEvent>();

        private readonly Dictionary<string, NodeScript> _scripts = new Dictionary<string, NodeScript>();
        private NodeEvent[] _eventOrder;
        /// <summary>
        /// Null means no saved override; isEnabled then falls back to startEnabled.
        /// </summary>
        private bool? _enabled;

        #region Properties

        public WorldMap map { get; set; }
        public int? distance { get; set; }
        public bool hasHero { get; private set; }

        public JObject data
        {
            // Creates the nodes object and this node's entry when they are absent. Entries are
            // keyed by GameObject name, so two nodes with the same name share one entry.
            get { return Player.current.worldMapData.EnsureObject("nodes").EnsureObject(name); }
        }

        public bool isEnabled
        {
            get { return _enabled ?? startEnabled; }
            set
            {
                _enabled = value;
                // Written to the node's saved entry as well as cached, so the change outlives this
                // object.
                data["enabled"] = value;
            }
        }

        public bool isActive
        {
            get { return isEnabled && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Events are tried in GetComponentsInChildren order. Returns null when every event is done
        /// or there are none.
        /// </summary>
        public NodeEvent currentEvent
        {
            get
            {
                CollectChildren();
                for (int i = 0; i < _eventOrder.Length; i++)
                {
                    if (!_eventOrder[i].isDone)
                        return _eventOrder[i];
                }
                return null;
            }
        }

        #endregion

        #region Functions

        public void Configure(JObject nodeData)
        {
            CollectChildren();
            JValue enabled = nodeData.Value("enabled");
            // A missing enabled key clears the override instead of keeping an earlier value.
            _enabled = enabled != null ? enabled.Bool() : (bool?)null;
            JObject eventsData = nodeData.Object("events");
            foreach (KeyValuePair<string, NodeEvent> kvp in events)
            {
                // Events with no saved data get null, which NodeEvent.Configure treats as not
                // done.
                kvp.Value.Configure(eventsData != null ? eventsData.Object(kvp.Key) : null);
            }
        }

        public NodeEvent FindEvent(string eventName)
        {
            CollectChildren();
            NodeEvent result;
            return events.TryGetValue(eventName, out result) ? result : null;
        }

        public NodeScript FindScript(string scriptName)
        {
            CollectChildren();
            NodeScript result;
            return _scripts.TryGetValue(scriptName, out result) ? result : null;
        }

        public void Activate()
        {
            CollectChildren();
            JObject eventsData = data.EnsureObject("events");
            foreach (KeyValuePair<string, NodeEvent> kvp in events)
            {
                // Creates an empty object for each event so its data path already exists before
                // the event writes to it.
                eventsData.EnsureObject(kvp.Key);
            }
            Refresh();
        }

        public void Refresh()
        {
            CollectChildren();
            bool enabled = isEnabled;
            if (opacityController)
                opacityController.opacity = enabled ? 1.0f : 0.0f;
            if (button)
                button.IsEnabled = enabled;

            // A disabled node highlights no event, so every event's mark is hidden.
            NodeEvent current = enabled ? currentEvent : null;
            for (int i = 0; i < _eventOrder.Length; i++)
            {
                _eventOrder[i].Show(_eventOrder[i] == current);
            }
        }

        public void SetHasHero(bool value)
        {
            hasHero = value;
        }

        private void CollectChildren()
        {
            // Runs only once; children added after the first call are never picked up.
            if (_eventOrder != null)
                return;

            // The true argument includes inactive children, so hidden events still count in the
            // order.
            _eventOrder = GetComponentsInChildren<NodeEvent>(true);
            foreach (NodeEvent e in _eventOrder)
            {
                e.node = this;
                // Keyed by GameObject name. A later event with a duplicate name replaces the
                // earlier one in the dictionary but stays in _eventOrder.
                events[e.name] = e;
            }
            foreach (NodeScript s in GetComponentsInChildren<NodeScript>(true))
            {
                _scripts[s.name] = s;
            }
        }

        #endregion
    }
}
