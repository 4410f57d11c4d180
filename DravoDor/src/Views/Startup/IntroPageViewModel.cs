/*
 * Supplies the intro tutorial's fixed list of eight steps as an observable collection that
 * IntroPage shows. Each step has a title, a short instruction and an image file name. The
 * constructor fills a local collection and then assigns it through the AllResult property rather
 * than adding to the backing field directly.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using DravoDor.ViewModels;
using DravoDor.Views.Main;

namespace DravoDor.Views.Startup
{
	public class IntroPageViewModel : BaseViewModel
	{
		#region constructor

		public ObservableCollection<MainTutorial> AllResult
		{
			get { return mAllResult; }
			set
			{

				SetProperty(ref mAllResult, value, "AllResult");

			}

		}
		ObservableCollection<MainTutorial> mAllResult = new ObservableCollection<MainTutorial>();




		/// <summary>
		/// Passes null to the base constructor; this view model only holds data and does no
		/// navigation of its own.
		/// </summary>
		public IntroPageViewModel():base(null)
		{
			// The order of additions is the order in which the tutorial steps are shown.
			ObservableCollection<MainTutorial> m = new ObservableCollection<MainTutorial>();
			m.Add(new MainTutorial { Instruction = "Penang Bike Share", InstructionTitle = "ElneTor", ImageURL = "Tutorial1.png"});
			m.Add(new MainTutorial { Instruction = "Simple, Fast and Easy", InstructionTitle = "Signup", ImageURL = "Tutorial2.PNG" });
			m.Add(new MainTutorial { Instruction = "Pick a package that best suit you", InstructionTitle = "Select Package", ImageURL = "Tutorial3.PNG" });
			m.Add(new MainTutorial { Instruction = "We accept major credit / debit card", InstructionTitle = "Payment", ImageURL = "Tutorial4.PNG" });
			m.Add(new MainTutorial { Instruction = "Scan QR Code to release bike", InstructionTitle = "Scan", ImageURL = "Tutorial5.PNG" });
			m.Add(new MainTutorial { Instruction = "Penang Bike Share", InstructionTitle = "Safely Return", ImageURL = "Tutorial6.PNG" });
			m.Add(new MainTutorial { Instruction = "1 email account is eligible to take 1 bike only.", InstructionTitle = "1 Bike = 1 Account", ImageURL = "Tutorial7.PNG" });
			m.Add(new MainTutorial { Instruction = "This app require activce internet connection to use it", InstructionTitle = "Mobile Data / Wifi", ImageURL = "Tutorial8.PNG" });
		
			AllResult = null;
			AllResult = m;



		}
		#endregion
	}
}
