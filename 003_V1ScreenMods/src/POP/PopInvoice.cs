/*
 * Declares an empty internal class that has only a parameterless constructor.
 */
namespace V1ScreenMods.POP
{
    class PopInvoice
    {
        public PopInvoice()
        { }
    }
}
