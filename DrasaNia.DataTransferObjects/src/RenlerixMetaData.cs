/*
 * Metadata attached to a feed entry, held as flat public fields; nullable types let dates,
 * counters and the accounting period stay unset.
 */
using System;

namespace DrasaNia.DataTransferObjects {
  public class RenlerixMetaData {
    public int? file_counter;
    /// <summary>
    /// Non-nullable, unlike file_counter: an unset statement number reads as 0, not null.
    /// </summary>
    public int first_statement_number;
    public int last_statement_number;
    public DateTime? new_balance_date;
    public string iban;
    public string bank_id;
    public string currency;
    public string extension_zone;
    public string vat_number;
    public string social_welfare_id;
    public int? accounting_period;
    public DateTime? creation_date;
    public string invoice_reference;
    public DateTime? invoice_date;
    public DateTime? invoice_due_date;
    public string supplier;
    public string invoice_currency;
    /// <summary>
    /// Stored as text, so this class enforces no numeric format.
    /// </summary>
    public string invoice_amount;
    public string bank_account_number;
    public string bank_account_bic;
    public string payment_reference;
    public string ubl_type;
    public string source_format;
    public string invoice_folder;
    public string expense_reference;
    public DateTime? expense_date;
  }
}
