namespace ObroVik.IE.Wizard {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class NewItemTemplates {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal NewItemTemplates() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObroVik.IE.Wizard.NewItemTemplates", typeof(NewItemTemplates).Assembly);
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

        internal static string MyIEAdvancedBar_cpp {
            get {
                return ResourceManager.GetString("MyIEAdvancedBar_cpp", resourceCulture);
            }
        }
        
        internal static string MyIEAdvancedBar_cs {
            get {
                return ResourceManager.GetString("MyIEAdvancedBar_cs", resourceCulture);
            }
        }
        
        internal static string MyIEAdvancedBar_h {
            get {
                return ResourceManager.GetString("MyIEAdvancedBar_h", resourceCulture);
            }
        }
        
        internal static string MyIEAdvancedBar_js {
            get {
                return ResourceManager.GetString("MyIEAdvancedBar_js", resourceCulture);
            }
        }
        
        internal static string MyIEAdvancedBar_pas {
            get {
                return ResourceManager.GetString("MyIEAdvancedBar_pas", resourceCulture);
            }
        }

        internal static string MyIEAdvancedBar_vb {
            get {
                return ResourceManager.GetString("MyIEAdvancedBar_vb", resourceCulture);
            }
        }

        internal static string MyIEBar_cpp {
            get {
                return ResourceManager.GetString("MyIEBar_cpp", resourceCulture);
            }
        }
        
        internal static string MyIEBar_cs {
            get {
                return ResourceManager.GetString("MyIEBar_cs", resourceCulture);
            }
        }
        
        internal static string MyIEBar_h {
            get {
                return ResourceManager.GetString("MyIEBar_h", resourceCulture);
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

        internal static string MyIEClickTwiceModule_cpp {
            get {
                return ResourceManager.GetString("MyIEClickTwiceModule_cpp", resourceCulture);
            }
        }
        
        internal static string MyIEClickTwiceModule_cs {
            get {
                return ResourceManager.GetString("MyIEClickTwiceModule_cs", resourceCulture);
            }
        }
        
        internal static string MyIEClickTwiceModule_h {
            get {
                return ResourceManager.GetString("MyIEClickTwiceModule_h", resourceCulture);
            }
        }
        
        internal static string MyIEClickTwiceModule_js {
            get {
                return ResourceManager.GetString("MyIEClickTwiceModule_js", resourceCulture);
            }
        }
        
        internal static string MyIEClickTwiceModule_pas {
            get {
                return ResourceManager.GetString("MyIEClickTwiceModule_pas", resourceCulture);
            }
        }

        internal static string MyIEClickTwiceModule_vb {
            get {
                return ResourceManager.GetString("MyIEClickTwiceModule_vb", resourceCulture);
            }
        }

        internal static string MyIEModule_cpp {
            get {
                return ResourceManager.GetString("MyIEModule_cpp", resourceCulture);
            }
        }
        
        internal static string MyIEModule_cs {
            get {
                return ResourceManager.GetString("MyIEModule_cs", resourceCulture);
            }
        }
        
        internal static string MyIEModule_h {
            get {
                return ResourceManager.GetString("MyIEModule_h", resourceCulture);
            }
        }
        
        internal static string MyIEModule_js {
            get {
                return ResourceManager.GetString("MyIEModule_js", resourceCulture);
            }
        }
        
        internal static string MyIEModule_pas {
            get {
                return ResourceManager.GetString("MyIEModule_pas", resourceCulture);
            }
        }

        internal static string MyIEModule_vb {
            get {
                return ResourceManager.GetString("MyIEModule_vb", resourceCulture);
            }
        }

        internal static string MyIEToolbar_cpp {
            get {
                return ResourceManager.GetString("MyIEToolbar_cpp", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_cs {
            get {
                return ResourceManager.GetString("MyIEToolbar_cs", resourceCulture);
            }
        }
        
        internal static string MyIEToolbar_h {
            get {
                return ResourceManager.GetString("MyIEToolbar_h", resourceCulture);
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

        internal static string SharedData_cpp {
            get {
                return ResourceManager.GetString("SharedData_cpp", resourceCulture);
            }
        }
        
        internal static string SharedData_cs {
            get {
                return ResourceManager.GetString("SharedData_cs", resourceCulture);
            }
        }
        
        internal static string SharedData_h {
            get {
                return ResourceManager.GetString("SharedData_h", resourceCulture);
            }
        }
        
        internal static string SharedData_js {
            get {
                return ResourceManager.GetString("SharedData_js", resourceCulture);
            }
        }
        
        internal static string SharedData_pas {
            get {
                return ResourceManager.GetString("SharedData_pas", resourceCulture);
            }
        }

        internal static string SharedData_vb {
            get {
                return ResourceManager.GetString("SharedData_vb", resourceCulture);
            }
        }
    }
}
