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
