/*
 * Defines two-state package and ride enums; each first member is zero, the default.
 */
using Xamarin.Forms;

namespace DravoDor.Views.Main
{
	public enum PackageStatus
	{
		NoPackage,
		ActivePackage
	}

	public enum RideStatus
	{
		NoActiveRide,
		ActiveRide
	}
}
