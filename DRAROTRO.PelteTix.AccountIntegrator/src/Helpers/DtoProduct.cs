/*
 * Describes one supported product line and version, paired with the engine that handles it.
 */
using DRAROTRO.PelteTix.AccountIntegrator.Engines;

namespace DRAROTRO.PelteTix.AccountIntegrator.Helpers
{
    internal class DtoProduct
    {
        public string Linha { get; set; }

        public int Versao { get; set; }

        public string DescricaoVersao { get; set; }

        public Enums.LinhaProdutos LinhaProduto { get; set; }

        /// <summary>
        /// Engine tied to this product; EngineBase.Initialize keeps a DtoProduct as its Product.
        /// </summary>
        public EngineBase Engine { get; set; }

        public string Location { get; set; }
    }
}
