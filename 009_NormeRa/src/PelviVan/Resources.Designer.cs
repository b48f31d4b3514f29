namespace NormeRa.PelviVan {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NormeRa.PelviVan.Resources", typeof(Resources).Assembly);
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
        
        internal static string Migration16To18_AddContraintsToPriceRowBasicSet {
            get {
                return ResourceManager.GetString("Migration16To18_AddContraintsToPriceRowBasicSet", resourceCulture);
            }
        }

        internal static string Migration16To18_AlterTables_UnitAndTransaction {
            get {
                return ResourceManager.GetString("Migration16To18_AlterTables_UnitAndTransaction", resourceCulture);
            }
        }

        internal static string Migration16To18_CreatePriceRowBasicSet {
            get {
                return ResourceManager.GetString("Migration16To18_CreatePriceRowBasicSet", resourceCulture);
            }
        }

        internal static string Migration16To18_SelectAllPriceRowData {
            get {
                return ResourceManager.GetString("Migration16To18_SelectAllPriceRowData", resourceCulture);
            }
        }
        
        internal static string Migration18To20_ConvertPKsToNonClustered {
            get {
                return ResourceManager.GetString("Migration18To20_ConvertPKsToNonClustered", resourceCulture);
            }
        }

        internal static string Migration18To20_GeneralTextsArchitecture {
            get {
                return ResourceManager.GetString("Migration18To20_GeneralTextsArchitecture", resourceCulture);
            }
        }

        internal static string Migration18To20_OtherDbFixes {
            get {
                return ResourceManager.GetString("Migration18To20_OtherDbFixes", resourceCulture);
            }
        }

        internal static string Migration18To20_ReportSpecificValuesArchitecture {
            get {
                return ResourceManager.GetString("Migration18To20_ReportSpecificValuesArchitecture", resourceCulture);
            }
        }

        internal static string Migration18To20_TransactionStates {
            get {
                return ResourceManager.GetString("Migration18To20_TransactionStates", resourceCulture);
            }
        }
        
        internal static string Migration26To28_UpgradeDltTypeDefaultsArchitecture {
            get {
                return ResourceManager.GetString("Migration26To28_UpgradeDltTypeDefaultsArchitecture", resourceCulture);
            }
        }
        
        internal static string Migration32To34_CreateExtraToolbarButtonTables {
            get {
                return ResourceManager.GetString("Migration32To34_CreateExtraToolbarButtonTables", resourceCulture);
            }
        }

        internal static string Migration32To34_CreateReportTemplateTextTables {
            get {
                return ResourceManager.GetString("Migration32To34_CreateReportTemplateTextTables", resourceCulture);
            }
        }
    }
}
