using System.IO;
using System.Text;
using EvdaNia;
using Xunit;

namespace KCWin.Tests
{
	public class CompilerTests
	{
		static CompilerTests() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

		[Fact]
		public void ExecuteCompilesWithTheRuntimeLibrary()
		{
			var kc = new BrimeDor();
			kc.LibraryPath = "";
			Assert.Equal(0, kc.Execute(new[] { "A=3", "PRINT A*A,/" }, "t.k", out string[] asm, true));
			Assert.Contains(asm, s => s.StartsWith(" lbsr _muls"));
			Assert.Contains(asm, s => s.StartsWith("_muls"));
			Assert.Equal("_end equ _work+0 _Line=000000", asm[asm.Length - 1]);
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
		}
	}
}
