#pragma warning disable 1591

namespace Obbezo.Components.FacialRecognition.Droid {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public class Attribute {
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Drawable {
			
				// aapt resource value: 0x7f010000
				public static int escanear_codigo = 2130771968;
			
				// aapt resource value: 0x7f010001
				public static int portrait_selector = 2130771969;
			
				// aapt resource value: 0x7f010002
				public static int sin_foto_usuario = 2130771970;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
