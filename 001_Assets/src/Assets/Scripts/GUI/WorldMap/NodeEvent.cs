/*
 * Base class for something that happens at a world-map node. The owning Node sets node when it
 * collects its children. The event's saved state lives in the node's data under events, then the
 * event name. Subclasses implement Fire as a coroutine and may override ProcessNotification.
 * Finish marks the event done, enables the listed nodes and sets a player variable.
 */
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public abstract class NodeEvent : MonoBehaviour
    {
        public static NodeEvent current { get; set; }

        public bool autoActivated = true;
        public bool passable;
        public bool blocking;
        public Node[] enableNodes;
        public string setVariable;
        public PPOpacityController mark;

        #region Properties

        public Node node { get; set; }
        public bool stopExecution { get; set; }
        public bool isDone { get; private set; }

        public string eventName
        {
            get { return name; }
        }

        public bool isAutoActivated
        {
            get { return autoActivated; }
        }

        public bool isPassable
        {
            get { return passable; }
        }

        public bool isBlocking
        {
            get { return blocking; }
        }

        public JObject data
        {
            // Needs node to be set first; creates the entry if it is missing.
            get { return node.data.EnsureObject("events").EnsureObject(name); }
        }

        protected WorldMap map
        {
            get { return node.map; }
        }

        #endregion

        #region Functions

        public void Configure(JObject eventData)
        {
            // Null data, or data without a true done flag, leaves the event not done.
            isDone = eventData != null && eventData.Bool("done");
        }

        public abstract IEnumerator Fire();

        public virtual IEnumerator ProcessNotification(JValue notification)
        {
            // The default returns null rather than an empty coroutine.
            return null;
        }

        public void Show(bool isCurrent)
        {
            if (mark)
                mark.opacity = isCurrent ? 1.0f : 0.0f;
        }

        protected void Finish()
        {
            // Set in memory and in saved data, so the node's currentEvent moves past this event
            // now and after a reload.
            isDone = true;
            data["done"] = true;
            if (enableNodes != null)
            {
                for (int i = 0; i < enableNodes.Length; i++)
                {
                    // Null entries are skipped; each enabled node also saves its own enabled flag.
                    if (enableNodes[i])
                        enableNodes[i].isEnabled = true;
                }
            }
            // A null or empty name sets no variable.
            if (!string.IsNullOrEmpty(setVariable))
                Player.current.variables[setVariable] = true;
        }

        #endregion
    }
}
