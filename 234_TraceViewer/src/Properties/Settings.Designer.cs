namespace TraceViewer.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10" +
        ".0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<VirtualListViewExSettings xml" +
            "ns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/" +
            "2001/XMLSchema\">\r\n  <SortOrder xsi:nil=\"true\" />\r\n  <Columns>\r\n    <ColumnSetti" +
            "ngs Name=\"ID\" Width=\"36\" />\r\n    <ColumnSettings Name=\"TimeStampDate\" Width=\"62" +
            "\" />\r\n    <ColumnSettings Name=\"TimeStampTime\" Width=\"92\" />\r\n    <ColumnSetti" +
            "ngs Name=\"HostName\" Width=\"91\" />\r\n    <ColumnSettings Name=\"PlatformName\" Widt" +
            "h=\"30\" />\r\n    <ColumnSettings Name=\"ParentProcess\" Width=\"137\" />\r\n    <Column" +
            "Settings Name=\"Process\" Width=\"137\" />\r\n    <ColumnSettings Name=\"FileName\" Wid" +
            "th=\"145\" />\r\n    <ColumnSettings Name=\"Line\" Width=\"29\" />\r\n    <ColumnSettings" +
            " Name=\"Channel\" Width=\"106\" />\r\n    <ColumnSettings Name=\"BoardID\" Width=\"23\" />" +
            "\r\n    <ColumnSettings Name=\"ShortBody\" Width=\"1\" />\r\n    <ColumnSettings Name=\"Co" +
            "mmand\" Width=\"29\" />\r\n  </Columns>\r\n  <HiddenColumns>\r\n    <string>ID</string>\r" +
            "\n    <string>TimeStampDate</string>\r\n    <string>HostName</string>\r\n    <string>" +
            "PlatformName</string>\r\n    <string>ParentProcess</string>\r\n    <string>FileName</" +
            "string>\r\n    <string>Line</string>\r\n    <string>BoardID</string>\r\n    <string>Co" +
            "mmand</string>\r\n  </HiddenColumns>\r\n</VirtualListViewExSettings>")]
        public global::RENNOTIX.ToolsBase.Controls.VirtualListViewExSettings MessagesViewSettings {
            get {
                return ((global::RENNOTIX.ToolsBase.Controls.VirtualListViewExSettings)(this["MessagesViewSettings"]));
            }
            set {
                this["MessagesViewSettings"] = value;
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32)")]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<VirtualListViewExSettings xml" +
            "ns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/" +
            "2001/XMLSchema\">\r\n  <SortOrder xsi:nil=\"true\" />\r\n  <Columns>\r\n    <ColumnSetti" +
            "ngs Name=\"ID\" Width=\"36\" />\r\n    <ColumnSettings Name=\"TimeStampDate\" Width=\"62" +
            "\" />\r\n    <ColumnSettings Name=\"TimeStampTime\" Width=\"92\" />\r\n    <ColumnSetti" +
            "ngs Name=\"HostName\" Width=\"91\" />\r\n    <ColumnSettings Name=\"PlatformName\" Widt" +
            "h=\"30\" />\r\n    <ColumnSettings Name=\"ParentProcess\" Width=\"137\" />\r\n    <Column" +
            "Settings Name=\"Process\" Width=\"137\" />\r\n    <ColumnSettings Name=\"FileName\" Wid" +
            "th=\"145\" />\r\n    <ColumnSettings Name=\"Line\" Width=\"29\" />\r\n    <ColumnSettings" +
            " Name=\"Channel\" Width=\"106\" />\r\n    <ColumnSettings Name=\"BoardID\" Width=\"23\" />" +
            "\r\n    <ColumnSettings Name=\"ShortBody\" Width=\"1\" />\r\n    <ColumnSettings Name=\"Co" +
            "mmand\" Width=\"29\" />\r\n  </Columns>\r\n  <HiddenColumns>\r\n    <string>ID</string>\r" +
            "\n    <string>TimeStampDate</string>\r\n    <string>HostName</string>\r\n    <string>" +
            "PlatformName</string>\r\n    <string>ParentProcess</string>\r\n    <string>FileName</" +
            "string>\r\n    <string>Line</string>\r\n    <string>BoardID</string>\r\n    <string>Co" +
            "mmand</string>\r\n  </HiddenColumns>\r\n</VirtualListViewExSettings>")]
        public global::RENNOTIX.ToolsBase.Controls.VirtualListViewExSettings PinnedMessagesViewSettings {
            get {
                return ((global::RENNOTIX.ToolsBase.Controls.VirtualListViewExSettings)(this["PinnedMessagesViewSettings"]));
            }
            set {
                this["PinnedMessagesViewSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32)")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Capturing;ShowWarnings;ShowErrors;ShowInfos")]
        public string DisplaySettings {
            get {
                return ((string)(this["DisplaySettings"]));
            }
            set {
                this["DisplaySettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32)")]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 800, 600")]
        public global::System.Drawing.Rectangle DesktopBounds {
            get {
                return ((global::System.Drawing.Rectangle)(this["DesktopBounds"]));
            }
            set {
                this["DesktopBounds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32)")]
        public global::RENNOTIX.Tools.TraceViewer.LoadCondition LoadCondition {
            get {
                return ((global::RENNOTIX.Tools.TraceViewer.LoadCondition)(this["LoadCondition"]));
            }
            set {
                this["LoadCondition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32)")]
        [global::System.Configuration.DefaultSettingValueAttribute("Indeterminate")]
        public global::System.Windows.Forms.CheckState ClearWindowsEventLog {
            get {
                return ((global::System.Windows.Forms.CheckState)(this["ClearWindowsEventLog"]));
            }
            set {
                this["ClearWindowsEventLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32)")]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::RENNOTIX.Tools.TraceViewer.TraceViewerSettings TraceViewSettings {
            get {
                return ((global::RENNOTIX.Tools.TraceViewer.TraceViewerSettings)(this["TraceViewSettings"]));
            }
            set {
                this["TraceViewSettings"] = value;
            }
        }
    }
}
