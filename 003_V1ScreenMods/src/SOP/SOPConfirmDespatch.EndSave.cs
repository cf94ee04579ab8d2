using Sage.Common.Amendability;
using Sage.Accounting.SOP;

using V1ScreenMods.Common;

namespace V1ScreenMods.SOP
{
    //
    // The other part of SOPConfirmDespatch: what happens once the confirmation is saved
    //
    public partial class SOPConfirmDespatch
    {
        /// <summary>
        /// Prints the barcode request for the despatch note just saved, as the despatch history
        /// screen prints one.
        /// </summary>
        private void DespatchForm_EndSave(bool b)
        {
            SOPDespatchReceipt Receipt = DespatchForm.BoundObjects[0] as SOPDespatchReceipt;
            SavedDespatch = Receipt.DocumentNo;
            CommonRoutines.V1BarcodePrint("Despatch_Notes", SavedDespatch);
        }
    }
}
