namespace Drarotro.Entities
{
    /// <summary>
    /// Remuneração sob a qual as diferenças são inseridas.
    /// </summary>
    public class Remuneracao
    {
        public string Codigo { get; set; }

        public string Descricao { get; set; }

        public override string ToString()
        {
            return $"{Codigo} - {Descricao}";
        }
    }
}
