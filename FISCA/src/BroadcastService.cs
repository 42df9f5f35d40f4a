/*
 * Keeps one EHManager per event code, created on the first publish, subscribe or unsubscribe, with
 * codes compared ignoring case under the invariant culture. A publisher gets a fixed delegate that
 * raises to the manager's current handlers, so it can be obtained before anyone subscribes and
 * still reaches later subscribers.
 */
using System;
using System.Collections.Generic;

namespace FISCA
{
    internal class BroadcastService
    {
        private Dictionary<string, EHManager> Events;

        public BroadcastService()
        {
            Events = new Dictionary<string, EHManager>(StringComparer.InvariantCultureIgnoreCase);
        }

        public EventHandler PublishEvent(string eventCode)
        {
            return GetEHManager(eventCode).PublishSide;
        }

        public void SubscribeEvent(string eventCode, EventHandler handler)
        {
            GetEHManager(eventCode).AddHandler(handler);
        }

        public void UnsubscribeEvent(string eventCode, EventHandler handler)
        {
            GetEHManager(eventCode).RemoveHandler(handler);
        }

        private EHManager GetEHManager(string eventCode)
        {
            EHManager ehm = null;
            if (!Events.TryGetValue(eventCode, out ehm))
            {
                ehm = new EHManager();
                Events.Add(eventCode, ehm);
            }
            return ehm;
        }
    }
}
