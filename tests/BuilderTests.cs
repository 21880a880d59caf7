/*
 * Runs each builder against the local services server from ServicesFixture: a test makes a builder
 * by type name, calls Build on blocks of key/value pairs, and checks the results or what reached
 * the server's uploads folder. The expected offer ids, document ids and supply verdicts come from
 * the JSON data the server answers from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HP.SSF.Common;
using ICSharpCode.SharpZipLib.Zip;
using VellaTia.Builders.ServiceClient;
using VellaTia.Common;
using Xunit;

namespace VellaTia.Builders.Tests
{
    public class BuilderTests : IClassFixture<ServicesFixture>
    {
        readonly ServicesFixture _services;

        /// <summary>
        /// Sets no language or country code; its QueryString adds productSeries, lc and cc pairs
        /// that the Sfs expectations rely on.
        /// </summary>
        static readonly ProductInstance M402 = new ProductInstance
        {
            ProductNumber = "C5F94A",
            Client = "SSF",
            QueryString = "productSeries=M402&lc=en&cc=US"
        };

        public BuilderTests(ServicesFixture services)
        {
            _services = services;
        }

        /// <summary>
        /// Pairs alternating arguments: Block("a", "1", "b", "2") gives a to 1 and b to 2. An odd
        /// count throws IndexOutOfRangeException at the last key, and a repeated key throws from
        /// Add.
        /// </summary>
        static Dictionary<string, string> Block(params string[] keysAndValues)
        {
            var block = new Dictionary<string, string>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                block.Add(keysAndValues[i], keysAndValues[i + 1]);
            return block;
        }

        [Fact]
        public void Factory_CreatesEachBuilderByTypeName_AndRefusesAnUnknownName()
        {
            // Also requires a new instance for each Create call and an exception for a name that
            // resolves to no type.
            var factory = new BuilderFactory<string>();
            Assert.IsType<CQSBuilder>(factory.Create("VellaTia.Builders.CQSBuilder"));
            Assert.IsType<SfsBuilder>(factory.Create("VellaTia.Builders.SfsBuilder"));
            Assert.IsType<OcvBuilder>(factory.Create("VellaTia.Builders.OcvBuilder"));
            Assert.IsType<CompressorBuilder>(factory.Create("VellaTia.Builders.CompressorBuilder"));
            Assert.NotSame(factory.Create("VellaTia.Builders.SfsBuilder"), factory.Create("VellaTia.Builders.SfsBuilder"));
            Assert.ThrowsAny<Exception>(() => factory.Create("VellaTia.Builders.NoSuchBuilder"));
        }

        [Fact]
        public void ParseDataJoin_KeepsTheFirstBlocksBeforeTheSecond()
        {
            // Blocks [a] joined with [b], [c] must give first keys a, b, c.
            var joined = ParseData<string>.Join(ServicesFixture.Blocks(Block("a", "1")), ServicesFixture.Blocks(Block("b", "2"), Block("c", "3")));
            Assert.Equal(new[] { "a", "b", "c" }, joined.Values.Select(block => block[0].Key));
        }

        [Fact]
        public void Cqs_YieldsTheOffersOfEachBlock_FallingBackToEnUs()
        {
            // One result per block, in block order: 10.0004 gives offer 1001 and 50.2 gives 1003,
            // with the product's language and country left null.
            var results = _services.Create("CQSBuilder", M402)
                .Build(ServicesFixture.Blocks(Block("errorCode", "10.0004"), Block("errorCode", "50.2")))
                .Cast<IEnumerable<CQSResult>>().ToList();

            Assert.Equal(2, results.Count);
            Assert.Equal(new[] { 1001 }, results[0].Select(offer => offer.offerIdField));
            Assert.Equal(new[] { 1003 }, results[1].Select(offer => offer.offerIdField));
        }

        [Fact]
        public void Cqs_SendsTheProductsLanguage_AndItsCountryInUpperCase()
        {
            // Both codes are lower case; the server's CQS handler compares each offer attribute to
            // the query value with ==, so the case the builder sends decides whether offer 1002
            // comes back.
            var french = new ProductInstance { LanguageCode = "fr", CountryCode = "fr", Client = "SSF" };
            var results = _services.Create("CQSBuilder", french)
                .Build(ServicesFixture.Blocks(Block("errorCode", "10.0004"))).Cast<IEnumerable<CQSResult>>().Single();

            Assert.Equal(new[] { 1002 }, results.Select(offer => offer.offerIdField));
        }

        [Fact]
        public void Sfs_QueriesEachSignatureOnce_WithTheProductsMissingPairs()
        {
            var builder = _services.Create("SfsBuilder", M402);
            var first = builder.Build(ServicesFixture.Blocks(Block("errorCode", "10.0004"))).Cast<SolutionDocument>();
            // c03 matches only through the product's productSeries pair; c04 is in French
            Assert.Equal(new[] { "c01", "c03" }, first.Select(document => document.Id));

            var second = builder.Build(ServicesFixture.Blocks(Block("errorCode", "50.2"), Block("errorCode", "10.0004"))).Cast<SolutionDocument>();
            // The same builder runs again: c01 and c03 must come before c02 although the 50.2
            // block is first, and no document may repeat.
            Assert.Equal(new[] { "c01", "c03", "c02" }, second.Select(document => document.Id));
        }

        [Fact]
        public void Sfs_CapsTheSignaturesAtMaxRecordCount()
        {
            // A cap of 1 leaves only the first block's signature, 50.2, so c02 comes back and the
            // 10.0004 documents don't.
            var documents = _services.Create("SfsBuilder", M402, 1)
                .Build(ServicesFixture.Blocks(Block("errorCode", "50.2"), Block("errorCode", "10.0004"))).Cast<SolutionDocument>();

            Assert.Equal(new[] { "c02" }, documents.Select(document => document.Id));
        }

        [Fact]
        public void Ocv_PostsTheXmlPairs_AndReturnsTheirSupplies()
        {
            var product = new ProductInstance { LanguageCode = "en", CountryCode = "us", Client = "SSF" };
            // Only the two keys ending in .xml, in either case, are expected as results. The dd:
            // prefix does no harm because the server matches elements by local name.
            var block = Block(
                "serialNumber", "PHBBN12345",
                "consumables.xml", "<c xmlns:dd=\"urn:dd\"><i><dd:MarkerColor>Black</dd:MarkerColor><dd:ConsumableUniqueID>CUID-0001</dd:ConsumableUniqueID></i>"
                    + "<i><dd:MarkerColor>Cyan</dd:MarkerColor><dd:ConsumableUniqueID>CUID-7777</dd:ConsumableUniqueID></i></c>",
                "magenta.XML", "<c><i><MarkerColor>Magenta</MarkerColor><ConsumableUniqueID>CUID-0002</ConsumableUniqueID></i></c>");

            // One block gives one result, which is itself the list of per-file checks.
            var results = (List<OcvResult>)_services.Create("OcvBuilder", product).Build(ServicesFixture.Blocks(block)).Single();

            Assert.Equal(new[] { "consumables.xml", "magenta.XML" }, results.Select(result => result.Key));
            var supplies = results[0].Value.Supplies;
            Assert.Equal("CUID-0001", supplies.Black.SupplyUniqueId);
            Assert.Equal("Genuine", supplies.Black.Result);
            // The server copies Accept-Language into Description, so this checks that language en
            // and country us are sent as en-us-US.
            Assert.Contains("en-us-US", supplies.Black.Description);
            Assert.Equal("Unknown", supplies.Cyan.Result);
            Assert.Equal("Genuine", results[1].Value.Supplies.Magenta.Result);
        }

        [Fact]
        public void Compressor_UploadsTheXmlPairsAsOneZip_AndCleansUpOnlyItsOwnFiles()
        {
            var temp = Path.GetTempPath();
            var before = Directory.GetDirectories(temp);
            // New temp folders with GUID names; all of them must be gone once the builder is done.
            Func<string[]> ownFolders = () => Directory.GetDirectories(temp).Except(before)
                .Where(folder => Guid.TryParse(Path.GetFileName(folder), out _)).ToArray();
            // The ../../outside.xml pair must neither enter the zip nor create outside.xml in
            // temp.
            var block = Block(
                "productNumber", "C5F94A",
                "serialNumber", "PHBBN12345",
                "status.xml", "<status>ready</status>",
                "../../outside.xml", "<outside/>");

            Assert.Empty(_services.Create("CompressorBuilder", M402).Build(ServicesFixture.Blocks(block)));

            string[] uploads = { };
            // Polls every 100 ms, up to 200 times or about 20 seconds, until an upload exists and
            // no GUID folder or C5F94A_*.zip is left in temp, since the upload and cleanup may
            // finish after Build returns.
            for (int wait = 0; wait < 200 && (uploads.Length == 0 || ownFolders().Any() || Directory.GetFiles(temp, "C5F94A_*.zip").Any()); wait++)
            {
                Thread.Sleep(100);
                uploads = Directory.GetFiles(_services.Services.UploadPath);
            }

            var upload = Assert.Single(uploads);
            // The name must start with the block's productNumber and serialNumber, each followed
            // by an underscore.
            Assert.StartsWith("C5F94A_PHBBN12345_", Path.GetFileName(upload));
            using (var zip = new ZipFile(upload))
            {
                Assert.Equal(new[] { "status.xml" }, zip.Cast<ZipEntry>().Select(entry => entry.Name));
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("status.xml"))))
                    Assert.Equal("<status>ready</status>", reader.ReadToEnd());
            }
            Assert.False(File.Exists(Path.Combine(temp, "outside.xml")));
            Assert.Empty(ownFolders());
            Assert.Empty(Directory.GetFiles(temp, "C5F94A_*.zip"));
            Assert.True(Directory.Exists(temp));
        }

        [Fact]
        public void DebugLog_WritesTheExtraMessagesOnlyWhenIsDebug()
        {
            var error = Console.Error;
            var log = new StringWriter();
            // DebugLog writes to standard error, so this captures its messages; the finally block
            // restores Console.Error and the static IsDebug for later tests.
            Console.SetError(log);
            try
            {
                DebugLog.IsDebug = true;
                // ToList runs through all results while IsDebug is still true.
                _services.Create("SfsBuilder", M402).Build(ServicesFixture.Blocks(Block("errorCode", "50.2"))).ToList();
                DebugLog.IsDebug = false;
                _services.Create("SfsBuilder", M402).Build(ServicesFixture.Blocks(Block("errorCode", "10.0004"))).ToList();
            }
            finally
            {
                DebugLog.IsDebug = false;
                Console.SetError(error);
            }

            // The trailing NewLine requires the logged query string to end at errorCode=50.2.
            Assert.Contains("queryString=errorCode=50.2" + Environment.NewLine, log.ToString());
            Assert.DoesNotContain("queryString=errorCode=10.0004", log.ToString());
            Assert.Contains("Doesn't exist, add it", log.ToString());
        }
    }
}
