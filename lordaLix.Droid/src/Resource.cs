/*
 * Updates Android resource ID values when the Resource class is first used.
 */
#pragma warning disable 1591

namespace lordaLix.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			// Runs before any Resource member is read.
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
