using System.Windows.Forms;

namespace Drarotro.Pages
{
    /// <summary>
    /// A page of the wizard.
    /// </summary>
    public class PageBase : UserControl
    {
        protected readonly Context _context;

        public PageBase(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Called each time the page is shown.
        /// </summary>
        public virtual void ShowPage()
        {
        }

        /// <summary>
        /// Called by Next; an exception's message is shown instead of moving on.
        /// </summary>
        public virtual bool CanGoNext()
        {
            return true;
        }

        /// <summary>
        /// Texto a apresentar no topo da página.
        /// </summary>
        public virtual string TopText()
        {
            return string.Empty;
        }
    }
}
