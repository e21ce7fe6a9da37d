/*
 * Shows the account setup form modally for the main form and the new-install flag, then disposes
 * it.
 */
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// Description of Options.
	/// </summary>
	class Options
	{
		public Options (Main inParentForm, bool newInstall)
		{
			Config1Form configAccount = new Config1Form(inParentForm,newInstall);
			configAccount.ShowDialog();
			configAccount.Dispose();
		}
	}
}
