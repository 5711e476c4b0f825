/*
 * Redirects type description for MegaTabPage to UserControl. Reflection queries and instance
 * creation for that exact type report or build a UserControl, and every other type goes to the
 * wrapped provider.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrileDor.CustomControls
{
    class MegaTabPageProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// Wraps whatever provider TypeDescriptor returns for MegaTabPage at construction, so the
        /// base calls fall back to it.
        /// </summary>
        public MegaTabPageProvider()
            : base(TypeDescriptor.GetProvider(typeof(MegaTabPage)))
        { }

        public override Type GetReflectionType(Type objectType, object instance)
        {
            if (objectType == typeof(MegaTabPage))
            {
                return typeof(UserControl);
            }
            return base.GetReflectionType(objectType, instance);
        }

        public override object CreateInstance(IServiceProvider provider,
            Type objectType, Type[] argTypes, object[] args)
        {
            if (objectType == typeof(MegaTabPage))
            {
                objectType = typeof(UserControl);
            }
            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }
}
