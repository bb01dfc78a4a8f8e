/*
 * Tests drive Form1 the way a user does, through the Harness helpers. Window tests build a Form1,
 * set its named controls, press buttons with Click (which waits for the conversion thread), and
 * then read the status bar, the log window and the files written. Command-line tests start the
 * built program under Mono with RunProgram instead. Each test that writes files gets its own temp
 * folder from NewFolder, holding a.rtf and b.rtf. The settings tests use a fresh registry profile
 * or conf file, so they see no values saved by earlier runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using static WinDemoProgram.Tests.Harness;

namespace WinDemoProgram.Tests
{
	/// <summary>
	/// One test for each job the program offers, through its window or its command line.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Passed to most window tests. The restore-defaults test shows that /restoredefaults
		/// overrides a stored profile's values, so each test starts from the same control state.
		/// </summary>
		static readonly string[] Defaults={"/restoredefaults","/nosave","/noshellopen"};

		[Fact]
		public void Start_OpensMainWindowOnHtml5()
		{
			using (Form1 form=Show(Defaults))
			{
				Assert.Equal("RTF-to-HTML DLL .Net - SautinSoft Demo",form.Text);
				Assert.Equal("RTF file path:",Find<Label>(form,"label1").Text);
				// Index 3 of outformat is the default, HTML 5.0; button3 returns to it in the
				// reset test.
				Assert.Equal("to HTML 5.0",Find<ComboBox>(form,"outformat").Text);
				Assert.NotNull(Find<PictureBox>(form,"pictureBox1").Image);
			}
		}

		[Fact]
		public void Convert_ReportsProgressAndWritesHtml()
		{
			string dir=NewFolder();
			using (Form1 form=Show(Defaults))
			{
				// The input path is checked before the output path. With both empty, only the
				// input message shows; once the input is set, the output message shows.
				Click(form,"button1");
				Assert.Equal("Please specify input RTF file path!",Status(form));
				Find<TextBox>(form,"infile").Text=Path.Combine(dir,"a.rtf");
				Click(form,"button1");
				Assert.Equal("Please specify output HTML file path!",Status(form));

				// Convert asserts the "Done!" status before it reads the file. HTML 5 gives the
				// bare doctype, and RTF bold comes out as strong.
				string html=Convert(form,Path.Combine(dir,"a.rtf"),Path.Combine(dir,"a.html"));
				Assert.StartsWith("<!DOCTYPE html>",html);
				Assert.Contains("<strong>bold</strong>",html);
				Assert.Contains("Starting conversion\r\nProcessing a.rtf\r\nDone!",Log(form));
			}
		}

		[Fact]
		public void OutputFormat_ChangesLabelExtensionAndDocument()
		{
			string dir=NewFolder();
			// Indexed like eOutputFormat. Text has no doctype, so its entry is null and the loop
			// below starts at 1.
			string[] marks={null,"HTML 3.2 Final","HTML 4.01","<!DOCTYPE html>","XHTML 1.0"};
			using (Form1 form=Show(Defaults))
			{
				ComboBox outformat=Find<ComboBox>(form,"outformat");
				TextBox outfile=Find<TextBox>(form,"outfile");
				Find<TextBox>(form,"infile").Text=Path.Combine(dir,"a.rtf");
				outfile.Text=Path.Combine(dir,"a.html");

				// Index 0 is plain text. With automatic naming, the label and the output extension
				// switch to txt.
				outformat.SelectedIndex=0;
				Assert.Equal("TXT file path:",Find<Label>(form,"label2").Text);
				Assert.Equal(Path.Combine(dir,"a.txt"),outfile.Text);
				Click(form,"button1");
				// Each paragraph ends in CRLF, é is decoded back to a character, and the picture
				// is dropped because text output gives every picture a null URI.
				Assert.Equal("First bold café\r\nSecond line \r\n",File.ReadAllText(outfile.Text));

				for (int i=1; i<marks.Length; i++)
				{
					// Leaving text for any HTML format renames the output back to .html.
					outformat.SelectedIndex=i;
					Assert.Equal(Path.Combine(dir,"a.html"),outfile.Text);
					Click(form,"button1");
					Assert.Contains(marks[i],File.ReadAllText(outfile.Text));
				}
				// XHTML is well-formed XML in the XHTML namespace.
				XmlDocument doc=new XmlDocument();
				// Without a resolver, Load does not try to fetch the external DTD named in the
				// XHTML doctype. The last loop pass was XHTML, so this is the file being checked.
				doc.XmlResolver=null;
				doc.Load(outfile.Text);
				Assert.Equal("http://www.w3.org/1999/xhtml",doc.DocumentElement.NamespaceURI);

				// With manual naming the output path is left as typed.
				Find<CheckBox>(form,"noautofilename").Checked=true;
				outformat.SelectedIndex=0;
				Assert.Equal(Path.Combine(dir,"a.html"),outfile.Text);
			}
		}

		[Fact]
		public void Options_ChangeWhatIsWritten()
		{
			string dir=NewFolder();
			string rtf=Path.Combine(dir,"a.rtf"), html=Path.Combine(dir,"a.html");
			using (Form1 form=Show(Defaults))
			{
				// With the boxes cleared, paragraphs are joined with br. The picture is saved next
				// to the output, named from the output's base name, an underscore, a counter from
				// 1 and the MIME subtype: for example "a" + "_1" + "png" from image/png.
				string plain=Convert(form,rtf,html);
				Assert.Contains("<html>",plain);
				Assert.Contains("café<br>Second",plain);
				Assert.Contains("src=\"a_1.png\"",plain);
				Assert.True(File.Exists(Path.Combine(dir,"a_1.png")));

				foreach (string box in new[]{"ptags","bodyinner","specialnumeric","imginhtml"})
				{
					Find<CheckBox>(form,box).Checked=true;
				}
				// ptags keeps the p elements. bodyinner leaves out the document wrapper, so
				// RtfPipe's div comes first. specialnumeric writes é (U+00E9) as &#233;. imginhtml
				// keeps RtfPipe's data URI.
				string set=Convert(form,rtf,html);
				Assert.StartsWith("<div",set);
				Assert.Contains("<p style=\"margin:0;\">First",set);
				Assert.Contains("caf&#233;",set);
				Assert.Contains("src=\"data:image/png;base64,",set);

				Find<CheckBox>(form,"noimages").Checked=true;
				// noimages removes the picture even while imginhtml is still checked.
				Assert.DoesNotContain("<img",Convert(form,rtf,html));
			}
		}

		[Fact]
		public void Batch_PairsOutputsSkipsBadInputsAndStopsWhenUnwritable()
		{
			string dir=NewFolder();
			string outdir=Directory.CreateDirectory(Path.Combine(dir,"out")).FullName;
			// notes.txt has a non-RTF extension and non-RTF content, while c.dat has RTF content.
			// Only c.dat is converted, so the format is judged by content.
			File.WriteAllText(Path.Combine(dir,"notes.txt"),"plain text");
			File.WriteAllText(Path.Combine(dir,"c.dat"),Rtf);
			// The unknown code page makes the converter fail inside a batch that is otherwise
			// valid.
			File.WriteAllText(Path.Combine(dir,"bad.rtf"),@"{\rtf1\ansicpg99999 unknown code page}");
			Func<string,string> at=name=>Path.Combine(dir,name);
			using (Form1 form=Show(Defaults))
			{
				// Outputs pair by index, a folder takes the input's name, the rest go to the last
				// output's folder.
				Find<TextBox>(form,"infile").Text=string.Join("|",at("a.rtf"),at("b.rtf"),at("missing.rtf"),at("notes.txt"),at("c.dat"));
				Find<TextBox>(form,"outfile").Text=at("x.html")+"|"+outdir;
				// a.rtf pairs with x.html and b.rtf with the folder, giving out/b.html. c.dat
				// comes after the last output, so it goes to out as c.html. missing.rtf and
				// notes.txt are only logged.
				Click(form,"button1");
				Assert.True(File.Exists(at("x.html")));
				Assert.True(File.Exists(Path.Combine(outdir,"b.html")));
				Assert.True(File.Exists(Path.Combine(outdir,"c.html")));
				Assert.Contains("File missing.rtf doesn't exist!",Log(form));
				Assert.Contains("File notes.txt has unknown format!",Log(form));

				// After a file output, the rest go to that file's folder.
				Find<TextBox>(form,"infile").Text=at("a.rtf")+"|"+at("b.rtf");
				Find<TextBox>(form,"outfile").Text=Path.Combine(outdir,"y.html");
				Click(form,"button1");
				Assert.True(File.Exists(Path.Combine(outdir,"y.html")));
				Assert.True(File.Exists(Path.Combine(outdir,"b.html")));

				// The converter's failure is reported and does not stop the batch.
				Find<TextBox>(form,"infile").Text=at("bad.rtf")+"|"+at("a.rtf");
				Find<TextBox>(form,"outfile").Text=at("bad.html")+"|"+at("z.html");
				// bad.rtf fails and is logged as "Conversion failed.", yet a.rtf still reaches
				// z.html.
				Click(form,"button1");
				Assert.Contains("Conversion failed.",Log(form));
				Assert.True(File.Exists(at("z.html")));

				// An unwritable output ends the whole run.
				string unwritable=Path.Combine(dir,"nodir","u.html");
				Find<TextBox>(form,"infile").Text=at("a.rtf")+"|"+at("b.rtf");
				// The nodir folder does not exist, so writing u.html fails. The status names the
				// path in quotes, and w.html is never written.
				Find<TextBox>(form,"outfile").Text=unwritable+"|"+at("w.html");
				Click(form,"button1");
				Assert.Equal("Unable to write file: \""+unwritable+"\"!",Status(form));
				Assert.False(File.Exists(at("w.html")));

				// An existing output that cannot be opened for writing is not deleted (Mono has
				// already emptied it when it refuses the open).
				File.WriteAllText(at("locked.html"),"kept");
				// FileShare.None makes the program's open for writing fail while this stream is
				// held.
				using (new FileStream(at("locked.html"),FileMode.Open,FileAccess.Read,FileShare.None))
				{
					Find<TextBox>(form,"infile").Text=at("a.rtf");
					Find<TextBox>(form,"outfile").Text=at("locked.html");
					Click(form,"button1");
				}
				Assert.Equal("Unable to write file: \""+at("locked.html")+"\"!",Status(form));
				Assert.True(File.Exists(at("locked.html")));
			}
		}

		[Fact]
		public void CommandLine_BatchConvertsWithSwitchesAndExits()
		{
			string dir=NewFolder();
			// The form is closed on its own thread, so Mono reports no X11 errors on the way out.
			Assert.DoesNotContain("X11 Error",RunProgram(dir,"a.rtf b.rtf /outformat:1 /ptags /noshellopen /batch"));
			foreach (string name in new[]{"a.html","b.html"})
			{
				string html=File.ReadAllText(Path.Combine(dir,name));
				Assert.Contains("HTML 3.2 Final",html);
				Assert.Contains("<p style=",html);
			}
		}

		[Fact]
		public void CommandLine_SetsControlsAndNamesOutputs()
		{
			// The later /outformat:7 leaves index 0 from the earlier switch, /ptags:0 clears the
			// box, and both outputs are named from their inputs with the txt extension.
			using (Form1 form=new Form1(new[]{"/restoredefaults","/nosave","a.rtf","b.rtf","/outformat:0","/outformat:7","/noimages","/ptags:0"}))
			{
				Assert.Equal("a.rtf|b.rtf",Find<TextBox>(form,"infile").Text);
				Assert.Equal("a.txt|b.txt",Find<TextBox>(form,"outfile").Text);
				Assert.Equal(0,Find<ComboBox>(form,"outformat").SelectedIndex);
				Assert.True(Find<CheckBox>(form,"noimages").Checked);
				Assert.False(Find<CheckBox>(form,"ptags").Checked);
			}
			// An explicit /outfile turns on manual naming and is kept.
			using (Form1 form=new Form1(new[]{"/restoredefaults","/nosave","/outfile:x.htm","a.rtf"}))
			{
				Assert.Equal("x.htm",Find<TextBox>(form,"outfile").Text);
				Assert.True(Find<CheckBox>(form,"noautofilename").Checked);
			}
		}

		[Fact]
		public void Settings_RegistryProfileRoundTripAndRestoreDefaults()
		{
			// A random eight-character suffix keeps each run's registry key separate. The finally
			// block removes it, and the false argument lets that pass when the key was never made.
			string profile="test"+Guid.NewGuid().ToString("N").Substring(0,8);
			try
			{
				// Shown without /nosave, so closing the form stores the changed values in the
				// profile.
				Form1 saved=Show("/profile:"+profile,"/restoredefaults");
				Find<ComboBox>(saved,"outformat").SelectedIndex=1;
				Find<CheckBox>(saved,"ptags").Checked=true;
				Find<TextBox>(saved,"infile").Text="q.rtf";
				saved.Close();

				using (Form1 form=new Form1(new[]{"/profile:"+profile,"/nosave"}))
				{
					Assert.Equal(1,Find<ComboBox>(form,"outformat").SelectedIndex);
					Assert.True(Find<CheckBox>(form,"ptags").Checked);
					Assert.Equal("q.rtf",Find<TextBox>(form,"infile").Text);
				}
				using (Form1 form=new Form1(new[]{"/profile:"+profile,"/nosave","/restoredefaults"}))
				{
					Assert.Equal(3,Find<ComboBox>(form,"outformat").SelectedIndex);
					Assert.False(Find<CheckBox>(form,"ptags").Checked);
				}
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\SautinSoft\RTF-to-HTML DLL .Net\Profile_"+profile,false);
			}
		}

		[Fact]
		public void Settings_XmlFileSavedOnCloseAndRestored()
		{
			string dir=NewFolder();
			// Closing after /run saves the profile with no error.
			Assert.DoesNotContain("IOException",RunProgram(dir,"/conffile:conf.xml a.rtf /outformat:4 /bodyinner /noshellopen /run /close"));
			Assert.True(File.Exists(Path.Combine(dir,"a.html")));

			string conf=Path.Combine(dir,"conf.xml");
			XmlDocument doc=new XmlDocument();
			doc.Load(conf);
			// The value is stored under the company and product elements named in this XPath.
			Assert.Equal("4",doc.SelectSingleNode("/config/company[@name='SautinSoft']/product[@name='RTF-to-HTML DLL .Net']/outformat").InnerText);

			using (Form1 form=new Form1(new[]{"/conffile:"+conf,"/nosave"}))
			{
				Assert.Equal(4,Find<ComboBox>(form,"outformat").SelectedIndex);
				Assert.True(Find<CheckBox>(form,"bodyinner").Checked);
				Assert.Equal("a.rtf",Find<TextBox>(form,"infile").Text);
			}
		}

		[Fact]
		public void ResetButtons_ReturnToDefaultsAndToStartState()
		{
			using (Form1 form=Show("/restoredefaults","/nosave","/outformat:1","/ptags"))
			{
				ComboBox outformat=Find<ComboBox>(form,"outformat");
				CheckBox ptags=Find<CheckBox>(form,"ptags");
				outformat.SelectedIndex=4;
				ptags.Checked=false;

				// button4 returns to the state given on the command line, /outformat:1 and /ptags,
				// and not to the defaults.
				Click(form,"button4");
				Assert.Equal(1,outformat.SelectedIndex);
				Assert.True(ptags.Checked);

				// button3 returns to the defaults: HTML 5.0 at index 3, with ptags cleared.
				Click(form,"button3");
				Assert.Equal(3,outformat.SelectedIndex);
				Assert.False(ptags.Checked);
			}
		}

		[Fact]
		public void DetailsButton_ShowsAndHidesOptionGroups()
		{
			using (Form1 form=Show(Defaults))
			{
				Button details=Find<Button>(form,"button2");
				Assert.False(Find<GroupBox>(form,"groupBox1").Visible);
				// 234 is the height with the option groups hidden; showing them makes the window
				// taller.
				Assert.Equal(234,form.Height);

				Click(form,"button2");
				Assert.True(Find<GroupBox>(form,"groupBox1").Visible);
				Assert.True(Find<GroupBox>(form,"groupBox2").Visible);
				Assert.Equal("▲ Hide details",details.Text);
				Assert.True(form.Height>234);

				Click(form,"button2");
				Assert.False(Find<GroupBox>(form,"groupBox2").Visible);
				Assert.Equal("▼ Show details",details.Text);
				Assert.Equal(234,form.Height);
			}
		}

		[Fact]
		public void BrowseButtons_FillInputsAndOutput()
		{
			string dir=NewFolder();
			using (Form1 form=Show(Defaults))
			{
				TextBox infile=Find<TextBox>(form,"infile"), outfile=Find<TextBox>(form,"outfile");
				// The open dialog starts in the input's folder and takes several files.
				infile.Text=Path.Combine(dir,"x.rtf");
				// The quoted names are resolved in dir, the folder of the current input, and each
				// input gets an html output beside it.
				using (AnswerFileDialog("Open","\"a.rtf\" \"b.rtf\""))
				{
					Find<Button>(form,"button5").PerformClick();
				}
				Assert.Equal(Path.Combine(dir,"a.rtf")+"|"+Path.Combine(dir,"b.rtf"),infile.Text);
				Assert.Equal(Path.Combine(dir,"a.html")+"|"+Path.Combine(dir,"b.html"),outfile.Text);

				// The save dialog reads the input as a Windows-style path.
				infile.Text=dir.Replace('/','\\')+"\\a.rtf";
				using (AnswerFileDialog("Save As",Path.Combine(dir,"saved.html")))
				{
					Find<Button>(form,"button6").PerformClick();
				}
				Assert.Equal(Path.Combine(dir,"saved.html"),outfile.Text);

				// Kept as suggested, the name is the input's, in the input's folder; a bare file
				// name works too.
				using (AnswerFileDialog("Save As",null))
				{
					Find<Button>(form,"button6").PerformClick();
				}
				// Backslashes are normalised before comparing, since the suggested path may keep
				// Windows separators.
				Assert.Equal(Path.Combine(dir,"a.html"),outfile.Text.Replace('\\','/'));
				infile.Text="b.rtf";
				using (AnswerFileDialog("Save As",null))
				{
					Find<Button>(form,"button6").PerformClick();
				}
				Assert.Equal("b.html",Path.GetFileName(outfile.Text));
			}
		}

		[Fact]
		public void DragDrop_TakesOnlyRtfFiles()
		{
			using (Form1 form=Show(Defaults))
			{
				// The extension check ignores case, so c.RTF is kept and b.doc is dropped.
				DataObject rtfs=new DataObject(DataFormats.FileDrop,new[]{"a.rtf","b.doc","c.RTF"});
				DragEventArgs enter=new DragEventArgs(rtfs,0,0,0,DragDropEffects.All,DragDropEffects.None);
				Call(form,"Form1_DragEnter",form,enter);
				// Copy is offered because at least one dropped file is RTF.
				Assert.Equal(DragDropEffects.Copy,enter.Effect);
				Call(form,"Form1_DragDrop",form,new DragEventArgs(rtfs,0,0,0,DragDropEffects.All,DragDropEffects.Copy));
				Assert.Equal("a.rtf|c.RTF",Find<TextBox>(form,"infile").Text);
				Assert.Equal("a.html|c.html",Find<TextBox>(form,"outfile").Text);

				DragEventArgs other=new DragEventArgs(new DataObject(DataFormats.FileDrop,new[]{"b.doc"}),0,0,0,DragDropEffects.All,DragDropEffects.Copy);
				Call(form,"Form1_DragEnter",form,other);
				// A drop with no RTF files is refused.
				Assert.Equal(DragDropEffects.None,other.Effect);
			}
		}

		[Fact]
		public void StatusBarClick_OpensLogAgainAfterItIsClosed()
		{
			using (Form1 form=Show(Defaults))
			{
				// With empty fields, this click only logs the missing-input message that is
				// checked below.
				Click(form,"button1");
				Form log=(Form)Field(form,"Log");
				Call(form,"statusBar1_PanelClick",null,null);
				Assert.True(log.Visible);
				log.Close();
				Application.DoEvents();
				Assert.False(log.Visible);

				Call(form,"statusBar1_PanelClick",null,null);
				// The same Form object becomes visible again, so closing the log window does not
				// end it.
				Assert.True(log.Visible);
				Assert.Contains("Please specify input RTF file path!",Log(form));

				// Entries are cut to 75 characters plus "...".
				((Form2)log).AddEntry(new string('x',100));
				// A 100-character entry keeps its first 75 characters, then "..." and CRLF.
				Assert.EndsWith(new string('x',75)+"...\r\n",Log(form));
				// The log's status bar shows the whole last message.
				StatusBarPanel panel=Find<StatusBar>(log,"statusBar1").Panels[0];
				Assert.Equal(StatusBarPanelStyle.Text,panel.Style);
				Assert.Equal(new string('x',100),panel.Text);
			}
		}
	}
}
