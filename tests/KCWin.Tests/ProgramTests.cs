using System.IO;
using Xunit;

namespace KCWin.Tests
{
	public class ProgramTests
	{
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
			Assert.Equal(-2, (sbyte)r.Code);
			Assert.Contains("t.k\n000002 #else\n***E60  #ELSE has appeared without #IF.", r.Output.Replace("\r", ""));
			Assert.Contains("1件のエラーが発生しました。", r.Output);
			Assert.False(File.Exists(Path.Combine(d, "t.asm")));
		}
	}
}
