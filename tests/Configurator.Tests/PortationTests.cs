/*
 * Checks that a ConfigurationPortation keeps its version, title, spec id and items when
 * XmlSerializer writes it to an XML string and reads it back.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NORBETRA.Portation;
using Xunit;

namespace Configurator.Tests
{
    public class PortationTests
    {
        [Fact]
        public void ConfigurationPortationRoundTripsThroughXml()
        {
            var portation = new ConfigurationPortation { Version = "1.2", Title = "Fleet", SpecId = 7 };
            portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem(101, "60"));
            portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem(102, "internet"));
            var serializer = new XmlSerializer(typeof(ConfigurationPortation));
            var writer = new StringWriter();

            serializer.Serialize(writer, portation);
            var read = (ConfigurationPortation)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("1.2", read.Version);
            Assert.Equal("Fleet", read.Title);
            Assert.Equal(7, read.SpecId);
            // Each item is turned into an "Id=Value" string, so one comparison checks both fields
            // and the order of the items.
            Assert.Equal(new[] { "101=60", "102=internet" }, read.ConfigurationPortationItems.Select(x => x.Id + "=" + x.Value));
        }
    }
}
