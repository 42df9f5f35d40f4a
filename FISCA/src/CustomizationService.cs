/*
 * Maps a type to one instance of that type, with a process-wide default instance behind the static
 * Register and Discover. Entries are keyed by the generic argument T, not by the object's runtime
 * type, and a later registration for the same T replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FISCA
{
    public class CustomizationService
    {
        static CustomizationService()
        {
            GlobalDefault = new CustomizationService();
        }

        private static CustomizationService GlobalDefault { get; set; }

        private Dictionary<Type, object> Customizes { get; set; }

        public CustomizationService()
        {
            Customizes = new Dictionary<Type, object>();
        }

        public void PrivateRegister<T>(T customize) where T : class
        {
            Customizes[typeof(T)] = customize;
        }

        /// <summary>
        /// Synchronized on a static method locks on the CustomizationService type, so static
        /// Register and Discover calls never overlap; the instance methods take no lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Register<T>(T customize) where T : class
        {
            GlobalDefault.PrivateRegister<T>(customize);
        }

        public T PrivateDiscover<T>() where T : class
        {
            if (Customizes.ContainsKey(typeof(T)))
                return Customizes[typeof(T)] as T;

            return null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static T Discover<T>() where T : class
        {
            return GlobalDefault.PrivateDiscover<T>();
        }
    }
}
