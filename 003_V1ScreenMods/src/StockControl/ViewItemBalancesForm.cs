/*
 * Constructing this class with an amendable form shows one fixed message box and does nothing
 * else.
 */
using Sage.Common.Amendability;
using System.Windows.Forms;
using V1ScreenMods.Common;

namespace V1ScreenMods.StockControl
{
    public class ViewItemBalancesForm
    {
        public ViewItemBalancesForm(AmendableForm form)
        {
            MessageBox.Show("Hello");
        }
    }
}
