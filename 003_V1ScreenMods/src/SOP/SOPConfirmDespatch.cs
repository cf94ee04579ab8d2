/*
 * Registers DespatchForm_EndSave on the despatch confirmation form's EndSave event, but only when
 * BarcodingInstalled and the DespatchNote barcode-on-save entry are both exactly "Y". Otherwise
 * the form is left as it is.
 */
using System.Windows.Forms;
using System.Data;  // needed for datarows etc.

using Sage.Common.Messaging;
using Sage.Common.Plugin;
using Sage.Common.Amendability;
using Sage.Common.Controls;

using Sage.ObjectStore.Controls;
using Sage.Accounting.SOP;
using Sage.Accounting.DataAccess;
using Sage.ObjectStore; 

using V1ScreenMods.Common;

namespace V1ScreenMods.SOP
{
    //
    // Gets called when despatch confirmation is clicked
    //
    public partial class SOPConfirmDespatch
    {
        AmendableForm DespatchForm;
        string SavedDespatch;


        public SOPConfirmDespatch(AmendableForm Form)
        {

            DespatchForm = Form;
            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
                if (CommonRoutines.GetIniValue("BarcodeonSave", "DespatchNote", CommonRoutines.GetIniPath()) == "Y")
                {
                    // Subscribed on this form instance, so each opened confirmation form gets its
                    // own handler.
                    DespatchForm.EndSave += new EndSaveHandler(DespatchForm_EndSave);
                }

            return;
        }


    
    }

}
