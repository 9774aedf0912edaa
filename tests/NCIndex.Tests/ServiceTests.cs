/*
 * Checks that the started service answers DoNothing and that an add request gets the OK table
 * back.
 */
using Xunit;

namespace NCIndex.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        readonly ServiceFixture service;
        public ServiceTests(ServiceFixture service) { this.service = service; }

        [Fact]
        public void StartedServiceAnswersOverNetTcp()
        {
            service.Index.DoNothing();
            Assert.Equal("OK", service.Add("mls\tSTART1\tcity\tStartville").Tables[0].TableName);
        }
    }
}
