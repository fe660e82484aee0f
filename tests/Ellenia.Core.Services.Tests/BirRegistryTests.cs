/*
 * Starts BirRegistry.Program as a local HTTP listener on the port of the BIR.Address app setting.
 * It then checks that CoreCustomerService.BIRSearchCustomer maps a NIP lookup into a Customer, or
 * gives null. The class fixture creates the listener once for all tests in the class and stops it
 * on Dispose.
 */
using System;
using System.Configuration;
using System.Net;
using Xunit;

namespace Ellenia.Core.Services.Tests
{
    // The GUS BIR stand-in (stubs/BirRegistry) on the port of the BIR.Address setting; its certificate is trusted by .ci/run.
    public class BirRegistryFixture : IDisposable
    {
        /// <summary>
        /// Only the port of the configured address is used. Start returns the running HttpListener,
        /// which is kept so Dispose can stop it.
        /// </summary>
        private readonly HttpListener _server = BirRegistry.Program.Start(new Uri(ConfigurationManager.AppSettings["BIR.Address"]).Port);

        public void Dispose()
        {
            _server.Stop();
        }
    }

    public class BirRegistryTests : IClassFixture<BirRegistryFixture>
    {
        /// <summary>
        /// The first row expects type 1 and no REGON, the second type 2 with a REGON. Both expect
        /// the full report's address parts and phone.
        /// </summary>
        [Theory]
        [InlineData("1234563218", 1, null, "JAN KOWALSKI USŁUGI JUBILERSKIE", "ul. Złota", "12/3", "00-001", "Warszawa", "221234567")]
        [InlineData("7712345673", 2, "234567895", "LOMBARD ZŁOTY SPÓŁKA Z OGRANICZONĄ ODPOWIEDZIALNOŚCIĄ", "ul. Piotrkowska", "100", "90-001", "Łódź", "426543210")]
        public void BIRSearchCustomerFillsCustomerFromFullReport(string nip, int type, string regon, string name, string street, string number, string postCode, string city, string phone)
        {
            var customer = new CoreCustomerService().BIRSearchCustomer(nip);

            Assert.Equal(type, customer.Type);
            Assert.Equal(nip, customer.Nip);
            // The REGON is returned in the Pesel property, so the first row expects null there.
            Assert.Equal(regon, customer.Pesel);
            Assert.Equal(name, customer.Name);
            Assert.Equal(phone, customer.Phone);
            Assert.Equal(new[] { street, number, postCode, city },
                new[] { customer.Address.Street, customer.Address.Number, customer.Address.PostCode, customer.Address.City });
        }

        [Fact]
        public void BIRSearchCustomerGivesNullForUnknownNip()
        {
            // An unknown NIP yields null rather than an exception.
            Assert.Null(new CoreCustomerService().BIRSearchCustomer("1111111111"));
        }
    }
}
