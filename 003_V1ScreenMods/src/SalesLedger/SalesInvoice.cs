/*
 * Declares a sales invoice class with an empty constructor and no state.
 */
namespace V1ScreenMods.SalesLedger
{
    using Sage.Common;
    using Sage.Common.Amendability;

    public class SalesInvoice
	{
		public SalesInvoice()
        {

        }
	}
}
