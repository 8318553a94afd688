/*
 * Holds the module's settings, which XmlSerializer reads from config.xml. Each property maps to an
 * element of the same name, and a missing element leaves false or zero.
 */
using System.Xml.Serialization;

namespace General_s_Body_Guard
{
    public class ConfigParam
    {
        [XmlElement(ElementName = "DebugOutput")]
        public bool DebugOutput { get; set; }

        [XmlElement(ElementName = "NormalTroops")]
        public bool NormalTroops { get; set; }

        [XmlElement(ElementName = "Effect")]
        public bool Effect { get; set; }

        [XmlElement(ElementName = "Cost")]
        public int Cost { get; set; }
    }
}
