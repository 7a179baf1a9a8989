namespace EvtaTra.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("EvtaTra.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static byte[] bspatch {
            get {
                return ((byte[])(ResourceManager.GetObject("bspatch")));
            }
        }
        
        internal static string diffmode {
            get {
                return ResourceManager.GetString("diffmode");
            }
        }
        
        internal static string fromVersion {
            get {
                return ResourceManager.GetString("fromVersion");
            }
        }
        
        internal static string fromVersion2 {
            get {
                return ResourceManager.GetString("fromVersion2");
            }
        }
        
        internal static string toVersion {
            get {
                return ResourceManager.GetString("toVersion");
            }
        }
    }
}
