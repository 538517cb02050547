/*
 * Describes one supported product line and version, with the engine type that serves it.
 */
using System;

namespace Drarotro.Helpers
{
    public class DtoProduct
    {
        public string Linha { get; set; }

        public int Versao { get; set; }

        public string DescricaoVersao { get; set; }

        public Enums.LinhaProdutos LinhaProduto { get; set; }

        public Type Engine { get; set; }
    }
}
