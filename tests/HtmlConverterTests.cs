using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class HtmlConverterTests
{
	const string Blue = "<span style='color: rgb(0,0,255)'>";
	const string Green = "<span style='color: rgb(51,153,51)'>";
	const string Purple = "<span style='color: rgb(153,0,204)'>";

	static string NewFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "raldenix-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// Runs Raldenix.exe under Mono on the given paths, as a user does, and expects it to end normally.
	static void Run(params string[] paths)
	{
		var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Raldenix.exe"));
		foreach (string path in paths)
			start.ArgumentList.Add(path);
		using var process = Process.Start(start)!;
		var error = process.StandardError.ReadToEndAsync();
		process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		Assert.True(process.ExitCode == 0, error.Result);
	}

	static string Convert(string name, string code)
	{
		string path = Path.Combine(NewFolder(), name);
		File.WriteAllText(path, code);
		Run(path);
		return File.ReadAllText(Path.ChangeExtension(path, ".html"));
	}

	[Fact]
	public void CSharpFileIsColouredAndEscaped()
	{
		string html = Convert("Sample.cs",
			"using System.IO;\n" +
			"class A // a < b > c & d\n" +
			"{\n" +
			"\tString s; StreamReader r;\n" +
			"\t/* block\n" +
			"using System.Text;\n" +
			"\t   comment */\n" +
			"\tint F() { return 0; } StringBuilder b;\n" +
			"}\n" +
			"using\n");
		Assert.Contains(Blue + "class</span>", html);
		Assert.Contains(Green + "// a &lt; b &gt; c &amp; d </span>", html);
		Assert.Contains(Purple + "\tString</span>", html);
		Assert.Contains(Purple + " StreamReader</span>", html);
		Assert.Contains(Green + "\t   comment */</span>", html);
		Assert.Contains(Blue + " return</span>", html);
		Assert.DoesNotContain(Purple + " StringBuilder", html);
	}

	[Fact]
	public void VisualBasicFileIsColouredWithRuleAfterEndSub()
	{
		string html = Convert("Sample.vb",
			"Sub Foo()\n" +
			"\tDim x ' a comment\n" +
			"End Sub\n");
		Assert.Contains(Blue + "\tDim</span>", html);
		Assert.Contains(Green + "' a comment </span>", html);
		Assert.Contains("End Sub</span><span style='color: rgb(0,0,0)'> </span><HR>", html);
	}

	[Fact]
	public void PathsThatCannotBeConvertedAreSkippedAndTheNextFileIsConverted()
	{
		string dir = Path.Combine(NewFolder(), "my.cs");
		Directory.CreateDirectory(dir);
		string good = Path.Combine(dir, "Good.Cs");
		File.WriteAllText(good, "class A { }\n");
		File.WriteAllText(Path.Combine(dir, "Notes.txt"), "");
		Run(Path.Combine(dir, "Missing.cs"), "x", Path.Combine(dir, "Notes.txt"), good);
		Assert.True(File.Exists(Path.Combine(dir, "Good.html")));
	}
}
