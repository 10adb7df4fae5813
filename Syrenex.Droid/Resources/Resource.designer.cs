namespace Syrenex.Droid
{
	/// <summary>
	/// The ids of the app's resources (Resources/), as aapt numbers them.
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int ic_order_taxi = 0x7f020000;
			public const int ic_star_favoff = 0x7f020001;
			public const int ic_star_favon = 0x7f020002;
			public const int logo = 0x7f020003;
		}

		public partial class Raw
		{
			public const int new_trip = 0x7f030000;
		}

		public partial class Style
		{
			public const int SyrenexActionBarTheme = 0x7f040000;
		}
	}
}
