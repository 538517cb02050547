using System.Collections.Generic;
using Drarotro.Engines;
using Drarotro.Entities;

namespace Drarotro.Pages
{
    /// <summary>
    /// What the wizard's pages hand on to each other.
    /// </summary>
    public class Context
    {
        public EngineBase Engine { get; set; }

        public Company SelectedCompany { get; set; }

        public bool AtualizaMontantesAbonoFamilia { get; set; }

        /// <summary>
        /// Month in which the pay additions are inserted.
        /// </summary>
        public int Periodo { get; set; }

        public List<Employee> Employees { get; set; }

        public List<Remuneracao> Remuneracoes { get; set; }
    }
}
