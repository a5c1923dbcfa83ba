namespace ObroVik.IE.Wizard {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class NewProjectTemplates {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal NewProjectTemplates() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObroVik.IE.Wizard.NewProjectTemplates", typeof(NewProjectTemplates).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static byte[] app {
            get {
                object obj = ResourceManager.GetObject("app", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string app_rc {
            get {
                return ResourceManager.GetString("app_rc", resourceCulture);
            }
        }
        
        internal static byte[] Application {
            get {
                object obj = ResourceManager.GetObject("Application", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string AssemblyInfo_cs {
            get {
                return ResourceManager.GetString("AssemblyInfo_cs", resourceCulture);
            }
        }
        
        internal static string AssemblyInfo_js {
            get {
                return ResourceManager.GetString("AssemblyInfo_js", resourceCulture);
            }
        }
        
        internal static string AssemblyInfo_pas {
            get {
                return ResourceManager.GetString("AssemblyInfo_pas", resourceCulture);
            }
        }
        
        internal static string AssemblyInfo_vb {
            get {
                return ResourceManager.GetString("AssemblyInfo_vb", resourceCulture);
            }
        }
        
        internal static string AssemblyInfo_vc {
            get {
                return ResourceManager.GetString("AssemblyInfo_vc", resourceCulture);
            }
        }
        
        internal static string BrokerApp_config {
            get {
                return ResourceManager.GetString("BrokerApp_config", resourceCulture);
            }
        }
        
        internal static string Icons {
            get {
                return ResourceManager.GetString("Icons", resourceCulture);
            }
        }
        
        internal static string IEBarModule_cs {
            get {
                return ResourceManager.GetString("IEBarModule_cs", resourceCulture);
            }
        }
        
        internal static string IEBarModule_h_vc {
            get {
                return ResourceManager.GetString("IEBarModule_h_vc", resourceCulture);
            }
        }
        
        internal static string IEBarModule_js {
            get {
                return ResourceManager.GetString("IEBarModule_js", resourceCulture);
            }
        }
        
        internal static string IEBarModule_pas {
            get {
                return ResourceManager.GetString("IEBarModule_pas", resourceCulture);
            }
        }
        
        internal static string IEBarModule_vb {
            get {
                return ResourceManager.GetString("IEBarModule_vb", resourceCulture);
            }
        }
        
        internal static string IEBarModule_vc {
            get {
                return ResourceManager.GetString("IEBarModule_vc", resourceCulture);
            }
        }
        
        internal static string IEBrokerModule_cs {
            get {
                return ResourceManager.GetString("IEBrokerModule_cs", resourceCulture);
            }
        }
        
        internal static string IEBrokerModule_h_vc {
            get {
                return ResourceManager.GetString("IEBrokerModule_h_vc", resourceCulture);
            }
        }
        
        internal static string IEBrokerModule_vb {
            get {
                return ResourceManager.GetString("IEBrokerModule_vb", resourceCulture);
            }
        }
        
        internal static string IEBrokerModule_vc {
            get {
                return ResourceManager.GetString("IEBrokerModule_vc", resourceCulture);
            }
        }
        
        internal static string IEModule_cs {
            get {
                return ResourceManager.GetString("IEModule_cs", resourceCulture);
            }
        }
        
        internal static string IEModule_h_vc {
            get {
                return ResourceManager.GetString("IEModule_h_vc", resourceCulture);
            }
        }
        
        internal static string IEModule_js {
            get {
                return ResourceManager.GetString("IEModule_js", resourceCulture);
            }
        }
        
        internal static string IEModule_pas {
            get {
                return ResourceManager.GetString("IEModule_pas", resourceCulture);
            }
        }
        
        internal static string IEModule_vb {
            get {
                return ResourceManager.GetString("IEModule_vb", resourceCulture);
            }
        }
        
        internal static string IEModule_vc {
            get {
                return ResourceManager.GetString("IEModule_vc", resourceCulture);
            }
        }
        
        internal static string IEToolBarModule_cs {
            get {
                return ResourceManager.GetString("IEToolBarModule_cs", resourceCulture);
            }
        }
        
        internal static string IEToolbarModule_h_vc {
            get {
                return ResourceManager.GetString("IEToolbarModule_h_vc", resourceCulture);
            }
        }
        
        internal static string IEToolBarModule_js {
            get {
                return ResourceManager.GetString("IEToolBarModule_js", resourceCulture);
            }
        }
        
        internal static string IEToolbarModule_pas {
            get {
                return ResourceManager.GetString("IEToolbarModule_pas", resourceCulture);
            }
        }
        
        internal static string IEToolBarModule_vb {
            get {
                return ResourceManager.GetString("IEToolBarModule_vb", resourceCulture);
            }
        }
        
        internal static string IEToolbarModule_vc {
            get {
                return ResourceManager.GetString("IEToolbarModule_vc", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_cs {
            get {
                return ResourceManager.GetString("MyIEAddon_cs", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_filters_vcx {
            get {
                return ResourceManager.GetString("MyIEAddon_filters_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_js {
            get {
                return ResourceManager.GetString("MyIEAddon_js", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_pas {
            get {
                return ResourceManager.GetString("MyIEAddon_pas", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_vb {
            get {
                return ResourceManager.GetString("MyIEAddon_vb", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_vc {
            get {
                return ResourceManager.GetString("MyIEAddon_vc", resourceCulture);
            }
        }
        
        internal static string MyIEAddon_vcx {
            get {
                return ResourceManager.GetString("MyIEAddon_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEBar_cs {
            get {
                return ResourceManager.GetString("MyIEBar_cs", resourceCulture);
            }
        }
        
        internal static string MyIEBar_filters_vcx {
            get {
                return ResourceManager.GetString("MyIEBar_filters_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEBar_js {
            get {
                return ResourceManager.GetString("MyIEBar_js", resourceCulture);
            }
        }
        
        internal static string MyIEBar_pas {
            get {
                return ResourceManager.GetString("MyIEBar_pas", resourceCulture);
            }
        }
        
        internal static string MyIEBar_vb {
            get {
                return ResourceManager.GetString("MyIEBar_vb", resourceCulture);
            }
        }
        
        internal static string MyIEBar_vc {
            get {
                return ResourceManager.GetString("MyIEBar_vc", resourceCulture);
            }
        }
        
        internal static string MyIEBar_vcx {
            get {
                return ResourceManager.GetString("MyIEBar_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEBrokerApp_cs {
            get {
                return ResourceManager.GetString("MyIEBrokerApp_cs", resourceCulture);
            }
        }
        
        internal static string MyIEBrokerApp_filters_vcx {
            get {
                return ResourceManager.GetString("MyIEBrokerApp_filters_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEBrokerApp_vb {
            get {
                return ResourceManager.GetString("MyIEBrokerApp_vb", resourceCulture);
            }
        }
        
        internal static string MyIEBrokerApp_vc {
            get {
                return ResourceManager.GetString("MyIEBrokerApp_vc", resourceCulture);
            }
        }
        
        internal static string MyIEBrokerApp_vcx {
            get {
                return ResourceManager.GetString("MyIEBrokerApp_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_cs {
            get {
                return ResourceManager.GetString("MyIEToolbar_cs", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_filters_vcx {
            get {
                return ResourceManager.GetString("MyIEToolbar_filters_vcx", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_js {
            get {
                return ResourceManager.GetString("MyIEToolbar_js", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_pas {
            get {
                return ResourceManager.GetString("MyIEToolbar_pas", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_vb {
            get {
                return ResourceManager.GetString("MyIEToolbar_vb", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_vc {
            get {
                return ResourceManager.GetString("MyIEToolbar_vc", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_vcx {
            get {
                return ResourceManager.GetString("MyIEToolbar_vcx", resourceCulture);
            }
        }
        
        internal static string Program_cs {
            get {
                return ResourceManager.GetString("Program_cs", resourceCulture);
            }
        }
        
        internal static string Program_vb {
            get {
                return ResourceManager.GetString("Program_vb", resourceCulture);
            }
        }
        
        internal static string Program_vc {
            get {
                return ResourceManager.GetString("Program_vc", resourceCulture);
            }
        }
        
        internal static string resource_vc {
            get {
                return ResourceManager.GetString("resource_vc", resourceCulture);
            }
        }
        
        internal static string Resources {
            get {
                return ResourceManager.GetString("Resources", resourceCulture);
            }
        }
        
        internal static byte[] SampleIcon1 {
            get {
                object obj = ResourceManager.GetObject("SampleIcon1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] SampleIcon2 {
            get {
                object obj = ResourceManager.GetObject("SampleIcon2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        internal static string Stdafx_h_vc {
            get {
                return ResourceManager.GetString("Stdafx_h_vc", resourceCulture);
            }
        }
        
        internal static string Stdafx_vc {
            get {
                return ResourceManager.GetString("Stdafx_vc", resourceCulture);
            }
        }
    }
}
