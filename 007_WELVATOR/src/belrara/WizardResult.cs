/*
 * Holds a wizard's outcome in public fields, starting not ended, status Ready, functionality
 * Recover, no result string and recovery result zero.
 */
using WELVATOR;

namespace belrara
{
	public class WizardResult
	{
		public bool Ended = false;
		
		public WizardStatus WizardStatus = WizardStatus.Ready;

		public string WizardResultString = null;

		public WizardFuctionality WizardFunctionality = 
			WizardFuctionality.Recover;

		public bool Activation { get;set; }
	
		public bool WizardNeedExec = false;

		public int RecoveryResult = 0;


		public WizardResult()
		{
		}
	}
}
