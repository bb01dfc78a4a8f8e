using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

namespace WinDemoProgram.Tests
{
	/// <summary>
	/// Drives Form1 the way a user does: through its named controls, and through its private
	/// handlers where Mono gives no other way in (drag and drop, a status bar panel click).
	/// </summary>
	static class Harness
	{
		// Two paragraphs, bold text, a non-ASCII character and a 1x1 PNG picture.
		public const string Rtf=@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 First \b bold\b0  caf\'e9\par Second line {\pict\pngblip\picw1\pich1 "
			+"89504e470d0a1a0a0000000d4948445200000001000000010802000000907753de0000000c49444154789c63f8cfc0000003010100c9fe92ef0000000049454e44ae426082}\\par}";

		const BindingFlags Private=BindingFlags.NonPublic|BindingFlags.Instance;

		public static string NewFolder()
		{
			string dir=Path.Combine(Path.GetTempPath(),"windemo-"+Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir,"a.rtf"),Rtf);
			File.WriteAllText(Path.Combine(dir,"b.rtf"),Rtf);
			return dir;
		}

		public static Form1 Show(params string[] args)
		{
			Form1 form=new Form1(args);
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Runs the built program in dir with a command line, as a user starts it under Mono, and
		/// returns what it printed once it has closed with exit code 0.
		/// </summary>
		public static string RunProgram(string dir,string args)
		{
			ProcessStartInfo start=new ProcessStartInfo("mono","\""+Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"WinDemoProgram.exe")+"\" "+args);
			start.WorkingDirectory=dir;
			start.UseShellExecute=false;
			start.RedirectStandardOutput=true;
			start.RedirectStandardError=true;
			start.EnvironmentVariables["MONO_IOMAP"]="all";
			using (Process program=Process.Start(start))
			{
				var output=program.StandardOutput.ReadToEndAsync();
				var errors=program.StandardError.ReadToEndAsync();
				Assert.True(program.WaitForExit(60000),"the program did not close");
				Assert.Equal(0,program.ExitCode);
				return output.Result+errors.Result;
			}
		}

		public static T Find<T>(Form form,string name) where T:Control
		{
			return (T)form.Controls.Find(name,true)[0];
		}

		public static object Field(object o,string name)
		{
			return o.GetType().GetField(name,Private).GetValue(o);
		}

		public static object Call(object o,string name,params object[] args)
		{
			return o.GetType().GetMethod(name,Private).Invoke(o,args);
		}

		/// <summary>
		/// Presses a button and pumps messages until a conversion it started has finished, since
		/// the conversion thread reports through Invoke on this thread.
		/// </summary>
		public static void Click(Form1 form,string button)
		{
			Find<Button>(form,button).PerformClick();
			Thread conversion=(Thread)Field(form,"newThread");
			while (conversion!=null && conversion.IsAlive)
			{
				Application.DoEvents();
			}
			Application.DoEvents();
		}

		/// <summary>
		/// While the returned timer runs, it types name, unless null, into the next file dialog
		/// titled title (Mono's dialog: the second combo box is the file name), presses its button, and
		/// presses OK on any message box the dialog raises.
		/// </summary>
		public static System.Windows.Forms.Timer AnswerFileDialog(string title,string name)
		{
			System.Windows.Forms.Timer timer=new System.Windows.Forms.Timer();
			timer.Interval=200;
			bool answered=false;
			timer.Tick+=(o,e)=>
			{
				foreach (Form dialog in Application.OpenForms.Cast<Form>().ToArray())
				{
					Button[] buttons=dialog.Controls.OfType<Button>().ToArray();
					if (dialog.GetType().Name=="MessageBoxForm")
					{
						Press(buttons.First(b=>b.Text=="OK"));
					}
					else if (dialog.Text==title && !answered)
					{
						answered=true;
						if (name!=null)
						{
							dialog.Controls.OfType<ComboBox>().ElementAt(1).Text=name;
						}
						Press(buttons.First(b=>title.StartsWith(b.Text)));
					}
				}
			};
			timer.Start();
			return timer;
		}

		// Pressed after the tick returns, so the timer keeps ticking in the modal loop it opens.
		static void Press(Button button)
		{
			button.BeginInvoke(new MethodInvoker(button.PerformClick));
		}

		public static string Status(Form1 form)
		{
			return Find<StatusBar>(form,"statusBar1").Panels[0].Text;
		}

		public static string Log(Form1 form)
		{
			return Find<TextBox>((Form)Field(form,"Log"),"textBox1").Text;
		}

		/// <summary>
		/// Converts infile to outfile from the window and returns what was written.
		/// </summary>
		public static string Convert(Form1 form,string infile,string outfile)
		{
			Find<TextBox>(form,"infile").Text=infile;
			Find<TextBox>(form,"outfile").Text=outfile;
			Click(form,"button1");
			Assert.Equal("Done!",Status(form));
			return File.ReadAllText(outfile);
		}
	}
}
