/*
 * Gathers the string keys used to name events and prompts, grouped by area: login, scanning and
 * purchases, prompts, navigation, location, map lists and pins, background location and payment
 * results. Every value is distinct, so no two keys collide.
 */
namespace DravoDor
{
	public static class MessageKeys
	{
        /// <summary>
        /// These values are lowercase while most below match their names' casing, so always use the
        /// constant instead of retyping the text.
        /// </summary>
        public const string LoggedIn = "loggedin";
        public const string Logout = "logout";

		public const string Scanned = "Scanned";
		public const string ScannedWebsite = "ScannedWebsite";
		public const string BikeUnlocked = "BikeUnlocked";
		public const string PackagePurchased = "PackagePurchased";
		public const string PackagePurchaseComplete = "PackagePurchaseComplete";
		public const string TopupPurchaseComplete = "TopupPurchaseComplete";
		public const string PackageCleared = "PackageCleared";
		public const string BTCardSelected = "BTCardSelected";

		/// <summary>
		/// Also lowercase; a key written as "Message" would not match this one under exact
		/// comparison.
		/// </summary>
		public const string Message = "message";
		public const string Question = "question";
		public const string Choice = "choice";

		public const string ShowMenu = "ShowMenu";
		public const string ShowHome = "ShowHome";
		public const string ActivePackageUpdated = "ActivePackageUpdated";
        public const string ElneTorCreditUpdated = "ElneTorCreditUpdated";

		public const string LocationServiceChanged = "LocationServiceChanged";
		public const string PositionChanged = "PositionChanged";

		public const string AddressChanged = "AddressChanged";

        public const string SignedUp = "SignedUp";

        public const string GoToLocation = "GoToLocation";
		public const string ShowStationList = "ShowStationList";
		public const string ShowLPList = "ShowLPList";
		public const string ShowLPPin = "ShowLPPin";
		public const string ShowStationPin = "ShowStationPin";

		public const string BackgroundLocationChanged = "BackgroundLocationChanged";
		public const string BackgroundLocationStarted = "BackgroundLocationStarted";
		public const string BackgroundLocationStopped = "BackgroundLocationStopped";
        /// <summary>
        /// Being const, these values are copied into calling code at compile time, so changing one
        /// means rebuilding every assembly that uses it.
        /// </summary>
        public const string FamilyPackagePurchaseComplete = "FamilyPackagePurchaseComplete";

        public const string StripePurchaseComplete = "StripePurchaseComplete";
        public const string StripePurchaseError = "StripePurchaseError";
        public const string EnableLinkCredit = "EnableLinkCredit";
    }
}
