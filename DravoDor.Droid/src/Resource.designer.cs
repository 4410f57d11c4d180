#pragma warning disable 1591

namespace DravoDor.Droid {

	/// <summary>
	///  Fake class which makes intellisense sugestion working for xml file
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {

		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		/// <summary>
		///  Fake class which makes intellisense sugestion working for xml file
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
		public partial class Style {

			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
