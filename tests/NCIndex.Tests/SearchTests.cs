/*
 * Sends add and search requests through the fixture and checks the mls ids that come back, the
 * narrowing done by filters and paging, the Error table or null given for bad input, and the
 * release of mapped index files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace NCIndex.Tests
{
    [Collection("service")]
    public class SearchTests
    {
        readonly ServiceFixture service;
        public SearchTests(ServiceFixture service) { this.service = service; }

        [Fact]
        public void AddedListingIsFoundByTheNextSearch()
        {
            service.Add("mls\tJOB1\tcity\tQuahog\tdescription\tsunny porch");
            service.Add("mls\tJOB2\tcity\tQuahog\tdescription\tdark cellar");
            Assert.Equal("JOB1", service.Found("porch"));
        }

        //each search maps the index's files; they must be released when it answers
        [Fact]
        public void SearchesReleaseTheIndexFiles()
        {
            service.Add("mls\tREL1\tcity\tReleaseton");
            string index = Path.GetFullPath(Path.Combine(ServiceFixture.Folder, "index"));
            // Counts the lines of the Linux process map that name the index folder, so it only
            // works where /proc exists.
            Func<int> mapped = () => File.ReadAllLines("/proc/self/maps").Count(l => l.Contains(index));
            int before = mapped();
            for (int i = 0; i < 40; i++) Assert.Equal("REL1", service.Found("releaseton"));
            // Forty searches may leave fewer than twenty extra mappings, so one mapping kept per
            // search would fail.
            Assert.True(mapped() < before + 20);
        }

        [Fact]
        public void FiltersNarrowTheSearch()
        {
            service.Add("mls\tRUL1\ttype\tCondo\tprice\t150000\tbeds\t2\tregion_city\t501\tcity\tRulesville\tstate\tAlaska");
            service.Add("mls\tRUL2\ttype\tSingle Family\tprice\t300000\tbeds\t4\tregion_city\t502\tcity\tRulesville\tstate\tTexas");
            service.Add("mls\tRUL3\ttype\tLand\tprice\t50000\tregion_city\t503\tcity\tRulesville\tstate\tAlaska");

            Assert.Equal("RUL1 RUL2 RUL3", service.Found("rulesville"));
            // Residential takes the Condo and the Single Family listing but not the Land one.
            Assert.Equal("RUL1 RUL2", service.Found("rulesville", "listing_type", "Residential"));
            Assert.Equal("RUL1", service.Found("rulesville", "from_price", "100000", "to_price", "200000"));
            Assert.Equal("RUL2", service.Found("rulesville", "from_beds", "3"));
            // regionid joins the region kind and number, so city_502 picks the listing with
            // region_city 502.
            Assert.Equal("RUL2", service.Found("rulesville", "regionid", "city_502"));
            Assert.Equal("RUL2", service.Found("rulesville", "regiontext", "Rulesville, Texas"));
            Assert.Equal("RUL3", service.Found("rulesville", "mls_id", "RUL3"));

            DataTable all = service.Search("rulesville", "1", "25").Tables[0];
            // Page 2 at one row per page holds the second listing of the full first page, and its
            // index is 1, so index counts from 0 across the whole result.
            DataTable second = service.Search("rulesville", "2", "1").Tables[0];
            Assert.Equal(1, second.Rows.Count);
            Assert.Equal("1", second.Rows[0]["index"]);
            Assert.Equal(all.Rows[1]["fields"], second.Rows[0]["fields"]);
        }

        [Fact]
        public void BadRequestsAnswerWithErrorOrNothing()
        {
            DataSet reply = service.Search("anything", "x", "25");
            Assert.Equal("Error", reply.Tables[0].TableName);
            // The reply carries the message that int.Parse gives for the page text x.
            Assert.Equal(Assert.Throws<FormatException>(() => int.Parse("x")).Message, reply.Tables[0].Rows[0][0]);
            // A DataSet with no tables gets null back, not an Error table.
            Assert.Null(service.Index.GetServiceData(new DataSet()));
        }
    }
}
