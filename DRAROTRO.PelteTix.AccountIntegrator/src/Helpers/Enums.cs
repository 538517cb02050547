namespace DRAROTRO.PelteTix.AccountIntegrator.Helpers
{
    internal static class Enums
    {
        public enum LinhaProdutos
        {
            /// <summary>
            /// Linha de Empresarial do Software Base, SA
            /// </summary>
            lpEmpresarial,
            /// <summary>
            /// Linha de Profissional do Software Base, SA
            /// </summary>
            lpProfissional,
            /// <summary>
            /// Linha de Starter do Software Base, SA
            /// </summary>
            lpStarter,
            /// <summary>
            /// Linha de Easy do Software Base, SA
            /// </summary>
            lpEasy,
            /// <summary>
            /// Linha de Express do Software Base, SA
            /// </summary>
            lpExpress,
            /// <summary>
            /// Linha de Profissional:Setor Público do Software Base, SA
            /// </summary>
            lpPublic
        }

        /// <summary>
        /// Maps a product line to the integer platform type; every line except lpPublic uses its
        /// own enum position, so reordering the members changes these values.
        /// </summary>
        public static int ToIntPlatFormType(this LinhaProdutos linha)
        {
            if (linha == LinhaProdutos.lpPublic)
            {
                // The public-sector line shares platform type 0 with lpEmpresarial, so the two
                // cannot be told apart from the returned number alone.
                return 0;
            }

            return (int)linha;
        }
    }
}
