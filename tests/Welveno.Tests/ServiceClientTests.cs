/*
 * Checks that calls to the fax service return data that converts to typed values, and that the
 * outbox's column sorter compares each column by its kind of content. The service tests use the
 * shared `EvbeBexClient.Instance`. The sorter tests build two rows and compare them through a
 * fresh sorter for each case.
 */
using System;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Datatypes;
using Welveno.Dialogs;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class ServiceClientTests
    {
        public ServiceClientTests(ProgramFixture program)
        {
        }

        [Fact]
        public void CallReachesTheServiceAndComesBackTyped()
        {
            XmlRpcStruct[] countries = EvbeBexClient.Instance.getSupportedCountryList();

            // If no entry has the ISO code "GB", `Array.Find` returns null and the next line
            // throws instead of failing an assertion.
            SupportedCountry uk = Array.Find(Array.ConvertAll(countries, c => new SupportedCountry(c)), c => c.ISOCode == "GB");
            Assert.Equal("United Kingdom", uk.Country);
            Assert.Equal(44, uk.CountryCode);
            // A user the service rejects comes back with Status 0. The other files treat Status 1
            // as a valid login.
            Assert.Equal(0, Convert.ToInt32(EvbeBexClient.Instance.validateUser("nobody", "wrong")["Status"]));
        }

        /// <summary>
        /// Returns the sorter's result for two rows built from the given cell texts, sorted on one
        /// column in one direction.
        /// </summary>
        private static int compare(int column, SortOrder order, string[] x, string[] y)
        {
            ListViewColumnSorter sorter = new ListViewColumnSorter();
            sorter.SortColumn = column;
            sorter.Order = order;
            return sorter.Compare(new ListViewItem(x), new ListViewItem(y));
        }

        [Fact]
        public void OutboxSortsJobIdsAsNumbersAndDatesAsDates()
        {
            string[] older = {"9", "2026-02-01", "+44 1", "Bob", "B"};
            string[] newer = {"10", "2026-11-30", "+44 2", "ann", "a"};

            // Job ids "9" and "10" compare as strings the other way round ('9' > '1'), so a
            // negative result shows the column is compared as numbers.
            Assert.True(compare(0, SortOrder.Ascending, older, newer) < 0);
            // The earlier date sorts first ascending and last descending, which the next line
            // checks as well.
            Assert.True(compare(1, SortOrder.Ascending, older, newer) < 0);
            Assert.True(compare(1, SortOrder.Descending, older, newer) > 0);
            // An ordinal compare puts "Bob" before "ann" because uppercase 'B' is below lowercase
            // 'a'. A positive result means names compare without regard to case.
            Assert.True(compare(3, SortOrder.Ascending, older, newer) > 0);
        }
    }
}
