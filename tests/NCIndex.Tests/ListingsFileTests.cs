/*
 * Drops listings files into the service's folder, then waits for their listings to become
 * searchable or for a file with a failing line to be renamed aside.
 */
using System.IO;
using Xunit;

namespace NCIndex.Tests
{
    [Collection("service")]
    public class ListingsFileTests
    {
        readonly ServiceFixture service;
        public ListingsFileTests(ServiceFixture service) { this.service = service; }

        //the file appears whole at the configured path, as a copy from elsewhere does
        static void Drop(string text)
        {
            // Written under another name and then moved, so the service never sees a half-written
            // listings.txt.
            string tmp = Path.Combine(ServiceFixture.Folder, "drop.tmp");
            File.WriteAllText(tmp, text);
            File.Move(tmp, Path.Combine(ServiceFixture.Folder, "listings.txt"));
        }

        [Fact]
        public void EachDroppedFileIsIndexedInTurn()
        {
            Drop("mls\tFILE1\tcity\tFileton\nmls\tFILE2\tcity\tFileton\n");
            ServiceFixture.WaitFor(() => service.Found("fileton") == "FILE1 FILE2");
            Drop("mls\tFILE3\tcity\tFileburg\n");
            ServiceFixture.WaitFor(() => service.Found("fileburg") == "FILE3");
        }

        [Fact]
        public void FileWithAFailingLineIsSetAside()
        {
            // The line gives city twice; the test expects it to fail and the file to reappear
            // under an error name.
            Drop("mls\tBAD1\tcity\tBadtown\tcity\tBadtown\n");
            ServiceFixture.WaitFor(() => Directory.GetFiles(ServiceFixture.Folder, "listings_ongoing_error_*.txt").Length == 1);
        }
    }
}
