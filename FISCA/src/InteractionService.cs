/*
 * Static front for module interaction. Named events go through one shared BroadcastService, typed
 * APIs through CustomizationService's global registry, and named dynamic APIs through
 * ServiceProvider. Handlers subscribed under a code are reached by every delegate PublishEvent
 * returns for that code, in whichever order the two calls happen.
 */
using System;
using System.Runtime.CompilerServices;
using System.Dynamic;

namespace FISCA
{
    public static class InteractionService
    {
        static InteractionService()
        {
            EventBroadcaster = new BroadcastService();
        }

        private static BroadcastService EventBroadcaster;

        public static EventHandler PublishEvent(string eventCode)
        {
            return EventBroadcaster.PublishEvent(eventCode);
        }

        public static void SubscribeEvent(string eventCode, EventHandler handler)
        {
            EventBroadcaster.SubscribeEvent(eventCode, handler);
        }

        public static void UnsubscribeEvent(string eventCode, EventHandler handler)
        {
            EventBroadcaster.UnsubscribeEvent(eventCode, handler);
        }

        public static void RegisterAPI<T>(T instance) where T : class
        {
            CustomizationService.Register<T>(instance);
        }

        public static void RegisterAPI(string name, DynamicObject instance)
        {
            ServiceProvider.Register(name, instance);
        }

        public static T DiscoverAPI<T>() where T : class
        {
            return CustomizationService.Discover<T>();
        }

        public static DynamicObject DiscoverAPI(string name)
        {
            // The as cast gives null when nothing is found or the found object is not a
            // DynamicObject.
            return ServiceProvider.Discover(name) as DynamicObject;
        }
    }
}
