using System;
using System.Globalization;

namespace Drarotro.Entities
{
    /// <summary>
    /// One employee, process number and fiscal month of the analysed period, with the old and
    /// the recalculated family allowance.
    /// </summary>
    public class Employee
    {
        public bool Selected { get; set; }

        public string Funcionario { get; set; }

        public string Nome { get; set; }

        public int NumProc { get; set; }

        public string Periodo { get; set; }

        public int Mes { get; set; }

        public string NomeMes => CultureInfo.GetCultureInfo("pt-PT").DateTimeFormat.GetMonthName(Mes);

        public string Estabelecimento { get; set; }

        public string Categoria { get; set; }

        public string Departamento { get; set; }

        public string TipoPessoal { get; set; }

        public double ValorAnt { get; set; }

        public double ValorNovo { get; set; }

        public double Diferenca => Math.Round(ValorNovo - ValorAnt, 2);
    }
}
