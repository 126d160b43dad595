/*
 * Compiles small programs in process with BrimeDor and inspects the assembler text it returns. The
 * Compile helpers make a fresh instance per call and set IsV2 for the extended language. They also
 * trim the output so that patterns spanning several instructions can be matched with Contains or
 * counted with Regex. Facts that reuse one instance check that a failed compile does not disturb
 * the next.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvdaNia;
using Xunit;

namespace KCWin.Tests
{
	public class CompilerTests
	{
		[Fact]
		public void ExecuteCompilesWithTheRuntimeLibrary()
		{
			var kc = new BrimeDor();
			kc.LibraryPath = "";
			Assert.Equal(0, kc.Execute(new[] { "A=3", "PRINT A*A,/" }, "t.k", out string[] asm, true));
			Assert.Contains(asm, s => s.StartsWith(" lbsr _muls"));
			Assert.Contains(asm, s => s.StartsWith("_muls"));
			Assert.Equal("_end equ _work+0 _Line=000000", asm[asm.Length - 1]);
			// #endif のない #if はエラーになり、同じインスタンスの次のコンパイルに残らない
			Assert.Equal(-2, kc.Execute(new[] { "#if 0", "A=1" }, "t.k", out asm, true));
			Assert.Contains(kc.ErrorInformation, e => e.Message == "#IF has appeared without #ENDIF.");
			Assert.Equal(0, kc.Execute(new[] { "B=2" }, "t.k", out asm, true));
			Assert.Contains(asm, s => s.StartsWith(" std "));
			// 式の誤った #if のあとも、定数は名前で解決される
			Assert.Equal(-2, kc.Execute(new[] { "#if (", "#endif" }, "t.k", out asm, true));
			Assert.Equal(0, kc.Execute(new[] { "CONST N=4", "CODE N#" }, "t.k", out asm, true));
			// N# emits N as two bytes, high byte first.
			Assert.Contains(asm, s => s.StartsWith(" fcb $00,$04"));
		}

		[Fact]
		public void GetIncludedSourceExpandsIncludesAndRemovesComments()
		{
			string d = Kc.NewDir();
			File.WriteAllText(Path.Combine(d, "sub.k"), "B=2 (* sub *)\n");
			File.WriteAllText(Path.Combine(d, "main.k"), "(* top *)\nA=1\n#include \"sub.k\"\n");
			var kc = new BrimeDor();
			string[] src = kc.GetIncludedSource(Path.Combine(d, "main.k"), "", true, true);
			Assert.Equal(new[] { "A=1", "B=2 " }, src);
			// 並んだ #include は入れ子に数えない
			File.WriteAllLines(Path.Combine(d, "many.k"), Enumerable.Repeat("#include \"sub.k\"", 300));
			Assert.Equal(300, kc.GetIncludedSource(Path.Combine(d, "many.k"), "", true, true).Length);
		}

		// コンパイルして、ランタイムより前のアセンブラを _Line= なしで返す
		static string Compile(string source, bool v2, out BrimeDor kc)
		{
			kc = new BrimeDor();
			kc.LibraryPath = "";
			kc.IsV2 = v2;
			kc.Execute(source.Split('\n'), "t.k", out string[] asm, true);
			// Lines are rejoined with \n so one expected string can span several instructions.
			return string.Join("\n", asm.TakeWhile(s => !s.StartsWith("*--")).Select(s => Regex.Replace(s, " _Line=\\d+$", "")));
		}

		static string Compile(string source, bool v2 = false) => Compile(source, v2, out BrimeDor kc);

		[Fact]
		public void SwitchLeavesTheLoopStack()
		{
			string a = Compile("DIM A,B\nWHILE A<9;SWITCH B;CASE 1;A=9;SWEND;BREAK;WEND", true);
			// The loop's exit label is taken from its lbge, so the BREAK after SWEND has to jump
			// there.
			string wend = Regex.Match(a, @"lbge (_l\d+)").Groups[1].Value;
			Assert.Contains(" leau 2,u\n lbra " + wend + "\n", a);
			// CASE の中の CONTINUE と RETURN も、入れ子の SWITCH の値をすべて捨てる
			a = Compile("DIM A,B\nWHILE A<9;SWITCH B;CASE 1;SWITCH A;CASE 2;CONTINUE;SWEND;CASE 3;A=3;SWEND;WEND\nSUB;SWITCH A;CASE 1;RETURN;SWEND;RETURN", true);
			string loop = Regex.Match(a, @"(_l\d+) equ \*").Groups[1].Value;
			// Two nested SWITCH values of 2 bytes each give 4.
			Assert.Contains(" leau 4,u\n lbra " + loop + "\n", a);
			Assert.Contains(" leau 2,u\n rts", a);
			// There is one subd/lbeq pair per CASE: three inside the loop and one in SUB.
			Assert.Equal(4, Regex.Matches(a, " subd ,u\n lbeq").Count);
		}

		[Fact]
		public void AddWithOperandPoppedFromTheStackKeepsItsOrder()
		{
			string a = Compile("DIM A,P;A=A+DPEEK(P);A=A-DPEEK(P)", true);
			Assert.DoesNotContain("addd [,u++]", a);
			Assert.DoesNotContain("subd [,u++]", a);
			Assert.Contains(" ldd [,u++]\n addd ,u++", a);
		}

		[Fact]
		public void ConditionsSetZeroFlagFromTheWholeValue()
		{
			string a = Compile("DIM S[4]:,A,B,I\nWHILE S:I);WEND;IF HIGH(A);FI;IF A OR B;FI;IF A AND B;FI;IF A MOD 2;FI;IF S:I)++;FI;IF --S:I);FI", true);
			// Four of these conditions yield a byte, which is tested with tstb after clra.
			Assert.Equal(4, Regex.Matches(a, " clra\n tstb\n lbeq").Count);
			// OR and AND end with a byte instruction that sets flags from B alone, so cmpd #0
			// follows to test the 16-bit result.
			Assert.Contains(" orb ,u+\n cmpd #0\n lbeq", a);
			Assert.Contains(" andb ,u+\n cmpd #0\n lbeq", a);
			Assert.Contains(" leax ,x\n tfr x,d\n lbeq", a);
		}

		[Fact]
		public void PostIncrementOfFarLocalNeedsNoByteCount()
		{
			string a = Compile("DIM R\nR=F[]\nFUNCTION F[]\nDIM a,b,c,d,e,f,g,h,i,j,r\nr=i++\nRETURN r\nEND FUNCTION", true);
			Assert.DoesNotContain("*+4", a);
			// The incremented value is stored back first, then 1 is subtracted to give the old
			// value stored into r.
			Assert.Contains(" ldd 16,s\n addd #1\n std 16,s\n subd #1\n std 20,s", a);
		}

		[Fact]
		public void NotIsNoConstant()
		{
			BrimeDor kc;
			Compile("A=1;B=A+NOT(0)", false, out kc);
			Assert.Empty(kc.ErrorInformation);
		}

		[Fact]
		public void NestedElifFollowsItsOuterIf()
		{
			// The inner #elif is true, yet the outer false #if still keeps A=1 out.
			Assert.DoesNotContain("std", Compile("#if 0\n#if 0\n#elif 1\nA=1\n#endif\n#endif"));
			Assert.Contains("std", Compile("#if 1\n#if 0\n#elif 1\nA=1\n#endif\n#endif"));
		}

		[Fact]
		public void NegativeConstantsSplitIntoBytes()
		{
			string a = Compile("CODE -1#,-256#,300#\nC=HIGH(-1)");
			// -1 is $FFFF, -256 is $FF00 and 300 is $012C, and HIGH(-1) loads $00FF.
			Assert.Contains(" fcb $ff,$ff,$ff,$00,$01,$2c", a);
			Assert.Contains(" ldd #$00ff", a);
		}
	}
}
