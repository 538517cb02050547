/*
 * Deserialized accounting document of a payment: header fields plus journal lines. Each line
 * carries its amounts and its dimensions as raw JSON, which Engine parses into Dimensions. Lines
 * also derive a debit/credit indicator and a single amount from their two amount fields.
 */
using Newtonsoft.Json;
using System;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities
{
    internal class AccountDocument
    {
        [JsonProperty("fiscalYear")]
        public Int64 FiscalYear { get; set; }
        [JsonProperty("documentDate")]
        public DateTime? DocumentDate { get; set; }
        /// <summary>
        /// Not nullable, so a reply without postingDate leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("postingDate")]
        public DateTime PostingDate { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }
        [JsonProperty("journalType")]
        public String journalType { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
        [JsonProperty("mainParty")]
        public string MainParty { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }
        [JsonProperty("remarks")]
        public string Remarks { get; set; }

        [JsonProperty("journalLines")]
        public JournalLine[] JournalLines { get; set; } = new JournalLine[0];

        /// <summary>
        /// A null Note counts as empty text, giving "/2024" for fiscal year 2024.
        /// </summary>
        public override string ToString()
        {
            return Note + "/" + FiscalYear.ToString();
        }
    }

    public class Dimension
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("keyDescription")]
        public string KeyDescription { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class JournalLine
    {
        [JsonProperty("gLAccount")]
        public string GLAccount { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("paymentMethod")]
        public string PaymentMethod { get; set; }
        [JsonProperty("dueDate")]
        public DateTimeOffset? DueDate { get; set; }
        [JsonProperty("party")]
        public string Party { get; set; }
        [JsonProperty("iban")]
        public string Iban { get; set; }
        [JsonProperty("paymentReference")]
        public string PaymentReference { get; set; }
        [JsonProperty("sourceLineId")]
        public Guid? SourceLineId { get; set; }
        [JsonProperty("swift")]
        public string Swift { get; set; }
        [JsonProperty("debitAmount")]
        public decimal DebitAmount { get; set; }
        [JsonProperty("creditAmount")]
        public decimal CreditAmount { get; set; }
        /// <summary>
        /// Raw JSON array of dimensions; Engine.FillDimensions parses it into Dimensions.
        /// </summary>
        [JsonProperty("dimensionSetJson")]
        public string dimensionSetJson { get; set; }
        /// <summary>
        /// Has no JsonProperty; Engine fills it after download from dimensionSetJson.
        /// </summary>
        public Dimension[] Dimensions { get; set; }

        /// <summary>
        /// "D" whenever CreditAmount is zero, otherwise "C": credit 0 with debit 50 gives "D";
        /// debit 50 with credit 20 gives "C"; both zero gives "D".
        /// </summary>
        public string Natureza
        {
            get
            {
                if (CreditAmount == 0)
                    return "D";
                return "C";
            }
        }
        /// <summary>
        /// Pairs with Natureza: the credit amount when it is nonzero, else the debit amount; debit
        /// 50 with credit 20 gives 20.
        /// </summary>
        public decimal Valor
        {
            get
            {
                if (CreditAmount == 0)
                {
                    return DebitAmount;
                }
                return CreditAmount;
            }
        }

    }
}
