#pragma warning disable 1591

namespace Obbezo.Components.QRScanner.Droid {
    
    
    /// <summary>
    ///  Clase que contiene toda la informacion de los recursos de la aplicacion.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource {
        
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public Resource()
        {
        }
        
        public class Attribute
        {
            
            static Attribute()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Attribute()
            {
            }
        }
        
        public class Drawable
        {
            
            // aapt resource value: 0x7f010000
            public static int camara_frontal = 2130771968;
            
            // aapt resource value: 0x7f010001
            public static int camara_trasera = 2130771969;
            
            // aapt resource value: 0x7f010002
            public static int codigo_qr_normal = 2130771970;
            
            // aapt resource value: 0x7f010003
            public static int codigo_qr_pulsado = 2130771971;
            
            // aapt resource value: 0x7f010004
            public static int flash_desactivado = 2130771972;
            
            // aapt resource value: 0x7f010005
            public static int flash_encendido = 2130771973;
            
            // aapt resource value: 0x7f010006
            public static int ic_camera_camera_front = 2130771974;
            
            // aapt resource value: 0x7f010007
            public static int ic_camera_camera_rear = 2130771975;
            
            // aapt resource value: 0x7f010008
            public static int ic_camera_flash_off = 2130771976;
            
            // aapt resource value: 0x7f010009
            public static int ic_camera_flash_on = 2130771977;
            
            // aapt resource value: 0x7f01000a
            public static int teclado_normal = 2130771978;
            
            // aapt resource value: 0x7f01000b
            public static int teclado_pulsado = 2130771979;
            
            static Drawable()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable()
            {
            }
        }
        
        public class String
        {
            
            // aapt resource value: 0x7f020000
            public static int cmdOk = 2130837504;
            
            // aapt resource value: 0x7f020001
            public static int errGoogleVision = 2130837505;
            
            // aapt resource value: 0x7f020002
            public static int errTitle = 2130837506;
            
            static String()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String()
            {
            }
        }
    }
}
#pragma warning restore 1591
