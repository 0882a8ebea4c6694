/*
 * Converts transfer objects from the pod service into the app's models. Fiduciaries and pod
 * clients become DalriliaAccount objects carrying their stored target root, and each feed entry
 * becomes a Document with one DocumentFile per allowed format. The pod-client conversion writes
 * the allowed formats into the static PodClient.Formats, which the feed-entry conversion reads, so
 * a pod client must be converted before any feed. Document names and relative directories are
 * built from the entry's metadata according to its document model, with each piece stripped of
 * characters invalid in file names.
 */
using DrasaNia.DataTransferObjects;
using DrasaNia.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrasaNia.Facade.Utils
{
    public static class DtoToModel
    {
        const string CODA = "coda";
        const string SODA = "soda";
        const string PURCHASE_INVOICE = "purchase_invoice";
        const string SALES_INVOICE = "sales_invoice";
        const string EXPENSE = "expense";
        const string UBL_INVOICE_TYPE = "invoice";
        const string UBL_CREDITNOTE_TYPE = "credit-note";

        /// <summary>
        /// A null list yields an empty list. Each account's stored target root comes from the saved
        /// directory map, or is empty when none was saved.
        /// </summary>
        public static List<DalriliaAccount> ToModel(this List<RenlerixFiduciary> fiduciaries)
        {
            var dalriliaAccounts = new List<DalriliaAccount>();
            if (fiduciaries != null) { 
                foreach (var fiduciary in fiduciaries)
                {
                    var dalriliaAccount = new DalriliaAccount()
                    {
                        Guid = fiduciary.id,
                        Name = fiduciary.name,
                        StoredTargetRoot= TargetRootHelper.GetTargetRoot(fiduciary.id)
                    };
                    dalriliaAccounts.Add(dalriliaAccount);
                }
            }
            return dalriliaAccounts;
        }

        /// <summary>
        /// Formats are stored on the PodClient type rather than on the returned instance, so each
        /// call replaces them for all documents built later. The fiduciary is looked up by id in
        /// the given list: no match leaves it null, while two entries with the same Guid make
        /// SingleOrDefault throw.
        /// </summary>
        public static PodClient ToModel(this RenlerixPodClient podClient, List<DalriliaAccount> fiduciaries)
        {
            var result = new PodClient();
            result.PodId = podClient.id;
            result.FetchDelay = podClient.fetch_delay;
            PodClient.Formats = podClient.allowed_formats;
            if (podClient.feed_clients != null)
            {
                foreach (var feedClient in podClient.feed_clients)
                {
                    var client = new DalriliaAccount()
                    {
                        Guid = feedClient.client_id,
                        FeedId = feedClient.id,
                        IsClient = true,
                        Name = feedClient.client_name,
                        ClientCode=feedClient.client_code,
                        TargetRootState = feedClient.target_root_state,
                        Fiduciary= fiduciaries.Where(f=>f.Guid==feedClient.fiduciary_id).SingleOrDefault(),
                        StoredTargetRoot = TargetRootHelper.GetTargetRoot(feedClient.client_id)
                    };
                    result.Clients.Add(client);
                }
            }
            return result;
        }

        public static List<Document> ToModel(this RenlerixFeed renlerixFeed, DalriliaAccount client)
        {
            var model = new List<Document>();
            renlerixFeed.feed_entries.ForEach(t => model.Add(ToModel(t, client, renlerixFeed.type)));
            return model;
        }

        /// <summary>
        /// The feed type is passed down so the name can be marked as a redownload. File directories
        /// are relative to the document's directory, which is in turn relative to the client's
        /// target root.
        /// </summary>
        private static Document ToModel(this RenlerixFeedEntry feedEntry, DalriliaAccount client, string feedType)
        {
            var document = new Document();
            document.Client = client;
            document.FeedId = client.FeedId;
            document.FeedType = feedType;
            document.FeedIndex = feedEntry.feed_index;
            document.DocumentType = feedEntry.document_model;
            document.RootDirectory = client.TargetRoot;
            document.RelativeDirectory = GetDocumentsDirectory(feedEntry, client);
            document.DocumentName = GetDocumentName(feedEntry, feedType);
            document.DocumentFiles = new List<DocumentFile>();
            foreach (var format in PodClient.Formats[feedEntry.document_model])
            {
                // A purchase invoice whose source is a PDF gets no XML file, even when XML is an
                // allowed format.
                if (feedEntry.document_model == PURCHASE_INVOICE && format == "xml" && feedEntry.metadata.source_format == "pdf") continue;
                var documentFile = new DocumentFile();
                documentFile.document = document;
                documentFile.Format = format;
                documentFile.RelativeDirectory = GetFileDirectory(feedEntry, format);
                document.DocumentFiles.Add(documentFile);
            }
            return document;
        }

        /// <summary>
        /// Builds the name from the entry's dates, counters and text fields according to the
        /// document model, always ending with the feed index so that entries with equal metadata
        /// still differ. An unknown model produces an empty name, which stays empty apart from any
        /// redownload suffix.
        /// </summary>
        private static string GetDocumentName(RenlerixFeedEntry feedEntry, string feedType)
        {
            var meta = feedEntry.metadata;
            string documentName = string.Empty;

            switch (feedEntry.document_model)
            {
                case CODA:
                    if (string.IsNullOrEmpty(meta.extension_zone))
                    {
                        // Euro accounts use the bare IBAN and other currencies append the
                        // currency, so one IBAN held in two currencies gets separate names.
                        var iban = meta.currency == "EUR" ? meta.iban : $"{meta.iban}-{meta.currency}";
                        var folder = $"{iban}";
                        // A single statement shows its number once, while a range shows both ends.
                        // Statement numbers are padded to three digits, so statements 7 to 9 give
                        // year.007.009.account.yyMMdd.index.
                        if (meta.first_statement_number == meta.last_statement_number)
                        {
                            documentName = $"{meta.new_balance_date:yyyy}.{meta.first_statement_number:000}.{folder}.{meta.new_balance_date:yyMMdd}.{feedEntry.feed_index}";
                        }
                        else
                        {
                            documentName = $"{meta.new_balance_date:yyyy}.{meta.first_statement_number:000}.{meta.last_statement_number:000}.{folder}.{meta.new_balance_date:yyMMdd}.{feedEntry.feed_index}";//double
                        }
                    }
                    else
                    {
                        var folder = $"{meta.iban}-{meta.currency}-{meta.extension_zone}";
                        if (meta.first_statement_number == meta.last_statement_number)
                        {
                            documentName = $"{meta.new_balance_date:yyyy}.{meta.first_statement_number:000}.{folder}.{meta.new_balance_date:yyMMdd}.{feedEntry.feed_index}";
                        }
                        else
                        {
                            documentName = $"{meta.new_balance_date:yyyy}.{meta.first_statement_number:000}.{meta.last_statement_number:000}.{folder}.{meta.new_balance_date:yyMMdd}.{feedEntry.feed_index}";//double
                        }
                    }
                    break;
                case SODA:
                    documentName = $"{meta.file_counter:0000}-soda-{meta.social_welfare_id}-{meta.vat_number}-{meta.accounting_period}-{meta.creation_date:yyyyMMdd}-{feedEntry.feed_index}";
                    break;
                case PURCHASE_INVOICE:
                    // The counter is zero-padded to eight digits, so 42 becomes 00000042, and the
                    // supplier slug is cut to at most 15 characters.
                    documentName = $"{meta.invoice_date:yyyy}-{meta.file_counter:00000000}-{meta.supplier.ToSlug().Trunc(15)}-{feedEntry.feed_index}";
                    break;
                case SALES_INVOICE:
                    // Sales invoices pad the counter to nine digits and keep the whole slugged
                    // reference.
                    documentName = $"{meta.invoice_date:yyyy}-{meta.file_counter:000000000}-{meta.invoice_reference.ToSlug()}-{feedEntry.feed_index}";
                    break;
                case EXPENSE:
                    documentName = $"{meta.expense_date:yyyy}-{meta.file_counter:00000000}-{meta.supplier.ToSlug().Trunc(15)}-{feedEntry.feed_index}";
                    break;
                default:
                    break;
            }
            documentName = documentName.MakeValidPathName();
            // The suffix is added after sanitizing, so its dot is kept.
            if (feedType == "redownload") documentName = documentName + ".duplicate";
            return documentName;
        }

        /// <summary>
        /// Builds the path as client code, then year, then a folder chosen by document model. For
        /// example, a sales credit note with invoice folder 'Q1 Extra' under client code C01 gives
        /// C01, the year, then Credit-notes-OUT-01-q1-extra.
        /// </summary>
        private static string GetDocumentsDirectory(RenlerixFeedEntry feedEntry, DalriliaAccount client)
        {
            var paths = new List<string>();
            paths.Add(ToPathSegment(client.ClientCode));
            var meta = feedEntry.metadata;
            switch (feedEntry.document_model)
            {
                case CODA:
                    paths.Add(meta.new_balance_date.Value.Year.ToString());
                    if (string.IsNullOrEmpty(meta.extension_zone))
                    {
                        var iban = meta.currency == "EUR" ? meta.iban : $"{meta.iban}-{meta.currency}";
                        paths.Add(ToPathSegment($"{iban}".ToUpper()));
                    }
                    else
                    {
                        paths.Add(ToPathSegment($"{meta.iban}-{meta.currency}-{meta.extension_zone}".ToUpper()));
                    }
                    break;
                case SODA:
                    paths.Add(meta.creation_date.Value.Year.ToString());
                    paths.Add(ToPathSegment($"Soda_from_{meta.social_welfare_id}"));
                    break;
                case PURCHASE_INVOICE:
                    paths.Add(meta.invoice_date.Value.Year.ToString());
                    // Purchase documents whose UBL type is neither invoice nor credit note stay
                    // directly in the year folder.
                    if (meta.ubl_type == UBL_INVOICE_TYPE) paths.Add("Invoices-IN-01");
                    if (meta.ubl_type == UBL_CREDITNOTE_TYPE) paths.Add("Credit-notes-IN-01");
                    break;
                case SALES_INVOICE:
                    paths.Add(meta.invoice_date.Value.Year.ToString());
                    string folder;
                    if (meta.ubl_type == UBL_INVOICE_TYPE)
                    {
                        if (string.IsNullOrEmpty(meta.invoice_folder))
                            folder = "Invoices-OUT-01";
                        else
                            folder = $"Invoices-OUT-01-{meta.invoice_folder.ToSlug()}";
                    }
                    else
                        folder = null;

                    // Sales documents of any other UBL type keep folder null and so get no third
                    // segment.
                    if (meta.ubl_type == UBL_CREDITNOTE_TYPE)
                        folder= string.IsNullOrEmpty(meta.invoice_folder) ? "Credit-notes-OUT-01" : $"Credit-notes-OUT-01-{meta.invoice_folder.ToSlug()}";
                    if (!string.IsNullOrEmpty(folder)) paths.Add(folder);

                    break;
                case EXPENSE:
                    paths.Add(meta.expense_date.Value.Year.ToString());
                    paths.Add("Expenses-01");
                    break;
                default:
                    break;
            }
            return Path.Combine(paths.ToArray());
        }

        private static string ToPathSegment(string text)
        {
            // Trailing dots are removed after the invalid characters, since Windows drops them
            // from folder names.
            return text.MakeValidPathName().TrimEnd('.');
        }

        /// <summary>
        /// Returns the file's subfolder within the document directory: 'pdf' for a PDF rendered
        /// from a non-PDF source, 'codaplus' for the XML of a CODA statement, and otherwise an
        /// empty path, so the file sits beside the document.
        /// </summary>
        private static string GetFileDirectory(RenlerixFeedEntry feedentry, string format)
        {
            var paths = new List<string>();
            if (format == "pdf" && feedentry.metadata.source_format != "pdf") paths.Add("pdf");
            if (feedentry.document_model == CODA && format == "xml") paths.Add("codaplus");
            return Path.Combine(paths.ToArray());
        }
    }
}
