namespace Drarotro.Helpers
{
    public static class Enums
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
        /// Maps a product line to the integer platform type: its own enum position, except
        /// lpPublic, which shares platform type 0 with lpEmpresarial.
        /// </summary>
        public static int ToIntPlatFormType(LinhaProdutos linha)
        {
            if (linha == LinhaProdutos.lpPublic)
            {
                return 0;
            }

            return (int)linha;
        }
    }
}
