/*
 * Wraps a multicast EventHandler. PublishSide is created once and bound to Raise, which calls the
 * handlers subscribed at the moment it runs and does nothing when there are none.
 */
using System;

namespace FISCA
{
    internal class EHManager
    {
        private EventHandler SubscribeSide;

        public EventHandler PublishSide { get; private set; }

        public EHManager()
        {
            PublishSide = new EventHandler(Raise);
        }

        public void AddHandler(EventHandler handler)
        {
            SubscribeSide += handler;
        }

        public void RemoveHandler(EventHandler handler)
        {
            SubscribeSide -= handler;
        }

        private void Raise(Object sender, EventArgs args)
        {
            if (SubscribeSide != null)
                SubscribeSide(sender, args);
        }
    }
}
