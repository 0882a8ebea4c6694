/*
 * Checks the names, folders and file lists that ToModel gives for one feed entry of each document
 * model. Each test maps a one-entry feed for a fixed client and index, then compares the result
 * with worked values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrasaNia.DataTransferObjects;
using DrasaNia.Facade.Utils;
using DrasaNia.Models;
using Xunit;

namespace DrasaNia.Tests
{
    public class DtoToModelTests
    {
        /// <summary>
        /// Every expected name ends with this index, after a dot for coda and after a hyphen
        /// otherwise.
        /// </summary>
        static readonly Guid Index = new Guid("e1000000-0000-0000-0000-000000000001");
        /// <summary>
        /// ClientCode opens every expected folder and StoredTargetRoot becomes RootDirectory; with
        /// no fiduciary, nothing falls back.
        /// </summary>
        static readonly DalriliaAccount Client = new DalriliaAccount { IsClient = true, ClientCode = "JANS01", FeedId = 101, StoredTargetRoot = "root" };

        /// <summary>
        /// xUnit makes a new instance per test, so this runs before each test. Formats is static,
        /// so it is shared with any other code that reads it, and the expected file lists follow
        /// it.
        /// </summary>
        public DtoToModelTests()
        {
            PodClient.Formats = new Dictionary<string, List<string>>
            {
                ["coda"] = new List<string> { "cod", "xml", "pdf" },
                ["soda"] = new List<string> { "xml", "pdf" },
                ["purchase_invoice"] = new List<string> { "xml", "pdf" },
                ["sales_invoice"] = new List<string> { "xml", "pdf" },
                ["expense"] = new List<string> { "pdf" },
            };
        }

        /// <summary>
        /// Single fails the test unless exactly one document comes back.
        /// </summary>
        static Document Map(string model, RenlerixMetaData meta, string feedType = "download")
        {
            var feed = new RenlerixFeed { type = feedType, feed_entries = new List<RenlerixFeedEntry> { new RenlerixFeedEntry { feed_index = Index, document_model = model, metadata = meta } } };
            return feed.ToModel(Client).Single();
        }

        /// <summary>
        /// Joins each file's folder with its format. An empty folder leaves the bare format, as in
        /// "cod".
        /// </summary>
        static string Files(Document document) => string.Join(" ", document.DocumentFiles.Select(f => Path.Combine(f.RelativeDirectory, f.Format)));

        /// <summary>
        /// Statements 7 to 9 give 2024.007.009, both numbers padded to three digits, with one
        /// number when they are equal. The 2024-03-05 balance date gives 2024 and 240305. EUR with
        /// no zone leaves the IBAN bare; otherwise the currency and zone follow, kept as given in
        /// the name and upper-cased in the folder.
        /// </summary>
        [Theory]
        [InlineData(7, 7, "EUR", null, "2024.007.BE68539007547034.240305", "BE68539007547034")]
        [InlineData(7, 9, "EUR", null, "2024.007.009.BE68539007547034.240305", "BE68539007547034")]
        [InlineData(7, 7, "USD", null, "2024.007.BE68539007547034-USD.240305", "BE68539007547034-USD")]
        [InlineData(7, 7, "EUR", "002", "2024.007.BE68539007547034-EUR-002.240305", "BE68539007547034-EUR-002")]
        [InlineData(7, 9, "usd", "a1", "2024.007.009.BE68539007547034-usd-a1.240305", "BE68539007547034-USD-A1")]
        public void CodaNameAndFolderCarryStatementsAccountAndDate(int first, int last, string currency, string zone, string name, string folder)
        {
            var document = Map("coda", new RenlerixMetaData { first_statement_number = first, last_statement_number = last, new_balance_date = new DateTime(2024, 3, 5), iban = "BE68539007547034", currency = currency, extension_zone = zone });

            Assert.Equal($"{name}.{Index}", document.DocumentName);
            Assert.Equal(Path.Combine("JANS01", "2024", folder), document.RelativeDirectory);
            Assert.Equal("root", document.RootDirectory);
            // The cod file sits in the document's folder, the xml under codaplus and the pdf under
            // pdf.
            Assert.Equal($"cod {Path.Combine("codaplus", "xml")} {Path.Combine("pdf", "pdf")}", Files(document));
        }

        [Fact]
        public void SodaNameAndFolder()
        {
            // Counter 3 is padded to four digits, and creation date 2024-04-02 is written as
            // 20240402; the folder names the social welfare id.
            var document = Map("soda", new RenlerixMetaData { file_counter = 3, social_welfare_id = "SW123", vat_number = "BE0123456789", accounting_period = 202403, creation_date = new DateTime(2024, 4, 2) });

            Assert.Equal($"0003-soda-SW123-BE0123456789-202403-20240402-{Index}", document.DocumentName);
            Assert.Equal(Path.Combine("JANS01", "2024", "Soda_from_SW123"), document.RelativeDirectory);
        }

        /// <summary>
        /// Counter 11 becomes eight digits, and "Acme Supplies Europe" is lower-cased, hyphenated
        /// and cut to 15 characters. A pdf source keeps only the pdf, in the document's folder; an
        /// xml source puts the xml there and the pdf under pdf.
        /// </summary>
        [Theory]
        [InlineData("invoice", "pdf", "Invoices-IN-01", "pdf")]
        [InlineData("credit-note", "xml", "Credit-notes-IN-01", "xml pdf/pdf")]
        public void PurchaseInvoiceFolderFollowsUblTypeAndPdfSourceGetsNoXml(string ublType, string source, string folder, string files)
        {
            var document = Map("purchase_invoice", new RenlerixMetaData { file_counter = 11, invoice_date = new DateTime(2024, 2, 20), supplier = "Acme Supplies Europe", ubl_type = ublType, source_format = source });

            Assert.Equal($"2024-00000011-acme-supplies-e-{Index}", document.DocumentName);
            Assert.Equal(Path.Combine("JANS01", "2024", folder), document.RelativeDirectory);
            Assert.Equal(files.Replace('/', Path.DirectorySeparatorChar), Files(document));
        }

        [Theory]
        [InlineData("invoice", null, "Invoices-OUT-01")]
        [InlineData("invoice", "Web Shop", "Invoices-OUT-01-web-shop")]
        [InlineData("credit-note", null, "Credit-notes-OUT-01")]
        [InlineData("credit-note", "Web Shop", "Credit-notes-OUT-01-web-shop")]
        public void SalesInvoiceFolderFollowsUblTypeAndInvoiceFolder(string ublType, string invoiceFolder, string folder)
        {
            // Here counter 21 takes nine digits, and "INV 2024/021" becomes inv-2024021, with the
            // space turned into a hyphen and the slash dropped. invoice_folder adds its slug to
            // the folder; null adds nothing.
            var document = Map("sales_invoice", new RenlerixMetaData { file_counter = 21, invoice_date = new DateTime(2024, 6, 30), invoice_reference = "INV 2024/021", ubl_type = ublType, invoice_folder = invoiceFolder });

            Assert.Equal($"2024-000000021-inv-2024021-{Index}", document.DocumentName);
            Assert.Equal(Path.Combine("JANS01", "2024", folder), document.RelativeDirectory);
        }

        [Fact]
        public void ExpenseNameAndFolder()
        {
            var document = Map("expense", new RenlerixMetaData { file_counter = 5, expense_date = new DateTime(2024, 1, 15), supplier = "Taxi Brussels" });

            Assert.Equal($"2024-00000005-taxi-brussels-{Index}", document.DocumentName);
            Assert.Equal(Path.Combine("JANS01", "2024", "Expenses-01"), document.RelativeDirectory);
            Assert.Equal(Path.Combine("pdf", "pdf"), Files(document));
        }

        [Fact]
        public void RedownloadFeedMarksTheNameAsDuplicate()
        {
            // Uses the same metadata as ExpenseNameAndFolder; only the .duplicate after the index
            // and the FeedType differ.
            var document = Map("expense", new RenlerixMetaData { file_counter = 5, expense_date = new DateTime(2024, 1, 15), supplier = "Taxi Brussels" }, "redownload");

            Assert.Equal($"2024-00000005-taxi-brussels-{Index}.duplicate", document.DocumentName);
            Assert.Equal("redownload", document.FeedType);
        }
    }
}
