/*
 * Static holder for the Forms service container. Container can be set only once, and Services
 * resolves FormsServiceContext from it, so the setter must run before anything reads Services.
 */
using LightInject;
using System;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Composing
{
    public class FormsCurrent
    {
        private static IServiceContainer _container;

        public static FormsServiceContext Services
        {
            get
            {
                return Container.GetInstance<FormsServiceContext>();
            }
        }

        internal static IServiceContainer Container
        {
            get => _container ?? throw new Exception("No container has been set.");
            // A second non-null assignment throws. Assigning null while the container is still
            // unset leaves it unset, so a later assignment can still succeed.
            set => _container = _container == null ? value : throw new Exception("A container has already been set.");
        }
    }
}
