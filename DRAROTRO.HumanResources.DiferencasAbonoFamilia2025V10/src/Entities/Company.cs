namespace Drarotro.Entities
{
    /// <summary>
    /// Empresa do ERP.
    /// </summary>
    public class Company
    {
        public string Codigo { get; set; }

        public string Descricao { get; set; }

        public string Categoria { get; set; }

        /// <summary>
        /// Text form is the code, a dash and the description.
        /// </summary>
        public override string ToString()
        {
            return $"{Codigo} - {Descricao}";
        }
    }
}
