/*
 * Runs KCWin end to end through Kc and checks exit codes, console text and the files written into
 * a fresh directory per fact. Generated .asm files are read as code page 1252, so bytes above 127
 * stay single characters. Most runs pass /Y so that no overwrite prompt waits for input.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace KCWin.Tests
{
	public class ProgramTests
	{
		static string Asm(string dir, string name = "t.asm") => File.ReadAllText(Path.Combine(dir, name), Encoding.GetEncoding(1252));

		[Fact]
		public void NoArgumentsPrintsHelp()
		{
			var r = Kc.Run(Kc.NewDir());
			Assert.Equal(0, r.Code);
			Assert.Contains("[/V] [/X] [/C] [/-J] [/Y] [/O] [/V2]", r.Output);
			Assert.Contains("/V2  拡張言語仕様モードを有効にします。", r.Output);
		}

		[Fact]
		public void PreprocessorErrorIsListedWithFileLineAndMessage()
		{
			string d = Kc.NewDir();
			var r = Kc.Compile(d, "A=1\n#else\n", "/Y");
			// Where only the low 8 bits of an exit code survive, -2 arrives as 254, and (sbyte)254
			// is -2 again.
			Assert.Equal(-2, (sbyte)r.Code);
			// Each error is listed under its file name: the six-digit source line, then ***E with
			// the code and the message.
			Assert.Contains("t.k\n000002 #else\n***E60  #ELSE has appeared without #IF.", r.Output.Replace("\r", ""));
			Assert.Contains("1件のエラーが発生しました。", r.Output);
			Assert.False(File.Exists(Path.Combine(d, "t.asm")));
		}

		[Fact]
		public void StatementErrorsAreListedAndCounted()
		{
			var r = Kc.Compile(Kc.NewDir(), "A=1\nA=)\nNEXT I\nB=1/0\n", "/Y");
			Assert.Equal(-2, (sbyte)r.Code);
			Assert.Contains("000002 A=)\n***E40  Expression syntax error near ')'\n000003 NEXT I\n***E10  'NEXT' has appeared without 'FOR'.", r.Output.Replace("\r", ""));
			Assert.Contains("000004 B=1/0\n***E40  Expression syntax error near '/'", r.Output.Replace("\r", ""));
			Assert.Contains("3件のエラーが発生しました。", r.Output);
		}

		[Fact]
		public void CompileWritesAsmAndAsksBeforeOverwriting()
		{
			string d = Kc.NewDir();
			Kc.Compile(d, "A=2;PRINT A*3,/\n");
			Assert.Contains(" lbsr _muls", Asm(d));
			Assert.Contains("_out1c", Asm(d));
			File.WriteAllText(Path.Combine(d, "t.asm"), "old");
			// Without /Y an existing output triggers the prompt. N keeps the old file, Y replaces
			// it, and a second file argument names the output.
			var r = Kc.Start(AppContext.BaseDirectory, d, "N\n", "t.k");
			Assert.Contains("出力ファイルが存在します。上書きしますか?", r.Output);
			Assert.Equal("old", Asm(d));
			Kc.Start(AppContext.BaseDirectory, d, "Y\n", "t.k");
			Assert.Contains(" lbsr _muls", Asm(d));
			Kc.Run(d, "t.k", "out.s", "/Y");
			Assert.Contains(" lbsr _muls", Asm(d, "out.s"));
		}

		[Fact]
		public void ObjectOptionAssemblesEveryRuntimeRoutineToMotorolaS()
		{
			string d = Kc.NewDir();
			var r = Kc.Compile(d, "A=INPUT;B=GET;C=RND(6)\nIF A=B;IF A<>B;IF A<B;IF A>B;IF A<=B;IF A>=B;FI;FI;FI;FI;FI;FI\n"
				+ "PRINT A*B,A/B,#5,A,HEX$(A),HEX2$(B),CHR$(65),SPC$(2),\"X\",/\n", "/O", "/Y");
			Assert.Equal(0, r.Code);
			Assert.DoesNotContain("***", r.Output);
			Assert.Contains("すべて正常に終了しました。", r.Output);
			string[] mot = File.ReadAllLines(Path.Combine(d, "t.mot"));
			Assert.StartsWith("S1", mot[1]);
			// This is an S9 record with count 3 and entry $4D00. Its checksum is the complement of
			// 03+4D+00=$50, which is $AF.
			Assert.Equal("S9034D00AF", mot[mot.Length - 1]);
		}

		[Fact]
		public void FatalAssemblyErrorWritesTheAsmInstead()
		{
			string d = Kc.NewDir();
			var r = Kc.Compile(d, "#asm\n bogus\n#endasm\n", "/O", "/Y");
			Assert.Equal(-2, (sbyte)r.Code);
			Assert.Contains("***E10  Unrecognizable mnemonic has been specified.", r.Output);
			Assert.True(File.Exists(Path.Combine(d, "t.asm")));
			// The .asm is still written, but no .mot appears.
			Assert.False(File.Exists(Path.Combine(d, "t.mot")));
		}

		[Fact]
		public void VariableListAndCrossReference()
		{
			var r = Kc.Compile(Kc.NewDir(), "ABC=1;B=ABC+2\nPRINT B,/\n", "/V", "/X", "/W:5000", "/Y");
			string o = r.Output.Replace("\r", "");
			// /W:5000 puts the first variable at $5000 and the next one two bytes on. The
			// cross-reference lists each name with the lines it appears on.
			Assert.Contains("2個の変数を使用しています。\nABC       5000    B         5002", o);
			Assert.Contains("t.k\nABC       00001 \nB         00001 00002 \n", o);
		}

		[Fact]
		public void CaseOfNamesIsIgnoredUnlessC()
		{
			// Without /C, a and A match, and so do the labels L1 and l1.
			string src = "a=1;PRINT A\nL1;GOTO l1\n";
			var r = Kc.Compile(Kc.NewDir(), src, "/V", "/Y");
			Assert.Equal(0, r.Code);
			Assert.Contains("1個の変数を使用しています。", r.Output);
			r = Kc.Compile(Kc.NewDir(), "a=1;PRINT A\n", "/V", "/C", "/Y");
			Assert.Contains("2個の変数を使用しています。", r.Output);
		}

		[Fact]
		public void WindowsCodePageSourceKeepsGraphicCharacters()
		{
			string d = Kc.NewDir();
			File.WriteAllBytes(Path.Combine(d, "g.k"), new byte[] { (byte)'?', (byte)'"', 0xE9, 0x9F, (byte)'"' });
			Kc.Run(d, "g.k", "/-J", "/Y");
			// With /-J, $E9 and $9F stay two separate bytes, followed by the string's 0
			// terminator.
			Assert.Contains(" fcb $e9,$9f,0", Asm(d, "g.asm"));
		}

		[Fact]
		public void ExtendedLanguageOnlyWithV2()
		{
			string src = "DIM A,B;A=17;B=A MOD 5;B++\n";
			string d = Kc.NewDir();
			Assert.Equal(0, Kc.Compile(d, src, "/V2", "/Y").Code);
			Assert.Contains(" lbsr _divs", Asm(d));
			Assert.Equal(-2, (sbyte)Kc.Compile(Kc.NewDir(), src, "/Y").Code);
		}

		[Fact]
		public void AddressesFromOptionLineAndCommandLine()
		{
			string d = Kc.NewDir();
			// /S:7000 overrides start=$6000, while the other addresses come from the #option line.
			// The second run sets all four on the command line.
			Kc.Compile(d, "#option start=$6000,work=$5000,stack=$5800,input=$700\nA=INPUT\n", "/S:7000", "/Y");
			string a = Asm(d);
			Assert.Contains(" org $7000", a);
			Assert.Contains(" ldu #$5800", a);
			Assert.Contains(" ldx #$0700", a);
			Assert.Contains(" std <$5000", a);
			Kc.Compile(d, "A=INPUT\n", "/S:6000", "/W:3000", "/U:3800", "/I:0800", "/Y");
			a = Asm(d);
			Assert.Contains(" org $6000", a);
			Assert.Contains(" ldu #$3800", a);
			Assert.Contains(" ldx #$0800", a);
			Assert.Contains(" std <$3000", a);
		}

		[Fact]
		public void ConfigurationGivesDefaultOptionsAndLibraryPath()
		{
			string lib = Kc.NewDir();
			File.WriteAllText(Path.Combine(lib, "inc.k"), "INC=5\n");
			string bin = Kc.CopyWithConfig(lib, "/V /Y");
			string d = Kc.NewDir();
			File.WriteAllText(Path.Combine(d, "t.asm"), "old");
			File.WriteAllText(Path.Combine(d, "t.k"), "#include \"inc.k\"\nA=INC\n");
			// DefaultOptions supplies /Y, so the old t.asm is replaced without input, and /V, so
			// the variable count is printed. inc.k exists only in the LibraryPath directory.
			var r = Kc.Start(bin, d, "", "t.k");
			Assert.Contains("2個の変数を使用しています。", r.Output);
			Assert.Contains(" ldd #$0005", Asm(d));
		}

		[Fact]
		public void PreprocessorDirectives()
		{
			string d = Kc.NewDir();
			File.WriteAllText(Path.Combine(d, "inc.k"), "INC=5\n");
			var r = Kc.Compile(d, "#define TWICE(x) ((x)*2)\n#define CAT(a,b) a##b\n#define Q(x) #x\n#define N 3\n#include \"inc.k\"\n"
				+ "#if N>3\nA=1\n#elif N>2\nA=TWICE(N)\n#else\nA=8\n#endif\n#undef N\n#ifdef N\nB=1\n#endif\n#ifndef N\nCAT(V,1)=9\n#endif\n"
				+ "PRINT Q(HI)\n#asm\n nop\n#endasm\n#define Z z+1\n#if z\n#endif\n", "/V", "/Y");
			Assert.Equal(0, r.Code);
			// N is 3, so the #elif branch gives A=TWICE(3)=6. After #undef only #ifndef holds,
			// which yields V1. Addresses go by first use from $4C00, two bytes apart, while the
			// list is sorted by name.
			Assert.Contains("3個の変数を使用しています。\nA         4C02    INC       4C00    V1        4C04", r.Output.Replace("\r", ""));
			Assert.Contains(" ldd #$0006 _Line=000001\n std <$4c02", Asm(d));
			// Q(HI) becomes the string "HI", emitted as its two character codes and a 0.
			Assert.Contains(" fcb $48,$49,0", Asm(d));
			Assert.Contains("\n nop\n", Asm(d).Replace("\r", ""));
		}
	}
}
