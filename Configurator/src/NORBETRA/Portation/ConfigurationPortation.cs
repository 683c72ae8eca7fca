/*
 * Defines the XML form of a portable configuration: a root with version, hardware version, title,
 * FmType and SpecId, plus a list of id/value items. Each of the five header properties also
 * carries a keyword attribute; the item list carries none.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace NORBETRA.Portation
{
    [XmlRoot]
    public class ConfigurationPortation
    {
        public ConfigurationPortation()
        {
            // Starts with an empty collection, so a newly constructed instance has no null item
            // list.
            ConfigurationPortationItems = new ObservableCollection<ConfigurationPortationItem>();
        }

        [XmlElement]
        [ConfigurationPortation("ConfigurationVersion")]
        public string Version { get; set; }

        [XmlElement]
        [ConfigurationPortation("HwVersion")]
        public string HwVersion { get; set; }

        [XmlElement]
        [ConfigurationPortation("Title")]
        public string Title { get; set; }

        [XmlElement]
        [ConfigurationPortation("FmType")]
        public string FmType { get; set; }

        [XmlElement]
        [ConfigurationPortation("SpecId")]
        public int SpecId { get; set; }

        [XmlElement] 
        public ObservableCollection<ConfigurationPortationItem> ConfigurationPortationItems { get; set; }
    }

    /// <summary>
    /// Can be placed only on properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationPortationAttribute : Attribute
    {
        public string Keyword { get; set; }

        /// <summary>
        /// Leaves Keyword null unless it is set afterwards.
        /// </summary>
        public ConfigurationPortationAttribute()
        {
            
        }

        public ConfigurationPortationAttribute(string keyword)
        {
            Keyword = keyword;
        }
    }

    [XmlRoot]
    public class ConfigurationPortationItem
    {
        /// <summary>
        /// Id and Value are written as XML attributes of each item element, not as child elements.
        /// </summary>
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        /// <summary>
        /// XmlSerializer creates items on deserialization through this parameterless constructor.
        /// </summary>
        private ConfigurationPortationItem()
        {
        }

        public ConfigurationPortationItem(int id, string value)
        {
            Id = id;
            Value = value;
        }
    }
}
