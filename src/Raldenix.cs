/*
 * Converts C# or Visual Basic source files named on the command line into color-coded HTML pages,
 * each written beside its source with an .html extension. Main keeps only arguments that are
 * existing .cs or .vb files and calls OpenFiles before Process, because OpenFiles sets the shared
 * reader, writer, language and keyword list that Process uses. Process splits each line into
 * tokens with CodeLine, tracks quote and comment state across tokens and lines, chooses a color
 * for each token, and writes the line through ToHtml inside a pre block.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Text;

namespace Talvono
{
	class HtmlConverter
	{
		/// <summary>
		/// Reader and writer shared by OpenFiles, Process and Main; each input file replaces both,
		/// and Main closes the writer after Process.
		/// </summary>
		static System.IO.StreamReader rCode;
		static System.IO.StreamWriter wHTML;

		static Language curr;

		[STAThread]
		static void Main(string[] args)
		{
			// Only the console listener remains on Debug, so Debug output such as the command line
			// goes to standard output.
			Trace.Listeners.Clear();
			Debug.Listeners.Clear();
			Debug.Listeners.Add(new TextWriterTraceListener(System.Console.Out));

			string cmdLine = Environment.CommandLine;
			Debug.WriteLine(@"Commandline:" + cmdLine);

			int quoteIndex;
			foreach(string item in args)
			{
				// Drops everything up to and including the first double quote at or after position
				// 4; with no such quote, IndexOf gives -1 and Remove(0, 0) keeps the whole
				// argument.
				quoteIndex = item.IndexOf('"', Math.Min(4, item.Length));
				cmdLine = item.Remove(0, quoteIndex+1);
				cmdLine = cmdLine.Replace("\"",string.Empty).Trim();
				string ext = Path.GetExtension(cmdLine).ToUpper();
				if(!File.Exists(cmdLine) || (ext != ".CS" && ext != ".VB")) continue;
				OpenFiles(cmdLine);
				Process();
				wHTML.Close();
			}
			
		}

		static void OpenFiles(string Path)
		{
			if(!File.Exists(Path)) return;


			// Input and output both use code page 1252, which Process also names as the page
			// charset.
			rCode = new StreamReader(File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.GetEncoding(1252 /*Windows Western */) );

			string outPath = System.IO.Path.ChangeExtension(Path, ".html");
			string upper = Path.ToUpper();

			if(upper.EndsWith(@".VB"))
			{
				curr = Language.VisualBasic;
			}
			else if(upper.EndsWith(@".CS"))
			{
				curr = Language.CSharp;
			}
			outPath = outPath.Replace("¤","");

			PopulateReserved();

			// OpenOrCreate does not truncate, so the old file is deleted first; otherwise a
			// shorter page would keep the tail of the previous one.
			File.Delete(outPath);
			wHTML = new StreamWriter(File.Open(outPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None), Encoding.GetEncoding(1252 /*Windows Western */) );

		}



		static void Process()
		{
			string line;
			bool inCommentBlock = false;
			bool inQuote = false, inComment = false;

			wHTML.WriteLine(@"<html>");
			wHTML.WriteLine(@"<HEAD>");
			// The ¤ characters become double quotes and £ becomes the writer's encoding web name.
			string meta = @"<META HTTP-EQUIV=¤Content-Type¤ CONTENT=¤text/html; charset=£¤ />";
			meta = meta.Replace('¤','"');
			meta = meta.Replace("£",wHTML.Encoding.WebName);
			wHTML.WriteLine(meta );
			wHTML.WriteLine(@"</HEAD>");
			wHTML.WriteLine(@"<body>");
			wHTML.WriteLine(@"<pre>");
			// Seeding with System lets a bare name like String resolve as System.String.
			using_list.Clear();
			using_list.Add(@"System");
			while( (line = rCode.ReadLine()) != null )
			{
				Console.WriteLine(line);
				CodeLine cLine = new CodeLine();
				cLine.fromString(line);

				for(int i = 0; i <= cLine.Words.GetUpperBound(0) ; ++i)
				{
					// A token starting with a double quote toggles quote state, which carries over
					// to following lines, as the block comment flag does.
					if (cLine.Words[i].StartsWith("\"")) inQuote = !inQuote;
					if(inQuote)
					{
						cLine.InQuotes[i] = true;
					}
					else
					{
						switch(curr)
						{
							case Language.VisualBasic:
								if(cLine.Words[i].StartsWith(@"'")) inComment = true;
								break;
							case Language.CSharp:
								if(cLine.Words[i] == @"/")
								{
									// fromString always ends a line with a space token, so a "/"
									// is never the last token and i+1 stays in range.
									if(cLine.Words[i+1].StartsWith("/")) inComment = true;
									if(cLine.Words[i+1].StartsWith("*")) inCommentBlock = true;
								}
								break;
						}
					}

					if( inComment || inCommentBlock ) cLine.InComment[i] = true;
					if( i == cLine.Words.GetUpperBound(0)) inComment = false;

					// The flag is cleared only after the closing "/" has been marked, so that
					// slash is still colored as comment. At i = 0 the token is empty, so
					// Words[i-1] is never read.
					if(!inQuote && cLine.Words[i] == "/" && cLine.Words[i-1] == "*") inCommentBlock = false;

					if(!inComment && !inCommentBlock && !inQuote && cLine.Words[i] == "using")
					{
						int temp = 1;
						while(i+temp < cLine.Words.GetUpperBound(0) && cLine.Words[i+temp].Trim().Length == 0) ++temp;
						using_list.Add(cLine.Words[i+temp]);
					}
				}

				// Starts at 1 because Words[0] is the empty token made by the leading separator.
				for(int i = 1 ; i <= cLine.Words.GetUpperBound(0) ; ++i)
				{
					if( cLine.InComment[i] )
					{
						cLine.red[i] = 51;
						cLine.green[i] = 153;
						cLine.blue[i] = 51;
						continue;
					}

					if( cLine.InQuotes[i] )
					{
						continue;
					}

					string word = cLine.Words[i].Trim();
					if(word.Length > 0)
					{
						if(reserved.Contains(word))
						{
							cLine.blue[i] = 255;
						}

						// A name that Type.GetType resolves under any listed namespace turns
						// purple, overriding keyword blue; a failed lookup throws and is ignored.
						foreach(string ns in using_list)
							try
							{
								string Search;
								if(word.StartsWith("System."))
									Search = word;
								else
									Search = ns.Trim(' ', ';') + "." + word;

								System.Type.GetType(Search, true, false);
								cLine.red[i] = 153; cLine.green[i] = 0; cLine.blue[i] = 204;
							}
							catch{}
					}
				}

				wHTML.Write(cLine.ToHtml());

				line = line.Trim();
				// A trimmed line starting with one of these Visual Basic block endings gets a
				// horizontal rule.
				if(line.StartsWith("End Su")) wHTML.Write("<HR>");
				if(line.StartsWith("End F")) wHTML.Write("<HR>");
				if(line.StartsWith("End C")) wHTML.Write("<HR>");
				if(line.StartsWith("End P")) wHTML.Write("<HR>");

				wHTML.WriteLine();

			}
			wHTML.WriteLine(@"</pre>");
			wHTML.WriteLine(@"</body>");
			wHTML.WriteLine(@"</html>");

		}

		static ArrayList reserved = new ArrayList();
		static ArrayList using_list = new ArrayList();
		static void PopulateReserved()
		{
			reserved.Clear();
			if( curr == Language.VisualBasic)
			{
				string keywords = "AddHandler;AddressOf;Alias;And;Module;MustInherit;MustOverride;MyBase;Delegate;Dim;DirectCast;Do;"+
					"Shadows;Shared;Short;Single;CDbl;CDec;Char;CInt;Overrides;ParamArray;Preserve;Private;Get;GetType;GoSub;GoTo;"+
					"Wend;When;While;With;Exit;FALSE;Throw;To;TRUE;Try;Date;Decimal;Declare;Default;Resume;Return;Select;Set;Is;"+
					"Let;Lib;Like;Else;ElseIf;Static;Step;Stop;String;Class;CLng;CObj;Const;Property;Protected;Public;RaiseEvent;"+
					"Handles;If;Implements;Imports;WithEvents;WriteOnly;Xor;Friend;Function;TypeOf;Unicode;Until;Variant;Enum;Erase;Structure;"+
					"Sub;SyncLock;Then;CShort;CSng;CStr;CType;ReadOnly;ReDim;REM;RemoveHandler;In;Inherits;Integer;"+
					"Interface;Long;Loop;Me;Mod;AndAlso;Ansi;As;Assembly;MyClass;Namespace;New;Next;Double;Each;Auto;Boolean;ByRef;Byte;Not;"+
					"Nothing;NotInheritable;NotOverridable;End;EndIf;ByVal;Call;Case;Catch;Object;On;Option;Optional;Error;Event;"+
					"CBool;CByte;CChar;CDate;Or;OrElse;Overloads;Overridable;Finally;For";
				foreach(string x in keywords.Split(';')) reserved.Add(x);
			}
			else if(curr == Language.CSharp)
			{
				string keywords = "abstract;base;bool;break;byte;case;catch;char;checked;class;const;continue;decimal;default;delegate;"+
					"do;double;else;enum;event;exdouble;exfloat;explicit;extern;false;finally;fixed;float;for;foreach;get;goto;if;"+
					"implicit;in;int;interface;internal;is;lock;long;namespace;new;null;object;operator;out;override;private;protected;"+
					"public;readonly;ref;return;sbyte;sealed;set;short;sizeof;static;string;struct;switch;this;throw;true;try;typeof;"+
					"uint;ulong;unchecked;unsafe;ushort;using;virtual;void";
				foreach(string x in keywords.Split(';')) reserved.Add(x);
			}
		}

		/// <summary>
		/// Holds one source line as tokens, with flags and RGB channels in parallel arrays of the
		/// same length.
		/// </summary>
		class CodeLine
		{
			public string[] Words;
			public bool[] InQuotes;
			public bool[] InComment;
			public int[] red, green, blue;

			string Q = @"""";
			public void fromString(string Line)
			{
				// Puts a \0 separator before each space, apostrophe, comma, slash, parenthesis,
				// asterisk, double quote and tab, so each delimiter starts a token; "Dim x(1)"
				// splits into "", "Dim", " x", "(1", ")", " ".
				Line = '\0' + Line + " ";
				Line = Line.Replace(" " ,"\0" + ' ');
				Line = Line.Replace("'","\0" + '\'');
				Line = Line.Replace(",","\0" + ',');
				Line = Line.Replace("/","\0" + '/');
				Line = Line.Replace("(","\0" + '(');
				Line = Line.Replace(")","\0" + ')');
				Line = Line.Replace("*","\0" + '*');
				Line = Line.Replace(Q,"\0" + '"');
				Line = Line.Replace("\t" , "\0" + '\t');

				// Escaping runs after splitting, with & first so the entities added next are not
				// escaped again.
				Line = Line.Replace("&","&amp;");
				Line = Line.Replace("<","&lt;");
				Line = Line.Replace(">","&gt;");

				Words = Line.Split('\0');

				// Every token starts unflagged with all channels zero, which is black.
				InQuotes = (bool[]) Array.CreateInstance(typeof(bool), Words.GetUpperBound(0)+1);
				InComment = (bool[]) Array.CreateInstance(typeof(bool), Words.GetUpperBound(0)+1);

				red = (int[]) Array.CreateInstance(typeof(int), Words.GetUpperBound(0)+1);
				green = (int[]) Array.CreateInstance(typeof(int), Words.GetUpperBound(0)+1);
				blue = (int[]) Array.CreateInstance(typeof(int), Words.GetUpperBound(0)+1);
			}


			public string ToHtml()
			{
				StringBuilder sb = new StringBuilder();

				int current = 0;
				int check = 0;
				bool needsEnding = false;
				for(int i = 0 ; i <= Words.GetUpperBound(0) ; ++i )
				{
					// Packs the channels into one number so that any change in them opens a new
					// span; the comment green is 51 + 153*256 + 51*65536 = 3381555.
					check = red[i] + green[i]*256 + blue[i]*65536;
					if(check != current)
					{
						current = check;
						// Leading black tokens match the initial 0 and get no span; each later
						// change closes the open span and opens a new one, black included.
						if(needsEnding) sb.Append(@"</span>");
						needsEnding = true;
					
						sb.Append(@"<span style='color: rgb(");
						sb.Append(red[i].ToString());
						sb.Append(",");
						sb.Append(green[i].ToString());
						sb.Append(",");
						sb.Append(blue[i].ToString());
						sb.Append(@")'>");

						sb.Append(Words[i]);
					} 
					else
					{
						sb.Append(Words[i]);
					}
				}

				if(needsEnding) sb.Append(@"</span>");

				return sb.ToString();
			}

		} 
	
		enum Language
		{
			VisualBasic,
			CSharp
		}
	}

}
