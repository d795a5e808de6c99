using System;
using System.Windows.Forms;

namespace AudioCompareMerge
{
	static class Program
	{
		/// <summary>Runs the main form; the arguments are WAV files to open.</summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			MainForm form = new MainForm();
			if (args.Length > 0)
			{
				form.OpenAndReport(args);
			}
			Application.Run(form);
		}
	}
}
