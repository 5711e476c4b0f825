/*
 * Redirects TypeDescriptor reflection and instance creation for DetachableTabUserControl to
 * System.Windows.Forms.UserControl, and passes every other type to the base provider.
 */
using System;
using System.ComponentModel;

namespace BrileDor.DetailTabs
{
	class DetachableTabUserControlProvider : TypeDescriptionProvider
	{
		/// <summary>
		/// Wraps the provider that TypeDescriptor returns for DetachableTabUserControl at
		/// construction time, so requests not handled here fall back to it.
		/// </summary>
		public DetachableTabUserControlProvider()
			: base(TypeDescriptor.GetProvider(typeof(DetachableTabUserControl)))
		{
		}
		public override Type GetReflectionType(Type objectType, object instance)
		{
			if (objectType == typeof(DetachableTabUserControl))
				return typeof(System.Windows.Forms.UserControl);
			return base.GetReflectionType(objectType, instance);
		}
		public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
		{
			if (objectType == typeof(DetachableTabUserControl))
				objectType = typeof(System.Windows.Forms.UserControl);
			return base.CreateInstance(provider, objectType, argTypes, args);
		}
	}
}
