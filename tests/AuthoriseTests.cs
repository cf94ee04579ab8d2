/*
 * Runs the authorise program as its own process on a fresh copy of the sample data and checks what
 * it prints. A first run for URN 1001 of CHR001 prints the URN, a repeat run is refused, and each
 * bad argument set gets its own message.
 */
using Xunit;

namespace Tests
{
    public class AuthoriseTests
    {
        const string Exe = "V1Sage200AuthorisePLInvoice.exe";

        [Fact]
        public void AuthorisesTheInvoiceOnceAndSavesIt()
        {
            using (var run = new Run())
            {
                Assert.Equal("1001", run.Exe(Exe, "1 CHR001 1001 user pass").Trim());
                // a second process reads the saved company data: the invoice no longer waits
                Assert.Equal("This Document is not at a Queried state", run.Exe(Exe, "1 CHR001 1001 user pass").Trim());
            }
        }

        [Theory]
        [InlineData("1 CHR001 1001", "Usage: Co SupplierNum URN SageUser SagePassword")]
        [InlineData("9 CHR001 1001 u p", "Did not get access to company with ID 9\nFailed to log on")]
        [InlineData("1 NOSUCH 1001 u p", "SupplierNotFound")]
        [InlineData("1 CHR001 1002 u p", "Did not find Unauthorised URN 1002 for supplier CHR001")]
        [InlineData("1 CHR001 1003 u p", "Did not find the document in Sage")]
        [InlineData("1 \"CHR001 \" 1003 u p", "Did not find the document in Sage")]
        public void ReportsEachCaseItCannotAuthorise(string args, string expected)
        {
            using (var run = new Run())
                Assert.Equal(expected, run.Exe(Exe, args).Trim().Replace("\r\n", "\n"));
        }
    }
}
