/*
 * Classes that XmlSerializer maps onto a settings document: a Settings root holds a
 * ResourceAnalyzer element, which holds a list of named profiles. Each profile carries repeated
 * IncludePath and ExcludePath elements, each with its path in a value attribute, plus flag
 * attributes.
 */
using System.Xml.Serialization;

namespace RENNOTIX.Apps.ResourceAnalyzer {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Settings {
        
        public SettingsResourceAnalyzer ResourceAnalyzer {
            get;
            set;
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class SettingsResourceAnalyzer {
        
        /// <summary>
        /// Items go inside a Profiles wrapper element, one Profile element each; null items are not
        /// written as nil elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Profile", IsNullable=false)]
        public SettingsResourceAnalyzerProfile[] Profiles {
            get;
            set;
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class SettingsResourceAnalyzerProfile 
    {
        
        /// <summary>
        /// On an array, this writes one IncludePath element per item directly under Profile, with
        /// no wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("IncludePath")]
        public SettingsResourceAnalyzerProfileIncludePath[] IncludePath {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ExcludePath")]
        public SettingsResourceAnalyzerProfileExcludePath[] ExcludePath {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeAllPaths {
            get;
            set;
        }
        
        /// <summary>
        /// XmlSerializer treats a bool named after a property plus "Specified" as its presence
        /// flag: the attribute is written only when this is true, and reading sets it true when the
        /// attribute appears. The other three Specified properties follow the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcludeAllPathsSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeAllEntities {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcludeAllEntitiesSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeAllResources {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcludeAllResourcesSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NonCategorizing {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NonCategorizingSpecified {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class SettingsResourceAnalyzerProfileIncludePath {
        
        /// <summary>
        /// The path is stored as an attribute named "value", not as element text.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get;
            set;
        }
    }


    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsResourceAnalyzerProfileExcludePath {

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value
        {
            get;
            set;
        }
    }
}
