namespace DRAROTRO.PelteTix.AccountIntegrator.Engines
{
    /// <summary>
    /// Empresa do ERP de destino. Declared here, so the engines find it before the cloud Company.
    /// </summary>
    internal class Company
    {
        public string Codigo { get; set; }

        public string Descricao { get; set; }

        public string Categoria { get; set; }

        public override string ToString()
        {
            return Codigo + " - " + Descricao;
        }
    }

    /// <summary>
    /// Par código/descrição (diários e documentos de contabilidade).
    /// </summary>
    internal class ParCodigoDescricao
    {
        public string Codigo { get; set; }

        public string Descricao { get; set; }

        public override string ToString()
        {
            return Codigo + " - " + Descricao;
        }
    }

    /// <summary>
    /// Where and how the journal entry is posted: destination company, date, journal, document
    /// type and the dimension keys mapped to analytic accounts, cost centres and functions.
    /// </summary>
    internal class Parameters
    {
        public Company DestCompany { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        public string Diario { get; set; }

        public string TipoDocumento { get; set; }

        public string DimensaoAnalitica { get; set; }

        public string DimensaoCC { get; set; }

        public string DimensaoFuncoes { get; set; }
    }
}
