// Stand-in for the outside RTF-to-HTML converter library that the demo program was built
// against. It holds only the members Form1 calls; the RTF parsing is handed to the RtfPipe
// package, and the settings shape what is written around and out of its HTML.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using RtfPipe;

namespace SautinSoft
{
	public class RtfToHtml
	{
		public enum eOutputFormat { Text, Html_32, Html_401, Html_5_0, Xhtml_10 }
		public enum eHtmlParts { AllHtml, OnlyBody }
		public enum eTags { P, Br }

		public class ImageOptions
		{
			public bool IncludeImageInHtml=true;
			public bool PreserveImages=true;
		}

		public class TagOptions
		{
			public eTags ParagraphTag=eTags.P;
		}

		public eOutputFormat OutputFormat=eOutputFormat.Html_5_0;
		public eHtmlParts HtmlParts=eHtmlParts.AllHtml;
		public bool UseNumericCharacterReference=false;
		public ImageOptions ImageStyle=new ImageOptions();
		public TagOptions TagStyle=new TagOptions();

		// Indexed by eOutputFormat; plain text has none.
		static readonly string[] DocTypes={
			null,
			"<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\">",
			"<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">",
			"<!DOCTYPE html>",
			"<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">"};

		/// <summary>
		/// Returns 0 when the file was converted and written, 1 when it was not.
		/// </summary>
		public int ConvertFile(string inputPath, string outputPath)
		{
			try
			{
				File.WriteAllText(outputPath,Convert(inputPath,outputPath),new UTF8Encoding(false));
				return 0;
			}
			catch (Exception)
			{
				return 1;
			}
		}

		string Convert(string inputPath, string outputPath)
		{
			bool text=OutputFormat==eOutputFormat.Text;
			bool xhtml=OutputFormat==eOutputFormat.Xhtml_10;

			RtfHtmlSettings settings=new RtfHtmlSettings();
			// A picture whose URI is null is left out. By default RtfPipe writes a data: URI.
			if (text || !ImageStyle.PreserveImages)
			{
				settings.ImageUriGetter=picture=>null;
			}
			else if (!ImageStyle.IncludeImageInHtml)
			{
				int pictures=0;
				settings.ImageUriGetter=picture=>
				{
					string name=Path.GetFileNameWithoutExtension(outputPath)+"_"+(++pictures)+"."+picture.MimeType().Substring(6);
					File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(outputPath),name),picture.Bytes);
					return Uri.EscapeDataString(name);
				};
			}

			string body;
			using (Stream input=File.OpenRead(inputPath))
			{
				if (text || xhtml)
				{
					// Well-formed: empty elements closed, text and attributes escaped.
					StringBuilder sb=new StringBuilder();
					XmlWriterSettings ws=new XmlWriterSettings();
					ws.OmitXmlDeclaration=true;
					ws.ConformanceLevel=ConformanceLevel.Fragment;
					using (XmlWriter writer=XmlWriter.Create(sb,ws))
					{
						Rtf.ToHtml(input,writer,settings);
					}
					body=sb.ToString();
				}
				else
				{
					body=Rtf.ToHtml(input,settings);
				}
			}

			if (text)
			{
				// A line per paragraph; markup dropped and references turned back into characters.
				body=Regex.Replace(body,@"<br */>|<p\b[^>]*/>|</p>|</li>|</h\d>","\r\n");
				return WebUtility.HtmlDecode(Regex.Replace(body,"<[^>]*>",""));
			}

			string br=xhtml?"<br />":"<br>";
			if (TagStyle.ParagraphTag==eTags.Br)
			{
				body=Regex.Replace(Regex.Replace(body,@"<p\b[^>]*/>|</p>",br),@"<p\b[^>]*>","");
			}

			if (HtmlParts==eHtmlParts.AllHtml)
			{
				body=DocTypes[(int)OutputFormat]+"\r\n<html"+(xhtml?" xmlns=\"http://www.w3.org/1999/xhtml\"":"")+">\r\n<head>\r\n"
					+"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\""+(xhtml?" />":">")+"\r\n"
					+"<title>"+WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(inputPath))+"</title>\r\n</head>\r\n"
					+"<body>\r\n"+body+"\r\n</body>\r\n</html>\r\n";
			}

			if (UseNumericCharacterReference)
			{
				body=Regex.Replace(body,@"[\uD800-\uDBFF][\uDC00-\uDFFF]|[^\x00-\x7F]",m=>"&#"+char.ConvertToUtf32(m.Value,0)+";");
			}
			return body;
		}
	}
}
