/*
 * Drives Asm09Lib directly: each fact feeds source lines to Execute or ExecuteOs9, then checks the
 * return code (0 on success, -2 on errors), the output bytes, and what the instance keeps from its
 * last run, such as LabelInformation, ErrorInformation and AssembleList. Several facts reuse one
 * instance, so each call replaces that state. The OS-9 facts verify module bytes with the local
 * Os9Crc routine.
 */
using System.IO;
using System.Linq;
using Asm09Library;
using Xunit;

namespace KCWin.Tests
{
	public class AsmTests
	{
		[Fact]
		public void ExecuteAssemblesListsAndKeepsLabels()
		{
			var asm = new Asm09Lib();
			// Addresses follow from instruction sizes: the two-byte LDA is at $1000 and the
			// three-byte LDX at $1002, so MSG lands at $1005.
			int r = asm.Execute(new[] { " ORG $1000", "START LDA #1", " LDX #MSG", "MSG FCC \"AB\"", " END START" }, out byte[] bin);
			Assert.Equal(0, r);
			Assert.Equal(new byte[] { 0x86, 0x01, 0x8E, 0x10, 0x05, 0x41, 0x42 }, bin);
			Assert.Equal(0x1000, asm.StartAddress);
			Assert.Equal(0x1000, asm.EntryAddress);
			Assert.Equal(0x1005, asm.LabelInformation["MSG"]);
			Assert.Contains(asm.AssembleList, s => s.Contains("1002 8E   1005"));
			// 空の FCS と、プロシージャーの中のローカルラベル付き ORG
			Assert.Equal(0, asm.Execute(new[] { " ORG $1000", " FCS \"\"", "P PROC", "@L ORG $1002", " LDX #@L", " ENDP" }, out bin));
			// @L resolves to $1002, the address its own ORG sets, and the bytes before that
			// address come out as zeros.
			Assert.Equal(new byte[] { 0, 0, 0x8E, 0x10, 0x02 }, bin);
		}

		[Fact]
		public void UndefinedLabelIsAnErrorWithItsName()
		{
			var asm = new Asm09Lib();
			int r = asm.Execute(new[] { " ORG $1000", " LDX #NOWHERE" }, out byte[] bin);
			Assert.Equal(-2, r);
			// Line is the zero-based index into the source array, so 1 is the LDX line.
			Assert.Contains(asm.ErrorInformation, e => e.Line == 1 && e.Message.Contains("'NOWHERE'"));
		}

		[Fact]
		public void BranchesAreShortenedOrLengthenedOnlyWhenOptimizing()
		{
			string[] src = { " ORG 0", "loop BRA loop", "LOOP LBRA loop", " BRA FAR", " RMB 200", "FAR NOP" };
			var asm = new Asm09Lib();
			Assert.Equal(0, asm.Execute(src, out byte[] bin, true));
			// FAR is at 7+200=207. That is out of short-branch reach from the BRA ending at 7, so
			// the BRA is lengthened with offset 200 ($00C8). The LBRA back to loop, which ends at
			// 4, is shortened with offset -4.
			Assert.Equal(new byte[] { 0x20, 0xFE, 0x20, 0xFC, 0x16, 0x00, 0xC8 }, bin.Take(7).ToArray());
			Assert.Equal(-2, asm.Execute(src, out bin, false));
			Assert.Contains(asm.ErrorInformation, e => e.Line == 2 && e.Type == -1 && e.Code == 72);
			Assert.Contains(asm.ErrorInformation, e => e.Line == 3 && e.Type == -2 && e.Code == 70);
			Assert.Equal(-2, asm.Execute(src, out bin, true, false));
			// With the fourth argument false, the labels loop and LOOP count as one name.
			Assert.Contains(asm.ErrorInformation, e => e.Message == "Multiply defined label 'LOOP' has been encountered.");
		}

		[Fact]
		public void MacrosConditionalsLibraryAndUndefinedInstructions()
		{
			string lib = Kc.NewDir();
			File.WriteAllText(Path.Combine(lib, "part.asm"), "LIBV FCB $55\n");
			string[] src = { " ORG $2000", "FLAG EQU 1", ".ADD2 MACRO X", " ADDA #&X", " ADDA #&X", " ENDM", " .ADD2 3", " IF FLAG", " NOP", " ELSE", " SWI", " ENDIF", " LIB part.asm", " CLCA" };
			var asm = new Asm09Lib();
			asm.LibraryPath = lib;
			asm.EnableUndefinedInstructions = false;
			Assert.Equal(-2, asm.Execute(src, out byte[] bin));
			Assert.Contains(asm.ErrorInformation, e => e.Message == "Unrecognizable mnemonic has been specified.");
			asm.EnableUndefinedInstructions = true;
			Assert.Equal(0, asm.Execute(src, out bin));
			// LIBV follows the four macro bytes and the single NOP from the true IF branch, so it
			// sits at $2000+5=$2005. The last byte comes from CLCA, which is accepted only once
			// EnableUndefinedInstructions is true.
			Assert.Equal(new byte[] { 0x8B, 3, 0x8B, 3, 0x12, 0x55, 0x4E }, bin);
			Assert.Equal(0x2005, asm.LabelInformation["LIBV"]);
			// 偽の IF の中では、前方参照の IFEQ も組み立てない
			Assert.Equal(0, asm.Execute(new[] { " IF 0", " IFEQ FWD", " FCB 1", " ENDIF", " ENDIF", "FWD EQU 0", " FCB 2" }, out bin));
			Assert.Equal(new byte[] { 2 }, bin);
			// 呼び出しの総数ではなく入れ子の深さを数える
			string[] many = src.Take(6).Concat(Enumerable.Repeat(" .ADD2 1", 300)).ToArray();
			Assert.Equal(0, asm.Execute(many, out bin));
			Assert.Equal(1200, bin.Length);
		}

		[Fact]
		public void CalcUsesTheLabelsOfTheLastRun()
		{
			var asm = new Asm09Lib();
			asm.Execute(new[] { " ORG $8000", "TOP NOP" }, out byte[] bin);
			// Calc32 keeps the full value, Calc returns it as signed 16 bits
			// ($8001-$10000=-32767), and Calc8 keeps only the low byte.
			Assert.Equal(0x8010, asm.Calc32("TOP+$10"));
			Assert.Equal(-32767, asm.Calc("TOP+1"));
			Assert.Equal(0x34, asm.Calc8("$1234"));
		}

		[Fact]
		public void MotorolaSRoundTrip()
		{
			var asm = new Asm09Lib();
			string f = Path.GetTempFileName();
			byte[] data = Enumerable.Range(0, 40).Select(i => (byte)(i * 7)).ToArray();
			asm.WriteMotorolaS(f, data, 0x4D00, 0x4D02, "KC");
			// Index 0 holds the header record. The count $23=35 covers two address bytes, 32 data
			// bytes and the checksum, so the 40 bytes take two S1 records.
			Assert.StartsWith("S1234D00", File.ReadAllLines(f)[1]);
			int start = 0, entry = 0;
			string header = "";
			Assert.Equal(data, asm.ReadMotorolaS(f, ref start, ref entry, ref header));
			Assert.Equal(0x4D00, start);
			Assert.Equal(0x4D02, entry);
			Assert.Equal("KC", header);
			// チェックサムの誤りで例外になっても、ファイルは閉じる
			File.WriteAllText(f, "S1041000FFFF\n");
			Assert.ThrowsAny<System.Exception>(() => asm.ReadMotorolaS(f, ref start, ref entry, ref header));
			// This exclusive open is how the fact checks that the reader let go of the file.
			using (new FileStream(f, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
		}

		[Fact]
		public void ExecuteOs9WritesHeaderParityAndCrc()
		{
			var asm = new Asm09Lib();
			int r = asm.ExecuteOs9(new[] { " MOD EEND,NAME,$11,$81,ENTRY,$100", "NAME FCS \"T\"", "ENTRY RTS", " EMOD", "EEND EQU *" }, out byte[] bin, false, false);
			Assert.Equal(0, r);
			Assert.Equal(new byte[] { 0x87, 0xCD, 0x00, 0x12, 0x00, 0x0D, 0x11, 0x81 }, bin.Take(8).ToArray());
			Assert.Equal(0xFF, bin.Take(9).Aggregate(0, (a, b) => a ^ b));
			Assert.Equal(18, bin.Length);
			Assert.Equal(new byte[] { 0x80, 0x0F, 0xE3 }, Os9Crc(bin));
		}

		[Fact]
		public void SecondOs9ModuleGetsItsOwnCrc()
		{
			var asm = new Asm09Lib();
			string[] module = { " MOD EEND@,NAME@,$11,$81,ENTRY@,$100", "NAME@ FCS \"T\"", "ENTRY@ RTS", " EMOD", "EEND@ EQU *" };
			string[] two = module.Select(s => s.Replace("@", "1")).Concat(module.Select(s => s.Replace("@", "2"))).ToArray();
			Assert.Equal(0, asm.ExecuteOs9(two, out byte[] bin, false, false));
			Assert.Equal(36, bin.Length);
			Assert.Equal(new byte[] { 0x80, 0x0F, 0xE3 }, Os9Crc(bin.Skip(18).ToArray()));
		}

		[Fact]
		public void PcrOffsetsWithForcedSize()
		{
			var asm = new Asm09Lib();
			asm.Execute(new[] { " ORG $1000", " LEAX <MSG,PCR", "MSG FCB 1,2", " LDX >[MSG,PCR]", " LDX <[NXT,PCR]", "NXT FCB 3", " LEAX >MSG,PCR" }, out byte[] bin);
			// Offsets count from the end of each instruction. The LDX at $1005 ends at $1009, so
			// MSG at $1003 gives $FFFA (-6). The last LEAX ends at $1011, giving $FFF2 (-14).
			Assert.Equal(new byte[] { 0x30, 0x8C, 0x00, 1, 2, 0xAE, 0x9D, 0xFF, 0xFA, 0xAE, 0x9C, 0x00, 3, 0x30, 0x8D, 0xFF, 0xF2 }, bin);
		}

		[Fact]
		public void PassesThatConvergeOnTheLastAllowedOneAreNoError()
		{
			var asm = new Asm09Lib();
			asm.MaxNumberOfAssembly = 2;
			Assert.Equal(0, asm.Execute(new[] { " NOP" }, out byte[] bin));
			Assert.Empty(asm.ErrorInformation);
		}

		[Fact]
		public void LargeReserveCountsAsUnsigned()
		{
			var asm = new Asm09Lib();
			asm.Execute(new[] { " ORG $1000", " RMB $8000", "NEXT NOP" }, out byte[] bin);
			// $1000+$8000=$9000, a count above the signed 16-bit range.
			Assert.Equal(0x9000, asm.LabelInformation["NEXT"]);
		}

		// OS-9 の CRC: モジュール全体(CRC を含む)を通すと $800FE3 になる
		internal static byte[] Os9Crc(byte[] module)
		{
			uint crc = 0xFFFFFF;
			foreach (byte b in module)
			{
				crc ^= (uint)b << 16;
				for (int i = 0; i < 8; i++)
				{
					crc <<= 1;
					// Bit 24 is the bit just shifted out of the 24-bit register. Higher bits left
					// in crc never move back into the low 24, so the final mask drops them.
					if ((crc & 0x1000000) != 0) crc ^= 0x800063;
				}
			}
			crc &= 0xFFFFFF;
			return new[] { (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
		}
	}
}
