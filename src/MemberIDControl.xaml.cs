/*
 * Shows one exchange's member details: fixed "Mem.ID" and "SEBI Reg" labels next to the exchange
 * name, member ID and registration number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxtaVel.Common;

namespace IxtaVel
{
    public partial class MemberIDControl : UserControl
    {
        /// <summary>
        /// Does not call InitializeComponent, so the XAML content is never loaded.
        /// </summary>
        public MemberIDControl()
        {
            
        }

        public MemberIDControl(String strExch, String strMemID, String strSEBIID)
        {
            try
            {
                InitializeComponent();
                this.tbkMemID.Text     = "Mem.ID: ";
                this.tbkSEBI.Text      = "SEBI Reg: ";
                this.tbkExchange.Text  = strExch;
                this.tbkMemData.Text   = strMemID;
                this.tbkSEBIData.Text = strSEBIID;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MemberIDControl.cs", "MemberIDControl", ex);
            }
        }
    }
}
