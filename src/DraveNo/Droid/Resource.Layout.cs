/*
 * Splash layout id in a non-instantiable class whose static constructor calls
 * ResourceIdManager.UpdateIdValues.
 */
#pragma warning disable 1591

namespace DraveNo.Droid
{
	public partial class Resource
	{
		public partial class Layout
		{
			public const int splash = 2131427400;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
	}
}
