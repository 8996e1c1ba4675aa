/*
 * Starts the WPF application by hand: Main creates the App, InitializeComponent sets Window1.xaml
 * as the startup window and loads the app's XAML resource once, then Run starts the message loop.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTools;

namespace UserInterface_Test_WPF
{
	public class App : System.Windows.Application, System.Windows.Markup.IComponentConnector
	{

		#region Fields

		/// <summary>
		/// Set once the XAML has loaded, so repeated InitializeComponent calls skip loading it
		/// again.
		/// </summary>
		bool _contentLoaded;

		#endregion

		#region Methods

		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		public static void Main()
		{
			App app = new App();
			// Must come before Run so StartupUri is set when the first window opens.
			app.InitializeComponent();
			app.Run();
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public void InitializeComponent()
		{
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);	
			if (_contentLoaded)
				return;
			
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/selmeTec;component/app.xaml", System.UriKind.Relative);

            LoadComponent(this, resourceLocater);
		}

        /// <summary>
        /// Connect
        /// </summary>
		[System.Diagnostics.DebuggerNonUserCodeAttribute(), 
        System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			_contentLoaded = true;
		}

		#endregion

	}
}
