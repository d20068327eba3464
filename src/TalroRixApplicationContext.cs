/*
 * Keeps a static shutdown flag for a diagram and starts its start blocks once. Diagram.Initialize
 * hooks the main form's Closed and Activated events, then binds wires through Wire.Initialize. The
 * first activation triggers the start blocks, and closing the form sets the flag.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace TalroRix
{
	public class TalroRixApplicationContext : ApplicationContext
	{
		public TalroRixApplicationContext(Form mainForm) : 
			base(mainForm)
		{
		}
		/// <summary>
		/// The flag is set before the base call ends the application's message loop.
		/// </summary>
		protected override void OnMainFormClosed(object sender, EventArgs e)
		{
			// Call the shutdown function.
			Diagram.ShouldTerminate(true); // This sets s_bShouldTerminate = true
				
			base.OnMainFormClosed (sender, e);
		}
	}
	
	public class Diagram
	{
		static private bool s_bShouldTerminate = false;
		static private bool s_bNagged = false;
		static public bool ShouldTerminate() { return s_bShouldTerminate; }
		
		static public void ShouldTerminate(bool bShouldTerminate)
		{
			s_bShouldTerminate = bShouldTerminate;
		}

		static public void Exit()
		{
			s_bShouldTerminate = true;
			System.Windows.Forms.Application.Exit(); 							
		}

		static public void OnMainFormClosed(object evtSource, EventArgs evtArgs)
		{
			s_bShouldTerminate = true;
		}

		static public void OnMainFormActivated(object evtSource, EventArgs evtArgs)
		{
			// Activated fires every time the form regains focus; the Started check lets start
			// blocks run only on the first activation.
			if(!Wire.Started())
				Wire.TriggerStartBlocks();
		}

		static public void Initialize(Form mainForm)
		{       		
			// With a null form no events are hooked, so nothing here triggers the start blocks.
			if( mainForm != null  )
			{
				mainForm.Closed += new EventHandler( OnMainFormClosed );
				mainForm.Activated += new EventHandler( OnMainFormActivated );
			}
			
			ShowTrialVersionInfoOnce();			
			Wire.Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		static public void ShowTrialVersionInfo()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		static public void ShowTrialVersionInfoOnce()
		{
		}
	}
}
