using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class ExternalStatisticsTests
    {
        // The SMX import asks whether a shooter's external results count in the overall
        // statistics only while no choice is stored, so "not asked yet" must survive a save apart
        // from a stored "no".
        [Fact]
        public void ExternalStatisticsChoiceKeepsNotAskedApartFromNo()
        {
            Assert.Null(RoundTrip(new MemberRecord()).ExternalResultsInOverallStatistics);
            Assert.Equal(false, RoundTrip(new MemberRecord { ExternalResultsInOverallStatistics = false }).ExternalResultsInOverallStatistics);
            Assert.Equal(true, RoundTrip(new MemberRecord { ExternalResultsInOverallStatistics = true }).ExternalResultsInOverallStatistics);
        }

        static MemberRecord RoundTrip(MemberRecord member)
        {
            var serializer = new XmlSerializer(typeof(MemberRecord));
            var writer = new StringWriter();
            serializer.Serialize(writer, member);
            return (MemberRecord)serializer.Deserialize(new StringReader(writer.ToString()));
        }
    }
}
