/*
 * Runs the built KCWin as a separate dotnet process in a chosen working directory. It feeds the
 * process standard input and returns the exit code with the output decoded as code page 932.
 * Compile writes t.k and passes it as the first argument. CopyWithConfig makes a private copy of
 * the build output, so a changed configuration file affects only that copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace KCWin.Tests
{
	// 利用者と同じく、ビルドした KCWin を引数付きで起動する
	static class Kc
	{
		// テスト全体で一度、Shift-JIS などのコードページを使えるようにする
		[ModuleInitializer]
		internal static void RegisterCodePages() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		public static string NewDir()
		{
			// The GUID in "N" form keeps each directory name unique.
			string d = Path.Combine(Path.GetTempPath(), "kcw" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		// ソースを書いて KCWin を起動し、終了コードと出力を返す
		public static (int Code, string Output) Compile(string dir, string source, params string[] args)
		{
			File.WriteAllText(Path.Combine(dir, "t.k"), source, Encoding.GetEncoding(932));
			var a = new string[args.Length + 1];
			a[0] = "t.k";
			args.CopyTo(a, 1);
			return Run(dir, a);
		}

		public static (int Code, string Output) Run(string dir, params string[] args) => Start(AppContext.BaseDirectory, dir, "", args);

		public static (int Code, string Output) Start(string bin, string dir, string input, params string[] args)
		{
			var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardInput = true, StandardOutputEncoding = Encoding.GetEncoding(932) };
			psi.ArgumentList.Add(Path.Combine(bin, "KCWin.dll"));
			foreach (string s in args) psi.ArgumentList.Add(s);
			using (var p = Process.Start(psi))
			{
				p.StandardInput.Write(input);
				p.StandardInput.Close();
				// Output is read to the end before WaitForExit, so a full pipe cannot stall the
				// child process. Input is already closed, so a prompt sees end of input instead of
				// waiting.
				string o = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return (p.ExitCode, o);
			}
		}

		// 構成ファイルを書き換えた KCWin の複製を作る
		public static string CopyWithConfig(string libraryPath, string defaultOptions)
		{
			string bin = NewDir();
			foreach (string f in Directory.GetFiles(AppContext.BaseDirectory))
				File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
			// Both values are inserted into the XML exactly as given.
			File.WriteAllText(Path.Combine(bin, "KCWin.dll.config"), "<configuration><appSettings><add key=\"LibraryPath\" value=\"" + libraryPath
				+ "\" /><add key=\"DefaultOptions\" value=\"" + defaultOptions + "\" /></appSettings></configuration>");
			return bin;
		}
	}
}
