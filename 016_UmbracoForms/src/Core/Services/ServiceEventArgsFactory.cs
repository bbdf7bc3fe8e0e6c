/*
 * Creates service event args by reflection, choosing the richest public constructor that
 * TEventArgs offers for the data at hand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Umbraco.Core.Events;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Services
{
    internal static class ServiceEventArgsFactory
    {
        public static TEventArgs GetEventArgs<TEventArgs, TType>(TType item, Dictionary<string, object> additionalData)
            where TEventArgs : CancellableEventArgs
            where TType : IType
        {
            // if we have additionalData, be efficient and get the appropriate event args type ctor
            if (additionalData != null)
            {
                // The two-argument constructor is only tried when additionalData is not null; a
                // null dictionary skips straight to the item-only constructor.
                var ctor = GetEventArgsConstructor<TEventArgs>(new[] { typeof(TType), typeof(Dictionary<string, object>) });
                if (ctor != null)
                {
                    return Activator.CreateInstance(typeof(TEventArgs), item, additionalData) as TEventArgs;
                }
            }

            var ctor2 = GetEventArgsConstructor<TEventArgs>(new[] { typeof(TType) });
            if (ctor2 != null)
            {
                return Activator.CreateInstance(typeof(TEventArgs), item) as TEventArgs;
            }
            // Without a matching item constructor the args are built empty, and a type with no
            // public parameterless constructor makes Activator throw.
            return Activator.CreateInstance(typeof(TEventArgs)) as TEventArgs;
        }

        private static ConstructorInfo GetEventArgsConstructor<TEventArgs>(Type[] constructorParamTypes)
        {
            // Only public instance constructors are looked up, matched against the given parameter
            // types.
            return typeof(TEventArgs).GetConstructor(
                BindingFlags.Instance | BindingFlags.Public, 
                null, 
                CallingConventions.HasThis,
                constructorParamTypes, 
                null);
        }
    }
}
