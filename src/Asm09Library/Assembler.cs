/*
 * Assembles 6809 source lines into a flat byte image with an optional listing, and reads and
 * writes Motorola S-record files. Execute runs pass 0 to collect MACRO bodies and pass 1 to give
 * each label a first value. It then repeats Pass2 until no label value changes, and runs one final
 * Pass2 that emits the bytes, the listing and the error list. On every line, LineAnalysis fills
 * shared fields, ConditionalAssemble updates the IF stack, includes and macro calls are spliced
 * into the line array, and BinaryGenerate encodes through Output1Byte, which also advances PC. An
 * OS-9 mode adds module directives and a separate data counter.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.InteropServices;
namespace Asm09Library
{
	/// <summary>
	/// Passes share the per-line fields and counters below instead of passing them as arguments, so
	/// Calc, BinaryGenerate and WriteAsmList all read whatever LineAnalysis last parsed; one
	/// instance therefore runs one assembly at a time.
	/// </summary>
	public class Asm09Lib
	{
		/// <summary>
		/// Listing lines; cleared at the start of every pass and filled only in the last Pass2
		/// while IsList is set.
		/// </summary>
		private List<string> AsmList = new List<string>();
		/// <summary>
		/// Label keys already met in the current Pass2; GetLabelValue uses it to tell a forward
		/// reference from a backward one.
		/// </summary>
		private List<string> LabelList = new List<string>();
		/// <summary>
		/// Label keys that Pass1 saw defined more than once (SET excepted); CheckLabel reports them
		/// in Pass2.
		/// </summary>
		private List<string> DupLabelList = new List<string>();
		/// <summary>
		/// Macro names defined more than once in pass 0; Pass2 reports them on the MACRO line.
		/// </summary>
		private List<string> DupMacroList = new List<string>();
		private List<List<string>> Sources = new List<List<string>>();
		/// <summary>
		/// Active opcode table built by SetMnemonic: Standard, plus Undefined when
		/// EnableUndefinedInstructions is on.
		/// </summary>
		private Dictionary<string, int[]> Mnemonic = new Dictionary<string, int[]>();
		private Dictionary<string, int> LabelTable = new Dictionary<string, int>();
		/// <summary>
		/// Formal parameter names per macro, in order; ExpandMacro replaces '&amp;name' with the
		/// call argument at the same position.
		/// </summary>
		private Dictionary<string, List<string>> MacroParam = new Dictionary<string, List<string>>();
		/// <summary>
		/// Macro bodies; slots 0 and 1 are placeholders that ExpandMacro overwrites, and the last
		/// line is ' ENDP'.
		/// </summary>
		private Dictionary<string, List<string>> MacroTable = new Dictionary<string, List<string>>();
		/// <summary>
		/// Diagnostics collected by AddErrorInfo, grown by one entry at a time and only during the
		/// last pass.
		/// </summary>
		private ErrorInfo[] Err = new ErrorInfo[0];
		/// <summary>
		/// Conditional-assembly stack indexed by CntIf; entry 0 is the outer level, which always
		/// assembles.
		/// </summary>
		private StackIf[] StkIf = new StackIf[0];
		/// <summary>
		/// Fields of the current line as split by LineAnalysis; ExpandMacro and Pass2 may rewrite
		/// Opecode before BinaryGenerate reads it.
		/// </summary>
		private string Label = "";
		private string Opecode = "";
		private string Operand = "";
		private string Comment = "";
		/// <summary>
		/// Current procedure path: PROC names, or counters for unnamed ones, joined with '&amp;',
		/// e.g. 'MAIN&amp;0'; it makes '@' labels local.
		/// </summary>
		private string location = "";
		private string libPath = "";
		/// <summary>
		/// Pass0 starts at -1, so its Pass1 run is pass 0 (macro collection), the real Pass1 is
		/// pass 1, and every Pass2 run adds one (2, 3, ...). Checks written as Pass &gt; 1
		/// therefore act only in Pass2.
		/// </summary>
		private int Pass;
		/// <summary>
		/// PC advances in Output1Byte for each emitted byte; beforePC keeps its value from the
		/// start of the line, which '*' in expressions and the branch offsets use.
		/// </summary>
		private int PC;
		private int beforePC;
		/// <summary>
		/// Direct page set by SETDP; an address whose high byte equals it may use the one-byte
		/// direct form.
		/// </summary>
		private int DP;
		/// <summary>
		/// Index of the current line in this pass's text array, which grows as includes and macros
		/// are spliced in. Errors store this index, and the listing prints Line + 1.
		/// </summary>
		private int Line;
		/// <summary>
		/// Data counter for OS-9 RMB labels, set by ORG and advanced by RMB in OS-9 mode; beforeDC
		/// is its value at line start and is what '.' evaluates to.
		/// </summary>
		private int DC;
		private int beforeDC;
		/// <summary>
		/// Start is the address of the first emitted byte or first ORG found by Pass1 outside OS-9
		/// mode. Entry starts equal to it and END may override it. End is the last used address of
		/// the final pass.
		/// </summary>
		private int Start;
		private int End;
		private int Entry;
		/// <summary>
		/// Counts LIB/USE includes in the current pass; passing 255 stops with an error.
		/// </summary>
		private int CntLib;
		/// <summary>
		/// Current conditional nesting depth; CntList is the depth at which IFP1 turned listing
		/// off, and CntProc numbers unnamed PROCs.
		/// </summary>
		private int CntIf;
		private int CntList;
		private int CntProc;
		/// <summary>
		/// Location paths saved at each macro expansion; its size limits open expansions to 255.
		/// </summary>
		private Stack<string> MacroLocation = new Stack<string>();
		/// <summary>
		/// Upper bound on the number of settling Pass2 runs before the assembly is aborted.
		/// </summary>
		private int maxcnt = 16;
		private bool undefined = true;
		/// <summary>
		/// When set, out-of-range short branches become long ones and reachable long ones become
		/// short, and forward references are not forced to the longest form.
		/// </summary>
		private bool IsOptimize;
		/// <summary>
		/// Set by GetLabelValue when an expression used a label without a settled value; Calc32
		/// clears it first, so callers read it right after Calc.
		/// </summary>
		private bool IsUndefLabel;
		/// <summary>
		/// Raised whenever a label's value changes in Pass2, which asks _Execute for another pass.
		/// </summary>
		private bool IsContinue;
		/// <summary>
		/// Only the final Pass2 records errors and builds the listing.
		/// </summary>
		private bool IsLastPass;
		/// <summary>
		/// True until the first line that emits bytes or is an ORG; an ORG while it is true sets PC
		/// instead of padding.
		/// </summary>
		private bool IsBegin;
		/// <summary>
		/// False inside a skipped conditional branch; such lines are still scanned but emit
		/// nothing.
		/// </summary>
		private bool IsAssemble;
		private bool IsKanji;
		/// <summary>
		/// Set when an include fails; _Execute then skips the settling passes.
		/// </summary>
		private bool IsFileErr;
		private bool IsOs9;
		/// <summary>
		/// Cleared inside IFP1 blocks. Output1Byte emits nothing while it is false, so such blocks
		/// neither produce bytes nor move PC.
		/// </summary>
		private bool IsList;
		/// <summary>
		/// When false, labels are upper-cased before they are stored or looked up.
		/// </summary>
		private bool IsCase;
		/// <summary>
		/// True while a conditional directive's expression is evaluated, so forward references
		/// count as undefined even when optimizing.
		/// </summary>
		private bool IsCond;
		/// <summary>
		/// Each entry maps a mnemonic to {base opcode, handler category}, and BinaryGenerate
		/// switches on the category. Categories: 0 directives, 1 single-byte inherent, 2
		/// accumulator, 3 memory, 4/5 short/long conditional branch, 6 immediate only, 7-10 16-bit
		/// arithmetic/compare/load/store, 11 JMP, 12 JSR, 13 LEA, 14 EXG/TFR, 15 push/pull, 16
		/// SWI2/SWI3, 17/18 BRA/BSR and their long forms, 19 conditionals. Address modes are added
		/// to the base: LDA 0x86 becomes 0x96 direct, 0xA6 indexed and 0xB6 extended.
		/// </summary>
		private Dictionary<string, int[]> Standard = new Dictionary<string, int[]>()
		{
			{"ABX", new int[] {0x3A,  1}}, //inherent
			{"ADCA", new int[] {0x89, 2}}, //8bit immediate,direct,extend,index
			{"ADCB", new int[] {0xC9, 2}}, //8bit immediate,direct,extend,index
			{"ADDA", new int[] {0x8B, 2}}, //8bit immediate,direct,extend,index
			{"ADDB", new int[] {0xCB, 2}}, //8bit immediate,direct,extend,index
			{"ADDD", new int[] {0xC3, 7}}, //16bit immediate,direct,extend,index
			{"ANDA", new int[] {0x84, 2}}, //8bit immediate,direct,extend,index
			{"ANDB", new int[] {0xC4, 2}}, //8bit immediate,direct,extend,index
			{"ANDCC", new int[] {0x1C, 6}}, //8bit
			{"ASLA", new int[] {0x48, 1}}, //inherent
			{"ASLB", new int[] {0x58, 1}}, //inherent
			{"ASL", new int[] {0x08, 3}}, //direct,extend,index
			{"ASRA", new int[] {0x47, 1}}, //inherent
			{"ASRB", new int[] {0x57, 1}}, //inherent
			{"ASR", new int[] {0x07, 3}}, //direct,extend,index
			{"BCC", new int[] {0x24, 4}}, //byte_or_word
			{"LBCC", new int[] {0x24, 5}}, //byte_or_word
			{"BCS", new int[] {0x25, 4}}, //byte_or_word
			{"LBCS", new int[] {0x25, 5}}, //byte_or_word
			{"BEQ", new int[] {0x27, 4}}, //byte_or_word
			{"LBEQ", new int[] {0x27, 5}}, //byte_or_word
			{"BGE", new int[] {0x2C, 4}}, //byte_or_word
			{"LBGE", new int[] {0x2C, 5}}, //byte_or_word
			{"BGT", new int[] {0x2E, 4}}, //byte_or_word
			{"LBGT", new int[] {0x2E, 5}}, //byte_or_word
			{"BHI", new int[] {0x22, 4}}, //byte_or_word
			{"LBHI", new int[] {0x22, 5}}, //byte_or_word
			{"BHS", new int[] {0x24, 4}}, //byte_or_word
			{"LBHS", new int[] {0x24, 5}}, //byte_or_word
			{"BITA", new int[] {0x85, 2}}, //8bit immediate,direct,extend,index
			{"BITB", new int[] {0xC5, 2}}, //8bit immediate,direct,extend,index
			{"BLE", new int[] {0x2F, 4}}, //byte_or_word
			{"LBLE", new int[] {0x2F, 5}}, //byte_or_word
			{"BLO", new int[] {0x25, 4}}, //byte_or_word
			{"LBLO", new int[] {0x25, 5}}, //byte_or_word
			{"BLS", new int[] {0x23, 4}}, //byte_or_word
			{"LBLS", new int[] {0x23, 5}}, //byte_or_word
			{"BLT", new int[] {0x2D, 4}}, //byte_or_word
			{"LBLT", new int[] {0x2D, 5}}, //byte_or_word
			{"BMI", new int[] {0x2B, 4}}, //byte_or_word
			{"LBMI", new int[] {0x2B, 5}}, //byte_or_word
			{"BNE", new int[] {0x26, 4}}, //byte_or_word
			{"LBNE", new int[] {0x26, 5}}, //byte_or_word
			{"BPL", new int[] {0x2A, 4}}, //byte_or_word
			{"LBPL", new int[] {0x2A, 5}}, //byte_or_word
			{"BRA", new int[] {0x20, 17}}, //byte_or_word
			{"LBRA", new int[] {0x16, 18}}, //byte_or_word
			{"BRN", new int[] {0x21, 4}}, //byte_or_word
			{"LBRN", new int[] {0x21, 5}}, //byte_or_word
			{"BSR", new int[] {0x8D, 17}}, //byte_or_word
			{"LBSR", new int[] {0x17, 18}}, //byte_or_word
			{"BSZ", new int[] {0xFF,  0}}, //m.define
			{"BVC", new int[] {0x28, 4}}, //byte_or_word
			{"LBVC", new int[] {0x28, 5}}, //byte_or_word
			{"BVS", new int[] {0x29, 4}}, //byte_or_word
			{"LBVS", new int[] {0x29, 5}}, //byte_or_word
			{"CLRA", new int[] {0x4F, 1}}, //inherent
			{"CLRB", new int[] {0x5F, 1}}, //inherent
			{"CLR", new int[] {0x0F, 3}}, //direct,extend,index
			{"CMPA", new int[] {0x81, 2}}, //8bit immediate,direct,extend,index
			{"CMPB", new int[] {0xC1, 2}}, //8bit immediate,direct,extend,index
			{"CMPD", new int[] {0x83, 8}}, //16bit immediate,direct,extend,index
			{"CMPS", new int[] {0x8C, 8}}, //16bit immediate,direct,extend,index
			{"CMPU", new int[] {0x83, 8}}, //16bit immediate,direct,extend,index
			{"CMPX", new int[] {0x8C, 8}}, //16bit immediate,direct,extend,index
			{"CMPY", new int[] {0x8C, 8}}, //16bit immediate,direct,extend,index
			{"COMA", new int[] {0x43, 1}}, //inherent
			{"COMB", new int[] {0x53, 1}}, //inherent
			{"COM", new int[] {0x03, 3}}, //direct,extend,index
			{"CWAI", new int[] {0x3C, 6}}, //8bit
			{"DAA", new int[] {0x19, 1}}, //inherent
			{"DECA", new int[] {0x4A, 1}}, //inherent
			{"DECB", new int[] {0x5A, 1}}, //inherent
			{"DEC", new int[] {0x0A, 3}}, //direct,extend,index
			{"ELSE", new int[] {0xFF, 19}}, //common_only
			{"EMOD", new int[] {0xFF, 0}}, //EMOD
			{"EORA", new int[] {0x88, 2}}, //8bit immediate,direct,extend,index
			{"EORB", new int[] {0xC8, 2}}, //8bit immediate,direct,extend,index
			{"ENDC",  new int[] {0xFF, 19}}, //common_only
			{"ENDIF", new int[] {0xFF, 19}}, //common_only
			{"ENDM", new int[] {0xFF, 0}}, //m.define
			{"ENDP", new int[] {0xFF, 0}}, //ENDP
			{"END", new int[] {0xFF, 0}}, //ENDP
			{"EQU", new int[] {0xFF, 0}}, //pseudo
			{"EXG", new int[] {0x1E, 14}}, //exg_tfr
			{"FCB", new int[] {0xFF, 0}}, //pseudo
			{"FCC", new int[] {0xFF, 0}}, //pseudo
			{"FCN", new int[] {0xFF, 0}}, //pseudo
			{"FCS", new int[] {0xFF, 0}}, //pseudo
			{"FDB", new int[] {0xFF, 0}}, //pseudo
			{"FQB", new int[] {0xFF, 0}}, //pseudo
			{"IF",  new int[] {0xFF, 19}}, //if
			{"IFEQ", new int[] {0xFF, 19}}, //if
			{"IFGE", new int[] {0xFF, 19}}, //if
			{"IFGT", new int[] {0xFF, 19}}, //if
			{"IFLE", new int[] {0xFF, 19}}, //if
			{"IFLT", new int[] {0xFF, 19}}, //if
			{"IFNE", new int[] {0xFF, 19}}, //if
			{"IFP1", new int[] {0xFF, 19}}, //if
			{"INCA", new int[] {0x4C, 1}}, //inherent
			{"INCB", new int[] {0x5C, 1}}, //inherent
			{"INC", new int[] {0x0C, 3}}, //direct,extend,index
			{"JMP", new int[] {0x0E, 11}}, //direct,extend,index
			{"JSR", new int[] {0x9D, 12}}, //direct,extend,index
			{"LDA", new int[] {0x86, 2}}, //8bit immediate,direct,extend,index
			{"LDB", new int[] {0xC6, 2}}, //8bit immediate,direct,extend,index
			{"LDD", new int[] {0xCC, 9}}, //16bit immediate,direct,extend,index
			{"LDS", new int[] {0xCE, 9}}, //16bit immediate,direct,extend,index
			{"LDU", new int[] {0xCE, 9}}, //16bit immediate,direct,extend,index
			{"LDX", new int[] {0x8E, 9}}, //16bit immediate,direct,extend,index
			{"LDY", new int[] {0x8E, 9}}, //16bit immediate,direct,extend,index
			{"LEAS", new int[] {0x32, 13}}, //leas,u
			{"LEAU", new int[] {0x33, 13}}, //leas,u
			{"LEAX", new int[] {0x30, 13}}, //leax,y
			{"LEAY", new int[] {0x31, 13}}, //leax,y
			{"LIB", new int[] {0xFF, 0}}, //m.lib
			{"LSLA", new int[] {0x48, 1}}, //inherent
			{"LSLB", new int[] {0x58, 1}}, //inherent
			{"LSL", new int[] {0x08, 3}}, //direct,extend,index
			{"LSRA", new int[] {0x44, 1}}, //inherent
			{"LSRB", new int[] {0x54, 1}}, //inherent
			{"LSR", new int[] {0x04, 3}}, //direct,extend,index
			{"MACRO", new int[]  {0xFF, 0}}, //m.define
			{"MOD",  new int[] {0xFF, 0}}, //EMOD
			{"MUL", new int[] {0x3D, 1}}, //inherent
			{"NAM", new int[] {0xFF, 0}}, //common
			{"NEGA", new int[] {0x40, 1}}, //inherent
			{"NEGB", new int[] {0x50, 1}}, //inherent
			{"NEG", new int[] {0x00, 3}}, //direct,extend,index
			{"NOP", new int[] {0x12, 1}}, //inherent
			{"OPT", new int[] {0xFF, 0}}, //common
			{"ORA", new int[] {0x8A, 2}}, //8bit immediate,direct,extend,index
			{"ORB", new int[] {0xCA, 2}}, //8bit immediate,direct,extend,index
			{"ORG", new int[] {0xFF, 0}}, //pseudo
			{"ORCC", new int[] {0x1A, 6}}, //8bit
			{"OS9", new int[] {0xFF, 0}}, //pseudo
			{"PAG", new int[] {0xFF, 0}}, //pseudo
			{"PROC", new int[] {0xFF, 0}}, //pseudo
			{"PSHS", new int[] {0x34, 15}}, //pshs,u
			{"PSHU", new int[] {0x36, 15}}, //pshs,u
			{"PULS", new int[] {0x35, 15}}, //puls,u
			{"PULU", new int[] {0x37, 15}}, //puls,u
			{"RMB", new int[] {0xFF, 0}}, //pseudo
			{"ROLA", new int[] {0x49, 1}}, //inherent
			{"ROLB", new int[] {0x59, 1}}, //inherent
			{"ROL", new int[] {0x09, 3}}, //direct,extend,index
			{"RORA", new int[] {0x46, 1}}, //inherent
			{"RORB", new int[] {0x56, 1}}, //inherent
			{"ROR", new int[] {0x06, 3}}, //direct,extend,index
			{"RTI", new int[] {0x3B, 1}}, //inherent
			{"RTS", new int[] {0x39, 1}}, //inherent
			{"SBCA", new int[] {0x82, 2}}, //8bit immediate,direct,extend,index
			{"SBCB", new int[] {0xC2, 2}}, //8bit immediate,direct,extend,index
			{"SET", new int[] {0xFF, 0}}, //pseudo
			{"SETDP", new int[] {0xFF, 0}}, //pseudo
			{"SEX", new int[] {0x1D, 1}}, //inherent
			{"SPC", new int[] {0xFF, 0}}, //common
			{"STA", new int[] {0x97, 10}}, //8bit direct,extend,index
			{"STB", new int[] {0xD7, 10}}, //8bit direct,extend,index
			{"STD", new int[] {0xDD, 10}}, //16bit direct,extend,index
			{"STS", new int[] {0xDF, 10}}, //16bit direct,extend,index
			{"STU", new int[] {0xDF, 10}}, //16bit direct,extend,index
			{"STX", new int[] {0x9F, 10}}, //16bit direct,extend,index
			{"STY", new int[] {0x9F, 10}}, //16bit direct,extend,index
			{"SUBA", new int[] {0x80, 2}}, //8bit immediate,direct,extend,index
			{"SUBB", new int[] {0xC0, 2}}, //8bit immediate,direct,extend,index
			{"SUBD", new int[] {0x83, 7}}, //16bit immediate,direct,extend,index
			{"SWI", new int[] {0x3F, 1}}, //inherent
			{"SWI2", new int[] {0x3F, 16}}, //inherent
			{"SWI3", new int[] {0x3F, 16}}, //inherent
			{"SYNC", new int[] {0x13, 1}}, //inherent
			{"TFR", new int[] {0x1F, 14}}, //exg_tfr
			{"TSTA", new int[] {0x4D, 1}}, //inherent
			{"TSTB", new int[] {0x5D, 1}}, //inherent
			{"TST", new int[] {0x0D, 3}}, //direct,extend,index
			{"TTL",  new int[] {0xFF, 0}}, //common
			{"USE",  new int[] {0xFF, 0}} //m.lib
		};
		/// <summary>
		/// Extra mnemonics in the same {opcode, category} layout, merged into Mnemonic only when
		/// EnableUndefinedInstructions is true.
		/// </summary>
		private Dictionary<string, int[]> Undefined = new Dictionary<string, int[]>()
		{
			{"ANDCC2", new int[] {0x38, 6}}, //8bit
			{"ASLCC", new int[] {0x18, 1}}, //inherent
			{"CLCA", new int[] {0x4E, 1}}, //inherent
			{"CLCB", new int[] {0x5E, 1}}, //inherent
			{"DCC", new int[] {0x0B, 3}}, //direct,extend,index
			{"DCCA", new int[] {0x4B, 1}}, //inherent
			{"DCCB", new int[] {0x5B, 1}}, //inherent
			{"FLAG", new int[] {0x87, 6}}, //8bit immediate
			{"FLAG2", new int[] {0xC7, 6}}, //8bit immediate
			{"FLAG3", new int[] {0x8F, 6}}, //8bit immediate
			{"FLAG4", new int[] {0xCF, 6}}, //8bit immediate
			{"HCF", new int[] {0x14, 1}}, //inherent
			{"HCF2", new int[] {0x15, 1}}, //inherent
			{"HCF3", new int[] {0xCD, 1}}, //inherent
			{"LSRA2", new int[] {0x45, 1}}, //inherent
			{"LSRB2", new int[] {0x55, 1}}, //inherent
			{"LSR2", new int[] {0x05, 3}}, //direct,extend,index
			{"NEGA2", new int[] {0x41, 1}}, //inherent
			{"NEGB2", new int[] {0x51, 1}}, //inherent
			{"NEG2", new int[] {0x01, 3}}, //direct,extend,index
			{"NGCA", new int[] {0x42, 1}}, //inherent
			{"NGCB", new int[] {0x52, 1}}, //inherent
			{"NGC", new int[] {0x02, 3}}, //direct,extend,index
			{"NOP2", new int[] {0x1B, 1}}, //inherent
			{"RST", new int[] {0x3E, 1}} //inherent
		};
		#region define
		/// <summary>
		/// メッセージ
		/// </summary>
		private const int MESSAGE = 0;
		/// <summary>
		/// 警告
		/// </summary>
		private const int WARNING = -1;
		/// <summary>
		/// エラー
		/// </summary>
		private const int ERROR = -2;
		//*** エラーコード ****
		private const int 未定義命令 = 10;
		private const int ラベル重複定義 = 21;
		private const int ラベル不正 = 22;
		private const int 式不正 = 80;
		private const int 値不正 = 82;
		private const int ORG不正 = 60;
		private const int 命令不正 = 62;
		private const int 処理不正 = 64;
		private const int 条件命令不正 = 66;
		private const int ファイル処理不正 = 68;
		private const int ブランチ不正 = 70;
		private const int アドレッシング不正 = 12;
		private const int レジスタ不正 = 40;
		private const int オペランド不正 = 30;
		private const int インデックス不正 = 32;
		private const int ブランチ警告 = 72;
		private const int ブランチ最適化 = 74;
		private const int マクロ不正 = 24;
		#endregion
		/// <summary>
		/// One recorded diagnostic. Line is the index in the expanded source, Type is MESSAGE,
		/// WARNING or ERROR, and Code is one of the codes above.
		/// </summary>
		public class ErrorInfo
		{
			public int Line, Code, Type;
			public string Message = "";
		}
		/// <summary>
		/// One conditional level. IsAssemble tells whether its lines are assembled, and IsElse
		/// records that an ELSE was seen, so a second one is rejected.
		/// </summary>
		private class StackIf
		{
			internal bool IsElse;
			internal bool IsAssemble = true;
		}
		/// <summary>
		/// Parsed indexed operand. offset holds a size of 8 or 16 forced by a '&lt;' or '&gt;'
		/// prefix, or 0; Param1 is the offset or accumulator text and Param2 the register.
		/// </summary>
		private class IndexInfo
		{
			public IndexMode Mode;
			public bool Indirect;
			public int offset;
			public string Param1 = "", Param2 = "";
		}
		#region Token, Tokens
		/// <summary>
		/// Token kinds produced by ExpAnalysis; each parser level tests for its own operator kind.
		/// </summary>
		private enum Type
		{
			Label = 10,
			NumberLiteral = 20,
			StringConst = 22,
			Operator = 30,
			ShiftOperator = 32,
			EqualOperator = 34,
			ComparisonOperator = 35,
			LogicalOperator = 36,
			Parenthesis = 40,
			Other = 90,
			Eof = 99
		}
		/// <summary>
		/// Equality, hashing and ordering go by Key only, a sequence number assigned by Tokens;
		/// Text and Value play no part in them.
		/// </summary>
		private class Token : IComparable, IComparable<Token>
		{
			public string Text;
			public Type Type;
			public int Value;
			private int Key;
			public Token(int key, string text, Asm09Lib.Type type, int val)
			{
				Key = key;
				Text = text;
				Type = type;
				Value = val;
			}
			/// <summary>
			/// Builds the end-of-input token that Tokens returns for any position outside the list,
			/// so the parser sees Eof instead of an exception.
			/// </summary>
			public Token(int key)
			{
				Key = key;
				Text = "eof";
				Type = Type.Eof;
			}
			public override bool Equals(object obj)
			{
				if (obj == null || GetType() != obj.GetType())
				{
					return false;
				}
				Token s = (Token)obj;
				return Key.Equals(s.Key);
			}
			public override int GetHashCode()
			{
				return Key;
			}
			public int CompareTo(Token other)
			{
				// If other is not a valid object reference, this instance is greater.
				if (other == null)
				{
					return 1;
				}
				return Key.CompareTo(other.Key);
			}
			public int CompareTo(Object obj)
			{
				if (obj == null)
				{
					return 1;
				}
				if (GetType() != obj.GetType())
				{
					throw new ArgumentException(AsmMsg.TypeUnmatch, obj.GetType().ToString());
				}
				return CompareTo((Token)obj);
			}
		}
		/// <summary>
		/// Cursor over an ArrayList of tokens for the recursive-descent evaluator; Pos starts at 0
		/// and is advanced by MoveNext.
		/// </summary>
		private class Tokens : ICollection
		{
			private int indexkey;
			private int pos;
			private ArrayList _list = new ArrayList();
			public Tokens()
			{
				_list.Clear();
				pos = 0;
			}
			void ICollection.CopyTo(Array list, int index)
			{
				foreach (Object s in _list)
				{
					list.SetValue(s, index);
					index++;
				}
			}
			int ICollection.Count
			{
				get
				{
					return _list.Count;
				}
			}
			object ICollection.SyncRoot
			{
				get
				{
					return this;
				}
			}
			bool ICollection.IsSynchronized
			{
				get
				{
					return false;
				}
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return new Enumerator(_list);
			}
			/// <summary>
			/// An out-of-range index gives a fresh Eof token rather than throwing.
			/// </summary>
			public Token this[int index]
			{
				get
				{
					if (index >= _list.Count || index < 0)
					{
						return new Token(0);
					}
					return (Token)_list[index];
				}
			}
			public int Pos
			{
				get
				{
					return pos;
				}
				set
				{
					pos = value;
				}
			}
			public void Add(string text, Type type)
			{
				Token it = new Token(indexkey++, text, type, 0);
				_list.Add(it);
			}
			public void Add(string text, Type type, int val)
			{
				Token it = new Token(indexkey++, text, type, val);
				_list.Add(it);
			}
			/// <summary>
			/// Copies the token under a new key from this list's counter, so keys stay unique and
			/// ordered within one list.
			/// </summary>
			public void Add(Token t)
			{
				Token it = new Token(indexkey++, t.Text, t.Type, t.Value);
				_list.Add(it);
			}
			public void Add(Tokens list)
			{
				foreach (Token t in list)
				{
					this.Add(t);
				}
			}
			public void Clear()
			{
				_list.Clear();
				pos = 0;
			}
			public int Count()
			{
				return _list.Count;
			}
			public Token Current()
			{
				if (pos < 0 || pos >= _list.Count)
				{
					return new Token(0);
				}
				return (Token)_list[pos];
			}
			public Token NextToken()
			{
				if (pos + 1 < 0 || pos + 1 >= _list.Count)
				{
					return new Token(0);
				}
				return (Token)_list[pos + 1];
			}
			/// <summary>
			/// Stops at Count, where Current yields Eof; further calls leave Pos at Count.
			/// </summary>
			public int MoveNext()
			{
				if (++pos >= _list.Count)
				{
					pos = _list.Count;
				}
				return pos;
			}
			public bool IsToken(Type type, string text)
			{
				if (Current().Type == type && Current().Text.Equals(text))
				{
					return true;
				}
				return false;
			}
			public bool IsToken(Type type)
			{
				if (Current().Type == type)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Enumerator over the list given at construction; Current throws before the first MoveNext
		/// and after the last element.
		/// </summary>
		private class Enumerator : IEnumerator
		{
			private int _cursor;
			private ArrayList _list = new ArrayList();
			public Enumerator()
			{
			}
			public Enumerator(ArrayList list)
			{
				_cursor = -1;
				_list = list;
			}
			void IEnumerator.Reset()
			{
				_cursor = -1;
			}
			bool IEnumerator.MoveNext()
			{
				if (_cursor < _list.Count)
				{
					_cursor++;
				}
				return (_cursor != _list.Count);
			}
			object IEnumerator.Current
			{
				get
				{
					if (_cursor < 0 || _cursor == _list.Count)
					{
						throw new InvalidOperationException();
					}
					return _list[_cursor];
				}
			}
		}
		#endregion
		/// <summary>
		/// Result of GetAddressing. ExtOrDirect means no prefix was written, and the handler picks
		/// direct or extended from the value and DP.
		/// </summary>
		private enum Addressing
		{
			Inhelent = 0,
			Direct = 1,
			Extend = 2,
			Immediate = 3,
			Index = 4,
			Relative = 5,
			ExtInDirect = 6,
			ExtOrDirect = 7
		}
		/// <summary>
		/// Indexed forms recognised by IndexAnalysis: ',R'; 'n,R'; 'A,R', 'B,R' and 'D,R'; ',R+'
		/// and ',R++'; ',-R' and ',--R'; and 'n,PC' or 'n,PCR'.
		/// </summary>
		private enum IndexMode
		{
			ZeroOffset = 0,
			ConstantOffset = 1,
			AccumuOffset = 2,
			AutoInc = 3,
			AutoInc2 = 4,
			AutoDec = 5,
			AutoDec2 = 6,
			PCR = 7
		}
		/// <summary>
		/// アセンブルする。
		/// </summary>
		/// <param name="source">ソース行配列</param>
		/// <param name="binary">バイナリ配列</param>
		/// <returns>エラーコード</returns>
		public int Execute(string[] source, out byte[] binary)
		{
			// 最適化１パス無、大文字小文字区別
			return Execute(source, out binary, false);
		}
		/// <summary>
		/// アセンブルする。
		/// </summary>
		/// <param name="source">ソース行配列</param>
		/// <param name="binary">バイナリ配列</param>
		/// <param name="optimize">最適化の有無</param>
		/// <returns>エラーコード</returns>
		public int Execute(string[] source, out byte[] binary, bool optimize)
		{
			// ファイルは漢字O.K
			return _Execute(source, out binary, optimize, true, false, true, false);
		}
		/// <summary>
		/// アセンブルする。
		/// </summary>
		/// <param name="source">ソース行配列</param>
		/// <param name="binary">バイナリ配列</param>
		/// <param name="optimize">最適化の有無</param>
		/// <param name="iscase">大文字小文字の区別</param>
		/// <returns>エラーコード</returns>
		public int Execute(string[] source, out byte[] binary, bool optimize, bool iscase)
		{
			// ファイルは漢字O.K
			return _Execute(source, out binary, optimize, true, false, iscase, false);
		}
		/// <summary>
		/// OS-9拡張仕様でアセンブルする。
		/// </summary>
		/// <param name="source">ソース行配列</param>
		/// <param name="binary">バイナリ配列</param>
		/// <param name="optimize">最適化の有無</param>
		/// <param name="iscase">大文字小文字の区別</param>
		/// <returns>エラーコード</returns>
		public int ExecuteOs9(string[] source, out byte[] binary, bool optimize, bool iscase)
		{
			// OS-9 mode enables MOD, EMOD and OS9, makes '.' mean the data counter, places RMB
			// labels on DC, and stops Start and Entry from being taken from the first output.
			return _Execute(source, out binary, optimize, true, true, iscase, false);
		}
		/// <summary>
		/// Runs pass 0 for macros and pass 1 for labels, repeats Pass2 while label values keep
		/// changing, then runs one more Pass2 with IsLastPass set to produce the bytes, listing and
		/// errors. The result is ERROR if any entry is an error, otherwise WARNING if any is a
		/// warning, otherwise MESSAGE (0); MESSAGE entries leave it unchanged.
		/// </summary>
		private int _Execute(string[] source, out byte[] binary, bool optimize, bool kanji, bool os9, bool iscase, bool remove)
		{
			byte[] bin = new byte[0];
			int err = MESSAGE;
			int cnt = 0;
			IsOptimize = optimize;
			IsContinue = true;
			IsLastPass = false;
			IsKanji = kanji;
			IsOs9 = os9;
			IsCase = iscase;
			Start = 0;
			End = 0;
			Entry = 0;
			Array.Clear(Err, 0, Err.Length);
			Array.Resize(ref Err, 0);
			// The table is rebuilt on each run, so a change to EnableUndefinedInstructions takes
			// effect on the next Execute.
			SetMnemonic();
			Pass0(source);
			Pass1(source);
			// A failed include leaves IsFileErr set after Pass1. The settling loop is then
			// skipped, but the final pass below still runs to report errors.
			if (!IsFileErr)
			{
				// Each run clears IsContinue first, and any label whose value changes sets it
				// again. The loop stops after the first run in which every label kept its value,
				// or after maxcnt runs.
				while (cnt++ < maxcnt && IsContinue)
				{
					IsContinue = false;
					Pass2(source);
				}
				// Still unsettled after maxcnt runs: IsLastPass is raised early so AddErrorInfo
				// records the abort, with Line -1 because it belongs to no source line.
				if (IsContinue)
				{
					IsLastPass = true;
					Line = -1;
					AddErrorInfo(ERROR, 処理不正, AsmMsg.PassAborted);
					err = ERROR;
				}
			}
			// This last pass is also the one that reports labels whose values are still changing,
			// because Pass2 and AsmDirectives raise that error only when IsLastPass is set.
			IsLastPass = true;
			bin = Pass2(source);
			// PC points past the last emitted byte, so End is the last used address; with no
			// output it is Start - 1.
			End = PC - 1;
			foreach (ErrorInfo info in Err)
			{
				if (err == MESSAGE && info.Type == WARNING)
				{
					err = WARNING;
				}
				if (info.Type == ERROR)
				{
					err = ERROR;
				}
			}
			binary = bin;
			return err;
		}
		private void SetMnemonic()
		{
			// Starts from a copy of Standard, so adding the Undefined entries never changes the
			// shared table.
			Mnemonic = new Dictionary<string, int[]>(Standard);
			if (undefined)
			{
				foreach (KeyValuePair<string, int[]> kvp in Undefined)
				{
					Mnemonic.Add(kvp.Key, kvp.Value);
				}
			}
		}
		/// <summary>
		/// Tries the name as given, then each ';'-separated directory in libraryPath and finally
		/// the name's own directory part, adding a separator when one is missing. E.g. libraryPath
		/// 'lib' with name 'io.asm' tries 'io.asm', then 'lib' + separator + 'io.asm'. If nothing
		/// exists, the unquoted name is returned and the caller's read fails.
		/// </summary>
		private string GetFilePath(string fileName, string libraryPath)
		{
			// Quotes are removed, so a LIB operand written as "name" works.
			fileName = fileName.Trim(new[] { '"' });
			libraryPath = libraryPath + ";" + Path.GetDirectoryName(fileName) + ";";
			string[] dir;
			dir = libraryPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (File.Exists(fileName))
			{
				return fileName;
			}
			foreach (string path in dir)
			{
				string file = fileName;
				if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					if (!file.StartsWith(Path.DirectorySeparatorChar.ToString()))
					{
						file = Path.DirectorySeparatorChar + file;
					}
				}
				if (File.Exists(path + file))
				{
					return path + file;
				}
			}
			return fileName;
		}
		/// <summary>
		/// Splits macro call arguments on the given separators. Whitespace also ends a field, and a
		/// double-quoted run is copied without its quotes, so it may contain separators. 'A,"X,Y"'
		/// gives 'A' and 'X,Y'; 'A,' gives 'A' and an empty field; an empty or blank string gives
		/// no fields.
		/// </summary>
		private string[] Split(string str, char[] sep)
		{
			string[] list = new string[0];
			string field = "";
			int pos = 0;
			str = str.Trim();
			if (str.Equals(""))
			{
				return list;
			}
			while (pos < str.Length)
			{
				if (str[pos].Equals(' ') || str[pos].Equals('\t'))
				{
					if (!field.Equals(""))
					{
						Array.Resize(ref list, list.Length + 1);
						list[list.Length - 1] = field;
						field = "";
					}
					while (pos < str.Length && (str[pos].Equals(' ') || str[pos].Equals('\t')))
					{
						pos++;
					}
				}
				else if (str[pos].Equals('"'))
				{
					while (++pos < str.Length && !str[pos].Equals('"'))
					{
						field += str[pos].ToString();
					}
					// Steps past the closing quote; an unclosed quote simply runs to the end of
					// the string.
					pos++;
				}
				else if (sep.Contains(str[pos]))
				{
					Array.Resize(ref list, list.Length + 1);
					list[list.Length - 1] = field;
					field = "";
					pos++;
				}
				else
				{
					field += str[pos++].ToString();
				}
			}
			// The final field is kept when it is non-empty or when the last character was a
			// separator.
			if (!field.Equals("") || sep.Contains(str[str.Length - 1]))
			{
				Array.Resize(ref list, list.Length + 1);
				list[list.Length - 1] = field;
			}
			return list;
		}
		/// <summary>
		/// Records nothing before the last pass, so errors caused by labels not yet settled in
		/// earlier passes never appear. Inside skipped conditional code, only conditional-directive
		/// errors are kept. An entry with the same line, type and code as an existing one is
		/// dropped, so a check repeated on one line reports once.
		/// </summary>
		private void AddErrorInfo(int type, int code, string message)
		{
			if (!IsLastPass)
			{
				return;
			}
			if (!IsAssemble && code != 条件命令不正)
			{
				return;
			}
			bool exists = false;
			foreach (ErrorInfo info in Err)
			{
				if (info.Line == Line && info.Type == type && info.Code == code)
				{
					exists = true;
					break;
				}
			}
			if (!exists)
			{
				Array.Resize(ref Err, Err.Length + 1);
				Err[Err.Length - 1] = new ErrorInfo();
				Err[Err.Length - 1].Line = Line;
				Err[Err.Length - 1].Type = type;
				Err[Err.Length - 1].Code = code;
				Err[Err.Length - 1].Message = message;
			}
		}
		/// <summary>
		/// 指定した式を計算する。
		/// </summary>
		/// <param name="exp">式</param>
		/// <returns>計算結果</returns>
		public int Calc32(string exp)
		{
			// Parses the whole text. Tokens left over after a complete expression, as in '1 2',
			// are an error and give 0. Any exception while tokenising or evaluating, such as
			// division by zero or a decimal literal too large for Int32, also becomes an error and
			// 0.
			try
			{
				Tokens list = ExpAnalysis(exp);
				// Cleared before evaluation so callers can test IsUndefLabel right after this
				// call.
				IsUndefLabel = false;
				int value = CalcSub(ref list);
				if (!list.IsToken(Type.Eof))
				{
					AddErrorInfo(ERROR, 式不正, string.Format(AsmMsg.IncorrectFormula, exp));
					return 0;
				}
				return value;
			}
			catch (Exception e)
			{
				AddErrorInfo(ERROR, 式不正, e.Message);
				return 0;
			}
		}
		/// <summary>
		/// 指定した式を計算する。
		/// </summary>
		/// <param name="exp">式</param>
		/// <returns>計算結果</returns>
		public int Calc(string exp)
		{
			// Truncates to 16 bits with sign: 0x12345 becomes 0x2345 and 0xFFFF becomes -1. Byte
			// range checks elsewhere therefore see values in -32768..32767.
			return (short)Calc32(exp);
		}
		/// <summary>
		/// 指定した式を計算する。
		/// </summary>
		/// <param name="exp">式</param>
		/// <returns>計算結果</returns>
		public byte Calc8(string exp)
		{
			// Keeps only the low 8 bits.
			return (byte)Calc32(exp);
		}
		private int CalcSub(ref Tokens list)
		{
			// Entry of the recursive-descent evaluator. Precedence from lowest to highest is |, ^,
			// &, = and <>, comparisons, shifts, + and -, then * / and %, unary sign, and primaries
			// in Num. Each level works left to right, so '1+2*3<<1' is (1+(2*3))<<1 = 14.
			return LogicalOr(ref list);
		}
		private int LogicalOr(ref Tokens list)
		{
			int val = LogicalXor(ref list);
			while (list.IsToken(Type.LogicalOperator, "|"))
			{
				list.MoveNext();
				val |= LogicalXor(ref list);
			}
			return val;
		}
		private int LogicalXor(ref Tokens list)
		{
			int val = LogicalAnd(ref list);
			while (list.IsToken(Type.LogicalOperator, "^"))
			{
				list.MoveNext();
				val ^= LogicalAnd(ref list);
			}
			return val;
		}
		private int LogicalAnd(ref Tokens list)
		{
			int val = Equal(ref list);
			while (list.IsToken(Type.LogicalOperator, "&"))
			{
				list.MoveNext();
				val &= Equal(ref list);
			}
			return val;
		}
		private int Equal(ref Tokens list)
		{
			int val = Comparison(ref list);
			while (list.IsToken(Type.EqualOperator))
			{
				switch (list.Current().Text)
				{
					case "=":
						list.MoveNext();
						// Comparisons yield -1 for true and 0 for false, so results combine with
						// &, | and ! as all-ones masks: '3=3' is -1 and '!(3=3)' is 0.
						val = ((val == Comparison(ref list))) ? -1 : 0;
						break;
					case "<>":
						list.MoveNext();
						val = ((val != Comparison(ref list))) ? -1 : 0;
						break;
				}
			}
			return val;
		}
		private int Comparison(ref Tokens list)
		{
			int val = Shift(ref list);
			while (list.IsToken(Type.ComparisonOperator))
			{
				switch (list.Current().Text)
				{
					case ">":
						list.MoveNext();
						val = ((val > Shift(ref list))) ? -1 : 0;
						break;
					case "<":
						list.MoveNext();
						val = ((val < Shift(ref list))) ? -1 : 0;
						break;
					case ">=":
						list.MoveNext();
						val = ((val >= Shift(ref list))) ? -1 : 0;
						break;
					case "<=":
						list.MoveNext();
						val = ((val <= Shift(ref list))) ? -1 : 0;
						break;
				}
			}
			return val;
		}
		private int Shift(ref Tokens list)
		{
			int val = AddSub(ref list);
			while (list.IsToken(Type.ShiftOperator))
			{
				switch (list.Current().Text)
				{
					case "<<":
						list.MoveNext();
						// Shift counts follow C# int rules, so only the low five bits of the count
						// are used.
						val <<= AddSub(ref list);
						break;
					case ">>":
						list.MoveNext();
						val >>= AddSub(ref list);
						break;
				}
			}
			return val;
		}
		private int AddSub(ref Tokens list)
		{
			int val = MulDiv(ref list);
			while (list.IsToken(Type.Operator, "+") || list.IsToken(Type.Operator, "-"))
			{
				switch (list.Current().Text)
				{
					case "+":
						list.MoveNext();
						val += MulDiv(ref list);
						break;
					case "-":
						list.MoveNext();
						val -= MulDiv(ref list);
						break;
				}
			}
			return val;
		}
		private int MulDiv(ref Tokens list)
		{
			int val = Sign(ref list);
			while (list.IsToken(Type.Operator, "*") || list.IsToken(Type.Operator, "/") || list.IsToken(Type.Operator, "%"))
			{
				switch (list.Current().Text)
				{
					case "*":
						list.MoveNext();
						val *= Sign(ref list);
						break;
					case "/":
						list.MoveNext();
						// A zero divisor throws, and Calc32 turns that into an expression error
						// with result 0.
						val /= Sign(ref list);
						break;
					case "%":
						list.MoveNext();
						val %= Sign(ref list);
						break;
				}
			}
			return val;
		}
		/// <summary>
		/// A leading sign applies only to the next primary, so '-2*3' is (-2)*3. In '--2' the
		/// second '-' reaches Num and is reported.
		/// </summary>
		private int Sign(ref Tokens list)
		{
			int val = 0;
			switch (list.Current().Text)
			{
				case "+":
					list.MoveNext();
					val = Num(ref list);
					break;
				case "-":
					list.MoveNext();
					val = Num(ref list) * -1;
					break;
				default:
					val = Num(ref list);
					break;
			}
			return val;
		}
		/// <summary>
		/// Reads one primary and advances past it. The exception is '!', which applies ~ to the
		/// whole rest of the expression, so '!0+1' is ~(0+1) = -2.
		/// </summary>
		private int Num(ref Tokens list)
		{
			int val = 0;
			switch (list.Current().Type)
			{
				case Type.NumberLiteral:
					val = list.Current().Value;
					break;
				case Type.StringConst:
					try
					{
						string s = list.Current().Text;
						// 'c form: the value is the first encoded byte of the character after the
						// quote, so 'A gives 0x41.
						if (s[0].Equals('\''))
						{
							val = Encoding.GetEncoding(IsKanji ? "shift_jis" : "windows-1252").GetBytes(s[1].ToString())[0];
						}
						else
						{
							// "..." form: the value is the last two encoded bytes, high byte
							// first, so "AB" and "XAB" are both 0x4142. A single byte gives that
							// byte, and an empty string makes b[0] throw, which is reported as an
							// incorrect formula.
							s = s.TrimEnd(new[] { '"' }).Substring(1);
							byte[] b = Encoding.GetEncoding(IsKanji ? "shift_jis" : "windows-1252").GetBytes(s);
							if (b.Length < 2)
							{
								val = b[0];
							}
							else
							{
								val = b[b.Length - 2] * 0x100 + b[b.Length - 1];
							}
						}
					}
					catch (Exception)
					{
						throw new Exception(string.Format(AsmMsg.IncorrectFormula, list.Current().Text));
					}
					break;
				case Type.Operator:
					if (list.Current().Text.Equals("*"))
					{
						// '*' as an operand is the address at the start of the current line, not
						// the running PC.
						val = beforePC;
						break;
					}
					goto default;
				case Type.Other:
					if (list.Current().Text.Equals(".") && IsOs9)
					{
						// '.' means the data counter only in OS-9 mode; otherwise it falls through
						// to the error below.
						val = beforeDC;
						break;
					}
					goto default;
				case Type.Label:
					val = GetLabelValue(list.Current().Text);
					break;
				case Type.LogicalOperator:
					if (list.IsToken(Type.LogicalOperator, "!"))
					{
						list.MoveNext();
						return ~CalcSub(ref list);
					}
					goto default;
				case Type.Parenthesis:
					if (list.Current().Text.Equals("("))
					{
						list.MoveNext();
						val = CalcSub(ref list);
						if (list.IsToken(Type.Parenthesis, ")"))
						{
							break;
						}
						// A missing ')' reports an error and returns 0 without advancing.
						AddErrorInfo(ERROR, 式不正, AsmMsg.IncorrectParentheses);
						return 0;
					}
					goto default;
				default:
					// An unknown token is reported but still skipped, so evaluation continues with
					// 0 in its place.
					AddErrorInfo(ERROR, 式不正, string.Format(AsmMsg.IncorrectFormula, list.Current().Text));
					break;
			}
			list.MoveNext();
			return val;
		}
		/// <summary>
		/// Builds the lookup key the same way AddLabel stores it, with case folding and the '@'
		/// prefix. Before Pass2 a missing label silently yields 0; in Pass2 it is an error. In
		/// Pass2, a label that is in the table but not yet met in this pass is a forward reference.
		/// It returns last pass's value but is flagged undefined unless optimizing outside a
		/// condition, which pushes size choices to the long forms.
		/// </summary>
		private int GetLabelValue(string label)
		{
			int value = 0;
			string lb = IsCase ? label : label.ToUpper();
			if (lb.StartsWith("@"))
			{
				lb = location + lb;
			}
			if (!LabelTable.TryGetValue(lb, out value))
			{
				if (Pass < 2)
				{
					IsUndefLabel = true;
					return 0;
				}
				AddErrorInfo(ERROR, 式不正, string.Format(AsmMsg.UndefinedLabel, label));
				IsUndefLabel = true;
				return 0;
			}
			if (Pass > 1)
			{
				if (!LabelList.Contains(lb))
				{
					if (!IsOptimize || IsCond)
					{
						IsUndefLabel = true;
					}
				}
			}
			return value;
		}
		/// <summary>
		/// LowByte sits at offset 0 and HighByte at offset 1 over Word. On a little-endian host,
		/// shifting Word therefore carries bits between the two bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		struct Union
		{
			[FieldOffset(0)]
			public byte LowByte;
			[FieldOffset(1)]
			public byte HighByte;
			[FieldOffset(0)]
			public ushort Word;
		};
		/// <summary>
		/// Folds one byte into a 24-bit CRC kept in crc[0..2], most significant byte first. Pass2
		/// starts the CRC at FF FF FF for the bytes from MOD through EMOD and appends the
		/// complemented result.
		/// </summary>
		private void CalcCRC(byte a, ref byte[] crc)
		{
			byte ax;
			Union ud = new Union();

			ax = (byte)(a ^ crc[0]);
			crc[0] = crc[1];
			crc[1] = crc[2];
			ud.HighByte = 0;
			ud.LowByte = ax;

			ud.Word <<= 1;
			ud.HighByte ^= crc[1];
			crc[1] = ud.HighByte;
			crc[2] = ud.LowByte;


			ud.LowByte = 0;
			ud.HighByte = ax;
			ud.Word >>= 2;
			ud.HighByte ^= crc[1];
			ud.LowByte ^= crc[2];
			crc[1] = ud.HighByte;
			crc[2] = ud.LowByte;

			// These three shift-and-XOR steps leave in bit 7 the XOR of all eight bits of ax,
			// which is its parity. Odd parity applies the final XORs into crc[0] and crc[2].
			ud.HighByte = (byte)(ax << 1);
			ud.HighByte ^= ax;
			ax = ud.HighByte;
			ud.HighByte <<= 2;
			ud.HighByte ^= ax;
			ax = ud.HighByte;
			ud.HighByte <<= 4;
			ud.HighByte ^= ax;
			if (ud.HighByte >= 0x80)
			{
				ud.HighByte = 0x80;
				ud.LowByte = 0x21;
				ud.HighByte ^= crc[0];
				crc[0] = ud.HighByte;
				ud.LowByte ^= crc[2];
				crc[2] = ud.LowByte;
			}
		}
		#region プロパティ

		/// <summary>
		/// プログラムスタートアドレスを取得する。
		/// </summary>
		public short StartAddress
		{
			get
			{
				// Reported as 16-bit signed, so addresses from 0x8000 up read as negative numbers;
				// the same holds for the two properties below.
				return (short)Start;
			}
		}
		/// <summary>
		/// プログラムエンドアドレスを取得する。
		/// </summary>
		public short EndAddress
		{
			get
			{
				return (short)End;
			}
		}
		/// <summary>
		/// プログラムエントリーアドレスを取得する。
		/// </summary>
		public short EntryAddress
		{
			get
			{
				return (short)Entry;
			}
		}
		/// <summary>
		/// エラー、警告情報を取得する。
		/// </summary>
		public ErrorInfo[] ErrorInformation
		{
			get
			{
				// Returns the live array; the next Execute builds a new one.
				return Err;
			}
		}
		/// <summary>
		/// ラベル情報を取得する。
		/// </summary>
		public Dictionary<string, int> LabelInformation
		{
			get
			{
				// Leaves out every key that contains '@', i.e. the procedure-local labels.
				return LabelTable.Where(kvp => !kvp.Key.Contains("@")).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			}
		}
		/// <summary>
		/// アセンブルリストを取得する。
		/// </summary>
		public string[] AssembleList
		{
			get
			{
				string[] list = new string[AsmList.Count];
				for (int i = 0; i < AsmList.Count; i++)
				{
					list[i] = AsmList[i];
				}
				return list;
			}
		}
		/// <summary>
		/// ライブラリ、又はインクルードするファイル位置のパスを取得又は設定する。
		/// </summary>
		public string LibraryPath
		{
			get
			{
				return libPath;
			}
			set
			{
				libPath = value;
			}
		}
		/// <summary>
		/// アセンブルのリトライ回数を取得又は設定する。
		/// </summary>
		public int MaxNumberOfAssembly
		{
			get
			{
				return maxcnt;
			}
			set
			{
				// A value of 0 or less skips the settling loop, and because IsContinue starts
				// true, every assembly then ends with the pass-aborted error.
				maxcnt = value;
			}
		}
		/// <summary>
		/// 未定義命令を認めるか否かを指定する。
		/// </summary>
		public bool EnableUndefinedInstructions
		{
			get
			{
				return undefined;
			}
			set
			{
				// Read by SetMnemonic at the start of each Execute.
				undefined = value;
			}
		}
		#endregion
		/// <summary>
		/// Motorola Sフォーマットの読み込みを行う。
		/// </summary>
		/// <param name="textFile">ファイル名</param>
		/// <param name="start">先頭アドレス参照渡し</param>
		/// <param name="entry">オートスタートアドレス参照渡し</param>
		/// <param name="header">ヘッダー参照渡し</param>
		/// <returns>バイナリ配列</returns>
		public byte[] ReadMotorolaS(string textFile, ref int start, ref int entry, ref string header)
		{
			using StreamReader sr = new StreamReader(textFile, Encoding.GetEncoding("shift_jis"));
			// Reads S0 (header text), S1 (16-bit address plus data) and S9 (entry) records; any
			// other record type or a bad checksum throws. Data bytes are appended in file order,
			// with zeros filled in when a record's address jumps forward. E.g. 4 bytes at $1000
			// followed by a record at $1008 leave 4 zero bytes between them.
			byte[] bin = new byte[0];
			string line;
			int pos = 0;
			int len, addr;
			byte cs;
			bool IsFirst = false;
			int i;
			while (true)
			{
				line = sr.ReadLine();
				if (line == null)
					break;
				switch (line.Substring(0, 2))
				{
					case "S0":
						byte[] sb = new byte[0];
						int j;
						Encoding enc = Encoding.GetEncoding("Shift_JIS");
						// The count covers the two address bytes, the data and the checksum, hence
						// len - 3 data bytes.
						len = Convert.ToInt32(line.Substring(2, 2), 16);
						addr = Convert.ToInt32(line.Substring(4, 4), 16);
						cs = (byte)(len + (addr >> 8) + (addr % 0x100));
						for (j = 0; j < (len - 3); j++)
						{
							Array.Resize(ref sb, sb.Length + 1);
							sb[j] = Convert.ToByte(line.Substring(j * 2 + 8, 2), 16);
							cs += Convert.ToByte(line.Substring(j * 2 + 8, 2), 16);
						}
						header = enc.GetString(sb).TrimEnd(null);
						// The checksum is the ones' complement of the low byte of the sum of the
						// count, address and data bytes, compared as two upper-case hex digits at
						// the end of the line.
						cs = (byte)(0xff - cs);
						if (line.EndsWith(cs.ToString("X2")))
						{
							continue;
						}
						throw new Exception(string.Format(AsmMsg.BadCheckSum, textFile));
					case "S1":
						len = Convert.ToInt32(line.Substring(2, 2), 16);
						addr = Convert.ToInt32(line.Substring(4, 4), 16);
						// The first S1 address becomes the start, and later records are placed
						// relative to it.
						if (IsFirst == false)
						{
							start = addr;
							IsFirst = true;
						}
						cs = (byte)(len + (addr >> 8) + (addr % 0x100));
						while (start + pos < addr)
						{
							Array.Resize(ref bin, ++pos);
							bin[pos - 1] = 0;
						}
						for (i = 0; i < (len - 3); i++)
						{
							Array.Resize(ref bin, ++pos);
							bin[pos - 1] = Convert.ToByte(line.Substring(i * 2 + 8, 2), 16);
							cs += Convert.ToByte(line.Substring(i * 2 + 8, 2), 16);
						}
						cs = (byte)(0xff - cs);
						if (line.EndsWith(cs.ToString("X2")))
						{
							continue;
						}
						throw new Exception(string.Format(AsmMsg.BadCheckSum, textFile));
					case "S9":
						// Only a count of 3 (address and checksum, no data) is accepted.
						if (Convert.ToInt32(line.Substring(2, 2), 16) != 3)
						{
							throw new Exception(string.Format(AsmMsg.BadFileFormat, textFile));
						}
						entry = Convert.ToInt32(line.Substring(4, 4), 16);
						cs = (byte)~(3 + (entry >> 8) + entry % 0x100);
						if (line.EndsWith(cs.ToString("X2")))
						{
							continue;
						}
						throw new Exception(string.Format(AsmMsg.BadCheckSum, textFile));
					default:
						throw new Exception(string.Format(AsmMsg.UnsupportableFormat, textFile));
				}
			}
			sr.Close();
			return bin;
		}
		/// <summary>
		/// Motorola Sフォーマットの書き込みを行う。
		/// </summary>
		/// <param name="textFile">ファイル名</param>
		/// <param name="binary">バイナリ配列</param>
		/// <param name="start">先頭アドレス</param>
		/// <param name="entry">オートスタートアドレス</param>
		/// <param name="header">ヘッダー</param>
		public void WriteMotorolaS(string textFile, byte[] binary, int start, int entry, string header)
		{
			using StreamWriter sw = new StreamWriter(textFile, false, Encoding.GetEncoding("shift_jis"));
			// Writes one S0 header record at address 0000, S1 records of up to 32 data bytes each,
			// and one S9 record with the entry address.
			int pos = 0;
			int i;
			int n = 0;
			string output = "";
			byte cs = 0;
			byte[] hdrbin = Encoding.GetEncoding("shift_jis").GetBytes(header);
			cs = (byte)(hdrbin.Length + 3);
			for (i = 0; i < hdrbin.Length; i++)
			{
				output += hdrbin[i].ToString("X2");
				cs += hdrbin[i];
			}
			output = "S0" + (hdrbin.Length + 3).ToString("X2") + "0000" + output + ((byte)(~cs)).ToString("X2");
			sw.WriteLine(output);
			// This is a do-while, so an empty binary still writes one S1 record with no data;
			// start 0 gives 'S1030000FC'.
			do
			{
				cs = (byte)((ushort)start / 0x100 + (ushort)start % 0x100);
				n = 3;
				output = "";
				// n starts at 3 to cover the address and checksum bytes and stops at 35, giving 32
				// data bytes per record; n is also the record's count field.
				for (; n < 35 && pos < binary.Length; n++)
				{
					cs += binary[pos];
					output += binary[pos++].ToString("X2");
				}
				cs += (byte)(n);
				output = "S1" + n.ToString("X2") + ((ushort)start).ToString("X4") + output + ((byte)(~cs)).ToString("X2");
				sw.WriteLine(output);
				// Each record's address follows on from the previous one.
				start += (n - 3);
			} while (pos < binary.Length);
			cs = (byte)(3 + (ushort)entry / 0x100 + (ushort)entry % 0x100);
			output = "S903" + ((ushort)entry).ToString("X4") + ((byte)(~cs)).ToString("X2");
			sw.WriteLine(output);
			sw.Flush();
			sw.Close();
		}
		private Tokens ExpAnalysis(string exp)
		{
			Tokens list = new Tokens();
			int pos = 0;
			while (pos < exp.Length)
			{
				string next = (pos + 1 < exp.Length) ? exp.Substring(pos, 2) : "";
				if (next.Equals("<<") || next.Equals(">>"))
				{
					list.Add(next, Type.ShiftOperator);
					pos += 2;
				}
				else if (next.Equals("<>"))
				{
					list.Add(next, Type.EqualOperator);
					pos += 2;
				}
				else if (exp[pos].Equals('='))
				{
					list.Add((exp[pos++]).ToString(), Type.EqualOperator);
				}
				else if (next.Equals("<=") || next.Equals(">="))
				{
					list.Add(next, Type.ComparisonOperator);
					pos += 2;
				}
				else if (Regex.IsMatch(exp[pos].ToString(), "[<>]"))
				{
					list.Add((exp[pos++]).ToString(), Type.ComparisonOperator);
				}
				else if (Regex.IsMatch(exp[pos].ToString(), "[|&!^]"))
				{
					list.Add((exp[pos++]).ToString(), Type.LogicalOperator);
				}
				else if (Regex.IsMatch(exp[pos].ToString(), "[0-9]"))
				{
					string data = (exp[pos++]).ToString();
					while (pos < exp.Length && Regex.IsMatch(exp[pos].ToString(), "[0-9]"))
					{
						data += (exp[pos++]).ToString();
					}
					// Decimal literals go through Convert.ToInt32, which throws for values beyond
					// Int32; Calc32 reports that as an expression error.
					list.Add(data, Type.NumberLiteral, Convert.ToInt32(data));
				}
				else if (exp[pos].Equals('$') && pos + 1 < exp.Length && Regex.IsMatch(exp[pos + 1].ToString(), "[0-9A-Fa-f]"))
				{
					string data = (exp[pos++]).ToString();
					while (pos < exp.Length && Regex.IsMatch(exp[pos].ToString(), "[0-9A-Fa-f]"))
					{
						data += (exp[pos++]).ToString();
					}
					list.Add(data, Type.NumberLiteral, Convert.ToInt32(data.Substring(1), 16));
				}
				else if (exp[pos].Equals('@') && pos + 1 < exp.Length && Regex.IsMatch(exp[pos + 1].ToString(), "[0-7]"))
				{
					string data = (exp[pos++]).ToString();
					while (pos < exp.Length && Regex.IsMatch(exp[pos].ToString(), "[0-7]"))
					{
						data += (exp[pos++]).ToString();
					}
					list.Add(data, Type.NumberLiteral, Convert.ToInt32(data.Substring(1), 8));
				}
				else if (exp[pos].Equals('%') && pos + 1 < exp.Length && Regex.IsMatch(exp[pos + 1].ToString(), "[01]"))
				{
					string data = (exp[pos++]).ToString();
					while (pos < exp.Length && Regex.IsMatch(exp[pos].ToString(), "[01]"))
					{
						data += (exp[pos++]).ToString();
					}
					list.Add(data, Type.NumberLiteral, Convert.ToInt32(data.Substring(1), 2));
				}
				else if (pos + 1 < exp.Length && (exp[pos].Equals('\'') || exp[pos].Equals('"')))
				{
					// Takes the whole quoted constant as one token; a single-quote constant is at
					// most three characters, e.g. 'A'.
					string str = GetStrConst(exp.Substring(pos));
					pos += str.Length;
					list.Add(str, Type.StringConst);
				}
				else if (Regex.IsMatch(exp[pos].ToString(), "[A-Za-z_.@]"))
				{
					string label = (exp[pos++]).ToString();
					while (pos < exp.Length && Regex.IsMatch(exp[pos].ToString(), "[A-Za-z0-9_.$]"))
					{
						label += (exp[pos++]).ToString();
					}
					// A lone '_', '.' or '@' is not a label; Num then reads '.' as the data
					// counter in OS-9 mode.
					if (label.Equals("_") || label.Equals(".") || label.Equals("@"))
					{
						list.Add(label, Type.Other);
					}
					else
					{
						list.Add(label, Type.Label);
					}
				}
				else if (Regex.IsMatch(exp[pos].ToString(), "[+\\-*/%]"))
				{
					list.Add((exp[pos++]).ToString(), Type.Operator);
				}
				else if (Regex.IsMatch(exp[pos].ToString(), "[()]"))
				{
					list.Add((exp[pos++]).ToString(), Type.Parenthesis);
				}
				else
				{
					list.Add((exp[pos++]).ToString(), Type.Other);
				}
			}
			return list;
		}

		/// <summary>
		/// Splits a line into Label, Opecode, Operand and Comment. A label is whatever starts in
		/// column one, so a line that begins with a blank has none. A line with only a label, or a
		/// label followed by ';', becomes 'label EQU *', which gives the label the current address.
		/// </summary>
		private void LineAnalysis(string text)
		{
			int n = 0;
			Label = "";
			Opecode = "";
			Operand = "";
			Comment = "";
			// Blank lines and lines starting with '*' or ';' are whole-line comments.
			if (text.Trim().Equals("") || text.StartsWith("*") || text.Trim().StartsWith(";"))
			{
				Comment = text;
				return;
			}
			while (n < text.Length && !(text[n].Equals(' ')) && !(text[n].Equals('\t')))
			{
				Label += (text[n++]).ToString();
			}
			while (n < text.Length && ((text[n].Equals(' ')) || (text[n].Equals('\t'))))
			{
				n++;
			}
			int startcomment = n;
			while (n < text.Length && !(text[n].Equals(' ')) && !(text[n].Equals('\t')))
			{
				Opecode += (text[n++]).ToString();
			}
			if ((Opecode.Equals("") || Opecode.StartsWith(";")))
			{
				if (!Label.Equals(""))
				{
					Opecode = "EQU";
					Operand = "*";
				}
				else
				{
					Opecode = "";
				}
				Comment = text.Substring(startcomment);
				return;
			}
			while (n < text.Length && ((text[n].Equals(' ')) || (text[n].Equals('\t'))))
			{
				n++;
			}
			int[] opecode;
			if (Mnemonic.TryGetValue(Opecode.ToUpper(), out opecode))
			{
				// Single-byte inherent instructions and ELSE/ENDIF take no operand, so the rest of
				// the line is comment even without a ';'; for 'NOP  wait' the comment is 'wait'.
				if (opecode[1].Equals(1) || Opecode.ToUpper().Equals("ELSE") || Opecode.ToUpper().Equals("ENDIF"))
				{
					Comment = text.Substring(n);
					return;
				}
			}
			// Ordinary operands run to the next blank, but quoted constants are copied whole, so
			// "LDA #' '" keeps its space.
			if (!Opecode.ToUpper().Equals("FCC") && !Opecode.ToUpper().Equals("FCN") && !Opecode.ToUpper().Equals("FCS"))
			{
				while (n < text.Length && !(text[n].Equals(' ')) && !(text[n].Equals('\t')))
				{
					if (text[n].Equals('\'') || text[n].Equals('"'))
					{
						string str = GetStrConst(text.Substring(n));
						Operand += str;
						n += str.Length;
						continue;
					}
					Operand += (text[n++]).ToString();
				}
				while (n < text.Length && (text[n].Equals(' ') || (text[n].Equals('\t'))))
				{
					n++;
				}
				Comment = text.Substring(n);
				return;
			}
			// FCC/FCN/FCS operands: a character outside letters, digits and ',$@%_!-' opens a
			// string that runs to the same character, so '/A B/,13' is read whole, blank included.
			// Other items run to the next comma.
			while (n < text.Length && !(text[n].Equals(' ')) && !(text[n].Equals('\t')))
			{
				char dlm = text[n];
				if (Regex.IsMatch(text[n].ToString(), @"[^A-Za-z0-9,$@%_!\-]"))
				{
					Operand += (text[n++]).ToString();
					while (n < text.Length - 1 && !text[n].Equals(dlm))
					{
						Operand += (text[n++]).ToString();
					}
					if (n < text.Length)
					{
						Operand += (text[n++]).ToString();
					}
				}
				else
				{
					Operand += (text[n++]).ToString();
					while (n < text.Length - 1 && !(text[n].Equals(','))
						&& !(text[n].Equals(' ')) && !(text[n].Equals('\t')))
					{
						Operand += (text[n++]).ToString();
					}
					if (n < text.Length && !(text[n].Equals(' ')) && !(text[n].Equals('\t')))
					{
						Operand += (text[n++]).ToString();
					}
				}
			}
			while (n < text.Length && (text[n].Equals(' ') || (text[n].Equals('\t'))))
			{
				n++;
			}
			Comment = text.Substring(n);
		}
		/// <summary>
		/// Returns the quoted constant at the start of text, quotes included. For ' it is the
		/// quote, one character and an optional closing quote ('A' or 'A); for " it runs to the
		/// closing quote or the end of text.
		/// </summary>
		private string GetStrConst(string text)
		{
			string str = text[0].ToString();
			int cnt = 0;
			if (str.Equals("'"))
			{
				if (++cnt < text.Length)
				{
					str += text[cnt].ToString();
					if (++cnt < text.Length)
					{
						if (text[cnt].Equals('\''))
						{
							str += "'";
						}
					}
				}
			}
			else if (str.Equals("\""))
			{
				while (++cnt < text.Length)
				{
					str += text[cnt].ToString();
					if (text[cnt].Equals('"'))
					{
						break;
					}
				}
			}
			return str;
		}
		/// <summary>
		/// Parses Operand as an indexed operand: '&lt;[..]' and '&gt;[..]' (indirect with a forced
		/// 8- or 16-bit offset), '[..]' (indirect), ',R' with auto-increment or auto-decrement
		/// marks, 'A,R', 'B,R' and 'D,R', and 'expr,R' split at the first comma outside quotes.
		/// '[,X++]' gives indirect AutoInc2 with register X; 'TABLE,PCR' gives PCR mode.
		/// </summary>
		private IndexInfo IndexAnalysis()
		{
			IndexInfo info = new IndexInfo();
			string s = Operand;
			if (s[0].Equals('<') || s[0].Equals('>'))
			{
				if (s[1].Equals('['))
				{
					if (s[s.Length - 1].Equals(']'))
					{
						info.Indirect = true;
						info.offset = s[0].Equals('<') ? 8 : 16;
						s = s.Substring(2, s.Length - 3);
					}
				}
			}
			if (s[0].Equals('['))
			{
				if (s[s.Length - 1].Equals(']'))
				{
					info.Indirect = true;
					s = s.Substring(1, s.Length - 2);
				}
			}
			if (s[0].Equals(','))
			{
				info.Mode = IndexMode.ZeroOffset;
				info.Param1 = "";
				info.Param2 = s.Substring(1);
				if (info.Param2.StartsWith("--"))
				{
					info.Mode = IndexMode.AutoDec2;
					info.Param2 = info.Param2.Substring(2);
				}
				else if (info.Param2.StartsWith("-"))
				{
					info.Mode = IndexMode.AutoDec;
					info.Param2 = info.Param2.Substring(1);
				}
				else if (info.Param2.EndsWith("++"))
				{
					info.Mode = IndexMode.AutoInc2;
					info.Param2 = info.Param2.Substring(0, info.Param2.Length - 2);
				}
				else if (info.Param2.EndsWith("+"))
				{
					info.Mode = IndexMode.AutoInc;
					info.Param2 = info.Param2.Substring(0, info.Param2.Length - 1);
				}
				return info;
			}
			if (s.ToUpper().StartsWith("A,") || s.ToUpper().StartsWith("B,") || s.ToUpper().StartsWith("D,"))
			{
				info.Mode = IndexMode.AccumuOffset;
				info.Param1 = s[0].ToString();
				info.Param2 = s.Substring(2);
				return info;
			}
			info.Mode = IndexMode.ConstantOffset;
			for (int n = 0; n < s.Length; n++)
			{
				if (s[n].Equals('\'') || s[n].Equals('"'))
				{
					n += GetStrConst(s.Substring(n)).Length - 1;
				}
				else if (s[n].Equals(','))
				{
					info.Param1 = s.Substring(0, n);
					info.Param2 = s.Substring(n + 1);
					break;
				}
			}
			// Both 'PC' and 'PCR' select PCR mode; OutputPostBytes later makes the offset relative
			// only for 'PCR'.
			if (info.Param2.ToUpper().Equals("PC") || info.Param2.ToUpper().Equals("PCR"))
			{
				info.Mode = IndexMode.PCR;
			}
			return info;
		}
		/// <summary>
		/// A comma outside quotes always means indexed, including '[n,X]'. Otherwise the first
		/// character decides: '&lt;' direct, '&gt;' extended (or extended indirect with
		/// '&gt;[...]'), '#' immediate, '[...]' extended indirect. Anything else is left for the
		/// handler to choose.
		/// </summary>
		private Addressing GetAddressing()
		{
			if (Operand.Equals(""))
			{
				return Addressing.Inhelent;
			}
			for (int n = 0; n < Operand.Length; n++)
			{
				if (Operand[n].Equals('\'') || Operand[n].Equals('"'))
				{
					n += GetStrConst(Operand.Substring(n)).Length - 1;
				}
				else if (Operand[n].Equals(','))
				{
					return Addressing.Index;
				}
			}
			if (Operand[0].Equals('<'))
			{
				return Addressing.Direct;
			}
			if (Operand[0].Equals('>'))
			{
				if (Operand[1].Equals('['))
				{
					if (Operand[Operand.Length - 1].Equals(']'))
					{
						return Addressing.ExtInDirect;
					}
				}
				return Addressing.Extend;
			}
			if (Operand[0].Equals('#'))
			{
				return Addressing.Immediate;
			}
			if (Operand[0].Equals('['))
			{
				if (Operand[Operand.Length - 1].Equals(']'))
				{
					return Addressing.ExtInDirect;
				}
			}
			return Addressing.ExtOrDirect;
		}
		/// <summary>
		/// Replaces a macro call line with the macro body, in place. Slot 0 becomes a '*M' comment
		/// line echoing the call, slot 1 a 'label PROC' line, and the body ends in ENDP, so each
		/// expansion opens its own procedure and '@' labels in the body stay local to it. Returns
		/// true when the caller should re-read from the call's index, and false when the caller
		/// must continue with the PROC line as the current one.
		/// </summary>
		private bool ExpandMacro(ref string[] text)
		{
			// Macro names are matched exactly as written, without case folding.
			if (!IsAssemble || !MacroTable.ContainsKey(Opecode))
			{
				return false;
			}
			// Limits open expansions to 255, counted on MacroLocation.
			if (MacroLocation.Count >= 255)
			{
				AddErrorInfo(ERROR, マクロ不正, AsmMsg.NestingOverflowMacro);
				return false;
			}
			// 展開の PROC を閉じる ENDP で入れ子を1段戻す
			MacroLocation.Push(location);
			// Works on a copy from ToArray, so the stored body keeps its placeholders for the next
			// call.
			string[] exptext = MacroTable[Opecode].ToArray();
			string[] param = Split(Operand, new char[] { ',' });
			string[] remain;
			exptext[0] = string.Format("*M        {0,-6} {1}", Opecode, Operand);
			exptext[1] = ((!Label.Equals("")) ? Label : "") + " PROC " + Comment;
			if (param.Length > 0 && exptext.Length > 1)
			{
				if (MacroParam.ContainsKey(Opecode))
				{
					string[] macparam = MacroParam[Opecode].ToArray();
					for (int j = 2; j < exptext.Length; j++)
					{
						for (int i = 0; i < param.Length; i++)
						{
							// More arguments than parameters is an error; with fewer, the
							// remaining '&name' text stays in place.
							if (macparam.Length - 1 < i)
							{
								AddErrorInfo(ERROR, マクロ不正, AsmMsg.ArgumentMismatch);
								break;
							}
							exptext[j] = exptext[j].Replace('&' + macparam[i], param[i]);
						}
					}
				}
				else
				{
					AddErrorInfo(ERROR, マクロ不正, AsmMsg.ArgumentMismatch);
				}
			}
			// Splices the body in: the lines after the call are saved, the array grows by the body
			// length minus one, the body overwrites from the call line on, and the saved tail
			// follows. The array grows by at least two, so Array.Resize allocates a new one and
			// the array passed in is not changed.
			remain = new string[text.Length - Line - 1];
			Array.Copy(text, Line + 1, remain, 0, text.Length - Line - 1);
			Array.Resize(ref text, text.Length + exptext.Length - 1);
			Array.Copy(exptext, 0, text, Line, exptext.Length);
			Array.Copy(remain, 0, text, Line + exptext.Length, remain.Length);
			// Without a label, Line steps back so the loop's Line++ lands on the '*M' line and the
			// whole expansion is read as ordinary lines.
			if (Label.Equals(""))
			{
				Line--;
				return true;
			}
			// With a label, the '*M' line is listed here and the current line becomes that label's
			// PROC, with Line moved onto the PROC slot. The label already added for the call line
			// thus names the procedure.
			if (IsLastPass && IsList)
			{
				AsmList.Add(((Line + 1).ToString("D5") + new string(' ', 23) + text[Line]).Trim());
			}
			Opecode = "PROC";
			Operand = "";
			Line++;
			return false;
		}
		/// <summary>
		/// Checks the macro name and its parameters during pass 0. IsLastPass is raised only around
		/// these checks so that AddErrorInfo records them. A repeated name is noted for Pass2 to
		/// report, and the first definition is the one kept.
		/// </summary>
		private void DefineMacro()
		{
			IsLastPass = true;
			CheckMacro(Label);
			if (MacroTable.ContainsKey(Label) || MacroParam.ContainsKey(Label))
			{
				DupMacroList.Add(Label);
			}
			if (!Operand.Equals(""))
			{
				// Parameter names are taken in order; a repeated one is reported and only its
				// first position is used.
				string[] param = Operand.Split(new char[] { ',' });
				List<string> args = new List<string>();
				foreach (string p in param)
				{
					CheckMacro(p);
					if (!args.Contains(p))
					{
						args.Add(p);
					}
					else
					{
						AddErrorInfo(ERROR, マクロ不正, string.Format(AsmMsg.MultiplyDefinedParameter, p));
					}
				}
				if (!MacroParam.ContainsKey(Label))
				{
					MacroParam.Add(Label, args);
				}
			}
			IsLastPass = false;
		}
		/// <summary>
		/// A name must not be empty, '_', '.' or an existing mnemonic. It must start with a letter,
		/// '_' or '.', and may continue with letters, digits, '_', '.' or '$'.
		/// </summary>
		private void CheckMacro(string mac)
		{
			if (mac.Equals("") || mac.Equals("_") || mac.Equals(".") || Mnemonic.ContainsKey(mac.ToUpper()))
			{
				AddErrorInfo(ERROR, マクロ不正, string.Format(AsmMsg.InvalidMacroName, mac));
			}
			if (mac.Length > 0)
			{
				if (Regex.IsMatch(mac[0].ToString(), @"[^A-Za-z_.]"))
				{
					AddErrorInfo(ERROR, マクロ不正, string.Format(AsmMsg.IllegalTopOfMacroName, mac));
				}
			}
			if (mac.Length > 1 && Regex.IsMatch(mac.Substring(1), @"[^A-Za-z0-9_.$]"))
			{
				AddErrorInfo(ERROR, マクロ不正, string.Format(AsmMsg.IllegalMacroName, mac));
			}
		}
		/// <summary>
		/// Clears macros and diagnostics, then runs Pass1 as pass 0, in which MACRO blocks are
		/// stored; the Pass1 call that follows redoes the scan as pass 1 with all macros known.
		/// </summary>
		private void Pass0(string[] text)
		{
			Pass = -1;
			Array.Resize(ref Err, 0);
			MacroTable.Clear();
			MacroParam.Clear();
			DupMacroList.Clear();
			Pass1(text);
		}
		/// <summary>
		/// Builds the label table in one scan. Each label takes the PC at its line (or DC for OS-9
		/// RMB), the first definition wins, and later ones are noted as duplicates. Lines go
		/// through the same steps as in Pass2, and BinaryGenerate runs only to advance PC.
		/// </summary>
		private void Pass1(string[] text)
		{
			Pass++;
			PC = 0;
			DP = 0;
			CntLib = 0;
			CntIf = 0;
			DC = 0;
			CntProc = 0;
			MacroLocation.Clear();
			IsBegin = true;
			IsAssemble = true;
			IsFileErr = false;
			IsList = true;
			IsCond = false;
			AsmList.Clear();
			LabelTable.Clear();
			LabelList.Clear();
			DupLabelList.Clear();
			Array.Resize(ref StkIf, 1);
			StkIf[0] = new StackIf();
			StkIf[0].IsAssemble = true;
			StkIf[0].IsElse = true;
			location = "";
			for (Line = 0; Line < text.Length; Line++)
			{
				// Comment lines are skipped without touching beforePC.
				if (text[Line].Trim().Equals("")
					|| text[Line].StartsWith("*") || text[Line].Trim().StartsWith(";"))
				{
					continue;
				}
				beforePC = PC;
				beforeDC = DC;
				LineAnalysis(text[Line]);

				if (Opecode.ToUpper().Equals("MACRO"))
				{
					// Only pass 0 stores a body, and only in assembled code; every later pass just
					// skips to ENDM. A MACRO with no ENDM swallows the rest of the source.
					if (Pass == 0 && IsAssemble)
					{
						DefineMacro();
						string label = Label;
						List<string> macrotext = new List<string>();
						// Two placeholder lines reserved for the call echo and the PROC line that
						// ExpandMacro writes.
						macrotext.Add("");
						macrotext.Add("");
						while (++Line < text.Length)
						{
							LineAnalysis(text[Line]);
							if (Opecode.ToUpper().Equals("ENDM"))
							{
								break;
							}
							macrotext.Add(text[Line]);
						}
						macrotext.Add(" ENDP");
						if (!MacroTable.ContainsKey(label))
						{
							MacroTable.Add(label, macrotext);
						}
						continue;
					}
					else
					{
						while (++Line < text.Length)
						{
							LineAnalysis(text[Line]);
							if (Opecode.ToUpper().Equals("ENDM"))
							{
								break;
							}
						}
						continue;
					}
				}
				// The label is added before ConditionalAssemble runs, so a label on an IF, ELSE or
				// ENDIF line follows the state before that directive.
				if (!Label.Equals("") && IsAssemble)
				{
					AddLabel();
				}
				ConditionalAssemble();
				if (IncludeSource(ref text) || ExpandMacro(ref text))
				{
					continue;
				}
				BinaryGenerate();
				// Start and Entry come from the first line that emits bytes or is an ORG: an ORG
				// gives the new PC, any other line the address where it began. OS-9 mode leaves
				// both at 0.
				if ((beforePC != PC) || Opecode.ToUpper().Equals("ORG"))
				{
					if (IsBegin && !IsOs9)
					{
						if (Opecode.ToUpper().Equals("ORG"))
						{
							Start = PC;
							Entry = PC;
						}
						else
						{
							Start = beforePC;
							Entry = beforePC;
						}
						IsBegin = false;
					}
				}
				// END stops the scan, and lines after it are ignored.
				if (Opecode.ToUpper().Equals("END"))
				{
					break;
				}
			}
		}
		/// <summary>
		/// One full encoding pass starting at Start. Each labelled line compares the label's
		/// recorded value with the current PC (or DC). A change stores the new value and sets
		/// IsContinue so that _Execute runs again; on the last pass it is also reported as an
		/// unsettled label. Emitted bytes are appended to the result and, on the last pass, listed.
		/// </summary>
		private byte[] Pass2(string[] text)
		{
			byte[] binary = new byte[0];
			int modStart = 0;
			string spc = new string(' ', 23);
			Pass++;
			PC = Start;
			DP = 0;
			CntLib = 0;
			CntIf = 0;
			DC = 0;
			CntList = 0;
			CntProc = 0;
			MacroLocation.Clear();
			IsBegin = true;
			IsAssemble = true;
			IsFileErr = false;
			IsList = true;
			IsCond = false;
			LabelList.Clear();
			AsmList.Clear();
			Array.Resize(ref StkIf, 1);
			StkIf[0] = new StackIf();
			StkIf[0].IsAssemble = true;
			StkIf[0].IsElse = true;
			location = "";
			for (Line = 0; Line < text.Length; Line++)
			{
				if (text[Line].Trim().Equals("")
					|| text[Line].StartsWith("*") || text[Line].Trim().StartsWith(";"))
				{
					// Comment and blank lines go to the listing unchanged, on the last pass only.
					if (IsLastPass && IsList)
					{
						AsmList.Add(((Line + 1).ToString("D5") + spc + text[Line]).Trim());
					}
					continue;
				}
				beforePC = PC;
				beforeDC = DC;
				LineAnalysis(text[Line]);
				if (Opecode.ToUpper().Equals("MACRO"))
				{
					// Definitions are not assembled here: every line through ENDM is only listed,
					// and a repeated macro name is reported on its MACRO line.
					if (DupMacroList.Contains(Label))
					{
						AddErrorInfo(ERROR, ラベル重複定義, string.Format(AsmMsg.MultiplyDefinedMacro, Label));
					}
					// The loop starts at the MACRO line itself, so that line is listed too; Line
					// is left on ENDM for the for loop to step past.
					while (Line < text.Length)
					{
						LineAnalysis(text[Line]);
						if (IsLastPass && IsList)
						{
							WriteAsmList(new byte[0], beforePC, true);
						}
						if (Opecode.ToUpper().Equals("ENDM"))
						{
							break;
						}
						Line++;
					}
					continue;
				}
				if (!Label.Equals("") && IsAssemble)
				{
					// Inside an IFP1 block, EQU is handled as SET, so its value may change without
					// asking for another pass or being reported.
					if (!IsList && Opecode.ToUpper().Equals("EQU"))
					{
						Opecode = "SET";
					}
					string lb = CheckLabel();
					LabelList.Add(lb);
					// EQU, SET and ORG set their values in AsmDirectives, so only other lines are
					// checked against PC here.
					if (!Opecode.ToUpper().Equals("EQU") && !Opecode.ToUpper().Equals("SET") && !Opecode.ToUpper().Equals("ORG"))
					{
						// In OS-9 mode, RMB labels take the data counter instead of the code
						// address.
						if (IsOs9 && Opecode.ToUpper().Equals("RMB"))
						{
							if (DC != LabelTable[lb])
							{
								LabelTable[lb] = DC;
								IsContinue = true;
								if (IsLastPass)
								{
									AddErrorInfo(ERROR, ラベル不正, string.Format(AsmMsg.UndecidedLavelValue, Label));
								}
							}
						}
						else
						{
							if (PC != LabelTable[lb])
							{
								LabelTable[lb] = PC;
								IsContinue = true;
								if (IsLastPass)
								{
									AddErrorInfo(ERROR, ラベル不正, string.Format(AsmMsg.UndecidedLavelValue, Label));
								}
							}
						}
					}
				}
				ConditionalAssemble();
				if (IncludeSource(ref text) || ExpandMacro(ref text))
				{
					continue;
				}
				byte[] bin = BinaryGenerate();
				// MOD remembers where its bytes start in the output, before they are appended, so
				// the EMOD CRC covers the module from its first byte.
				if (Opecode.ToUpper().Equals("MOD"))
				{
					modStart = binary.Length;
				}
				if (bin.Length != 0)
				{
					Array.Resize(ref binary, binary.Length + bin.Length);
					Array.Copy(bin, 0, binary, binary.Length - bin.Length, bin.Length);
				}
				if (Opecode.ToUpper().Equals("EMOD"))
				{
					if (IsOs9)
					{
						// The CRC runs over every byte from MOD to the end of the output so far,
						// starting at FF FF FF, and is complemented and appended as three bytes,
						// which also advance PC. bin is replaced so that the listing shows those
						// bytes.
						byte[] crc = { 0xff, 0xff, 0xff };
						foreach (byte bt in binary.Skip(modStart))
						{
							CalcCRC(bt, ref crc);
						}
						crc[0] = (byte)~crc[0];
						crc[1] = (byte)~crc[1];
						crc[2] = (byte)~crc[2];
						Output1Byte(ref binary, crc[0]);
						Output1Byte(ref binary, crc[1]);
						Output1Byte(ref binary, crc[2]);
						bin = crc;
					}
					else
					{
						AddErrorInfo(ERROR, 未定義命令, string.Format(AsmMsg.UnimplementedOpecode, Opecode));
					}
				}
				if (IsLastPass && IsList)
				{
					WriteAsmList(bin, beforePC, false);
				}
				// Any line that emitted bytes or is an ORG ends the before-first-output state that
				// ORG checks.
				if ((beforePC != PC) || Opecode.ToUpper().Equals("ORG"))
				{
					IsBegin = false;
				}
				if (Opecode.ToUpper().Equals("END"))
				{
					break;
				}
			}
			return binary;
		}
		/// <summary>
		/// Stores a new label at PC, or at DC for RMB in OS-9 mode. An existing key is left
		/// unchanged and, unless the line is SET, noted as a duplicate.
		/// </summary>
		private void AddLabel()
		{
			string lb = IsCase ? Label : Label.ToUpper();
			if (lb.StartsWith("@"))
			{
				lb = location + lb;
			}
			if (LabelTable.ContainsKey(lb))
			{
				if (!Opecode.ToUpper().Equals("SET"))
				{
					DupLabelList.Add(lb);
				}
				return;
			}
			else
			{
				if (IsOs9 && Opecode.ToUpper().Equals("RMB"))
				{
					LabelTable.Add(lb, DC);
					return;
				}
				LabelTable.Add(lb, PC);
			}
		}
		/// <summary>
		/// Pass2 check of the current label. It reports the reserved names '@', '_' and '.', bad
		/// first or later characters, and duplicates found by Pass1. It returns the lookup key with
		/// the same folding and '@' prefix that AddLabel used.
		/// </summary>
		private string CheckLabel()
		{
			string lb = IsCase ? Label : Label.ToUpper();
			if (lb.Equals("@") || lb.Equals("_") || lb.Equals("."))
			{
				AddErrorInfo(ERROR, ラベル不正, string.Format(AsmMsg.InvalidLabelName, Label));
			}
			if (Label.StartsWith("@"))
			{
				lb = location + lb;
			}
			if (Regex.IsMatch(Label[0].ToString(), @"[^A-Za-z_.@]"))
			{
				AddErrorInfo(ERROR, ラベル不正, string.Format(AsmMsg.IllegalTopOfLabelName, Label));
			}
			if (Label.Length > 1 && Regex.IsMatch(Label.Substring(1), @"[^A-Za-z0-9_.$]"))
			{
				AddErrorInfo(ERROR, ラベル不正, string.Format(AsmMsg.IllegalLabelName, Label));
			}
			if (DupLabelList.Contains(lb) && !Opecode.ToUpper().Equals("SET"))
			{
				AddErrorInfo(ERROR, ラベル重複定義, string.Format(AsmMsg.MultiplyDefinedLabel, Label));
			}
			return lb;
		}
		/// <summary>
		/// Keeps the conditional stack in step on every line, assembled or not, so nesting is
		/// tracked even inside skipped code. A new level assembles only if its parent does. ELSE
		/// flips the current level once, and ENDIF or ENDC pops the level and restores the parent's
		/// state.
		/// </summary>
		private void ConditionalAssemble()
		{
			if (Opecode.ToUpper().Equals("IF") || Opecode.ToUpper().Equals("IFNE"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				IsCond = true;
				// IF and IFNE assemble when the value is non-zero. A label without a settled value
				// makes the block skipped. 'IF 2-2' skips and 'IF 1' assembles.
				if (Calc(Operand) == 0 || !StkIf[CntIf - 1].IsAssemble || IsUndefLabel)
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				else
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
				}
				IsCond = false;
			}
			if (Opecode.ToUpper().Equals("IFEQ"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				IsCond = true;
				// IFEQ, IFLT, IFLE, IFGT and IFGE assemble when the parent does and either the
				// test holds or the expression used an unsettled label; 'IFLT -1' assembles and
				// 'IFGE -1' skips.
				if (!(Calc(Operand) != 0 || !StkIf[CntIf - 1].IsAssemble) || (IsUndefLabel && StkIf[CntIf - 1].IsAssemble))
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
				}
				else
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				IsCond = false;
			}
			if (Opecode.ToUpper().Equals("IFLT"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				IsCond = true;
				if (!(Calc(Operand) >= 0 || !StkIf[CntIf - 1].IsAssemble) || (IsUndefLabel && StkIf[CntIf - 1].IsAssemble))
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
				}
				else
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				IsCond = false;
			}
			if (Opecode.ToUpper().Equals("IFLE"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				IsCond = true;
				if (!(Calc(Operand) > 0 || !StkIf[CntIf - 1].IsAssemble) || (IsUndefLabel && StkIf[CntIf - 1].IsAssemble))
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
				}
				else
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				IsCond = false;
			}
			if (Opecode.ToUpper().Equals("IFGT"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				IsCond = true;
				if (!(Calc(Operand) <= 0 || !StkIf[CntIf - 1].IsAssemble) || (IsUndefLabel && StkIf[CntIf - 1].IsAssemble))
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
				}
				else
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				IsCond = false;
			}
			if (Opecode.ToUpper().Equals("IFGE"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				IsCond = true;
				if (!(Calc(Operand) < 0 || !StkIf[CntIf - 1].IsAssemble) || (IsUndefLabel && StkIf[CntIf - 1].IsAssemble))
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
				}
				else
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				IsCond = false;
			}
			// IFP1 always follows its parent. In assembled code it also turns listing and output
			// off until the matching ENDIF, recording the depth in CntList.
			if (Opecode.ToUpper().Equals("IFP1"))
			{
				CntIf++;
				Array.Resize(ref StkIf, CntIf + 1);
				StkIf[CntIf] = new StackIf();
				if (!StkIf[CntIf - 1].IsAssemble)
				{
					IsAssemble = false;
					StkIf[CntIf].IsAssemble = false;
				}
				else
				{
					IsAssemble = true;
					StkIf[CntIf].IsAssemble = true;
					if (IsList)
					{
						IsList = false;
						CntList = CntIf;
					}
				}
			}
			if (Opecode.ToUpper().Equals("ELSE"))
			{
				if (CntIf == 0)
				{
					AddErrorInfo(ERROR, 条件命令不正, AsmMsg.ElseOrEndifWithoutIf);
				}
				// An ELSE under a skipped parent changes nothing, so inner levels stay off; a
				// second ELSE on the same level is an error.
				if (CntIf > 0 && StkIf[CntIf - 1].IsAssemble)
				{
					if (!StkIf[CntIf].IsElse)
					{
						IsAssemble = !IsAssemble;
						StkIf[CntIf].IsAssemble = IsAssemble;
						StkIf[CntIf].IsElse = true;
					}
					else
					{
						AddErrorInfo(ERROR, 条件命令不正, AsmMsg.ElseOrEndifWithoutIf);
					}
				}
			}
			if (Opecode.ToUpper().Equals("ENDIF") || Opecode.ToUpper().Equals("ENDC"))
			{
				if (CntIf > 0)
				{
					// Leaving the level where IFP1 turned listing off turns it back on and resets
					// the data counter to 0.
					if (!IsList && CntList == CntIf)
					{
						IsList = true;
						DC = 0;
					}
					Array.Resize(ref StkIf, --CntIf + 1);
					IsAssemble = StkIf[CntIf].IsAssemble;
				}
				else
				{
					AddErrorInfo(ERROR, 条件命令不正, AsmMsg.ElseOrEndifWithoutIf);
				}
			}
		}
		/// <summary>
		/// Handles LIB and USE in assembled code. It finds the file through GetFilePath, reads it
		/// as Shift-JIS or Windows-1252 according to IsKanji, and splices its lines in place of the
		/// directive. Line steps back so the first included line is read next. CntLib counts every
		/// include in the pass, not the depth. A read error is reported and sets IsFileErr.
		/// </summary>
		private bool IncludeSource(ref string[] text)
		{
			if (!IsAssemble || (!Opecode.ToUpper().Equals("LIB") && !Opecode.ToUpper().Equals("USE")))
			{
				return false;
			}
			if (++CntLib > 255)
			{
				AddErrorInfo(ERROR, ファイル処理不正, AsmMsg.NestingOverflowInLib);
				IsFileErr = true;
				return false;
			}
			string fname = Operand;
			try
			{
				string[] remain;
				string[] txt = System.IO.File.ReadAllLines(GetFilePath(fname, libPath), Encoding.GetEncoding(IsKanji ? "shift_jis" : "windows-1252"));
				remain = new string[text.Length - Line - 1];
				Array.Copy(text, Line + 1, remain, 0, text.Length - Line - 1);
				Array.Resize(ref text, text.Length + txt.Length - 1);
				Array.Copy(txt, 0, text, Line, txt.Length);
				Array.Copy(remain, 0, text, Line + txt.Length, remain.Length);
				Line--;
			}
			catch (Exception e)
			{
				AddErrorInfo(ERROR, ファイル処理不正, e.Message);
				IsFileErr = true;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Encodes the current line through the handler chosen by the mnemonic's category, or
		/// returns no bytes in skipped code. An unknown mnemonic is reported and produces nothing.
		/// Category 19 is handled in ConditionalAssemble and emits nothing here.
		/// </summary>
		private byte[] BinaryGenerate()
		{
			byte[] bin = new byte[0];
			if (!IsAssemble)
			{
				return bin;
			}
			int[] opecode;
			if (!Mnemonic.TryGetValue(Opecode.ToUpper(), out opecode))
			{
				AddErrorInfo(ERROR, 未定義命令, string.Format(AsmMsg.UnrecognizableMnemonic, Opecode));
				return bin;
			}
			switch (opecode[1])
			{
				case 0:
					bin = AsmDirectives();
					break;
				case 1:
					Output1Byte(ref bin, opecode[0]);
					break;
				case 2:
					bin = AccumulatorOperation(opecode[0]);
					break;
				case 3:
					bin = MemoryOperation(opecode[0]);
					break;
				case 4:
					bin = ShortBranch(opecode[0]);
					break;
				case 5:
					bin = LongBranch(opecode[0]);
					break;
				case 6:
					bin = Immediate(opecode[0]);
					break;
				case 7:
					bin = AdddSubd(opecode[0]);
					break;
				case 8:
					bin = Cmp(opecode[0]);
					break;
				case 9:
					bin = Ld(opecode[0]);
					break;
				case 10:
					bin = St(opecode[0]);
					break;
				case 11:
					bin = Jmp(opecode[0]);
					break;
				case 12:
					bin = Jsr(opecode[0]);
					break;
				case 13:
					bin = Lea(opecode[0]);
					break;
				case 14:
					bin = ExgTfr(opecode[0]);
					break;
				case 15:
					bin = PshPul(opecode[0]);
					break;
				case 16:
					// SWI2 and SWI3 share 0x3F and differ only in the 0x10 or 0x11 prefix byte.
					if (Opecode.ToUpper().Equals("SWI2"))
					{
						Output1Byte(ref bin, 0x10);
					}
					if (Opecode.ToUpper().Equals("SWI3"))
					{
						Output1Byte(ref bin, 0x11);
					}
					Output1Byte(ref bin, opecode[0]);
					break;
				case 17:
					bin = BraBsr(opecode[0], true);
					break;
				case 18:
					bin = LbraLbsr(opecode[0], true);
					break;
				case 19:
					break;
				default:
					AddErrorInfo(ERROR, 未定義命令, string.Format(AsmMsg.UnimplementedOpecode, Opecode));
					break;
			}
			return bin;
		}
		/// <summary>
		/// Runs the pseudo-op named in Opecode; at most one block matches a line. Data directives
		/// return their bytes, while ORG, RMB, SETDP, EQU, SET, PROC and ENDP change PC, DC, DP,
		/// the label table or the location path.
		/// </summary>
		private byte[] AsmDirectives()
		{
			byte[] bin = new byte[0];
			if (Opecode.ToUpper().Equals("FCC") || Opecode.ToUpper().Equals("FCN") || Opecode.ToUpper().Equals("FCS"))
			{
				for (int i = 0; i < Operand.Length; i++)
				{
					char dlm = Operand[i];
					// Delimited text: the encoded bytes between the delimiter pair are emitted, so
					// FCC /AB/,13 yields 41 42 0D. A missing closing delimiter is reported, but
					// the bytes already read are still emitted.
					if (Regex.IsMatch(dlm.ToString(), @"[^A-Za-z0-9,$@%_!\-]"))
					{
						string str = "";
						while (++i < Operand.Length && !Operand[i].Equals(dlm))
						{
							str += Operand[i].ToString();
						}
						if (i == Operand.Length || !Operand[i++].Equals(dlm))
						{
							AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, dlm.ToString() + str));
						}
						byte[] asc = Encoding.GetEncoding(IsKanji ? "shift_jis" : "windows-1252").GetBytes(str);
						for (int n = 0; n < asc.Length; n++)
						{
							Output1Byte(ref bin, asc[n]);
						}
					}
					else
					{
						string exp = "";
						while (i < Operand.Length && !Operand[i].Equals(','))
						{
							exp += Operand[i++].ToString();
						}
						int val = Calc(exp);
						if (val > 255 || val < -128)
						{
							AddErrorInfo(ERROR, 値不正, string.Format(AsmMsg.ValueOutOfRange, exp));
						}
						Output1Byte(ref bin, val);
					}
					if (i < Operand.Length)
					{
						if (!Operand[i].Equals(','))
						{
							AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
						}
					}
					if (i == Operand.Length - 1)
					{
						if (Operand[i].Equals(','))
						{
							AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
						}
					}
				}
				// FCN appends a zero byte; FCS sets bit 7 of the last byte, so FCS /AB/ gives 41
				// C2.
				if (Opecode.ToUpper().Equals("FCN"))
				{
					Output1Byte(ref bin, 0x00);
				}
				if (Opecode.ToUpper().Equals("FCS") && bin.Length > 0)
				{
					bin[bin.Length - 1] |= 0x80;
				}
			}
			if (Opecode.ToUpper().Equals("FCB"))
			{
				string[] arg = Operand.Split(new char[] { ',' });
				for (int i = 0; i < arg.Length; i++)
				{
					string s = arg[i];
					if (s.Equals(""))
					{
						AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
						continue;
					}
					int val = Calc(s);
					// Accepts -128..255 so both signed and unsigned byte values fit; Output1Byte
					// keeps the low byte.
					if (val > 255 || val < -128)
					{
						AddErrorInfo(ERROR, 値不正, string.Format(AsmMsg.ValueOutOfRange, s));
					}
					Output1Byte(ref bin, val);
				}
			}
			if (Opecode.ToUpper().Equals("FDB"))
			{
				string[] arg = Operand.Split(new char[] { ',' });
				for (int i = 0; i < arg.Length; i++)
				{
					string s = arg[i];
					if (s.Equals(""))
					{
						AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
						continue;
					}
					int val = Calc(s);
					Output2Bytes(ref bin, val);
				}
			}
			if (Opecode.ToUpper().Equals("FQB"))
			{
				string[] arg = Operand.Split(new char[] { ',' });
				for (int i = 0; i < arg.Length; i++)
				{
					string s = arg[i];
					if (s.Equals(""))
					{
						AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
						continue;
					}
					int val = Calc32(s);
					// The 32-bit value is written high word first: $12345678 becomes 12 34 56 78.
					Output2Bytes(ref bin, Convert.ToInt32(val.ToString("X8").Substring(0, 4), 16));
					Output2Bytes(ref bin, Convert.ToInt32(val.ToString("X8").Substring(4, 4), 16));
				}
			}
			if (Opecode.ToUpper().Equals("ORG"))
			{
				int val = (ushort)Calc(Operand);
				// Outside OS-9 mode, an ORG before any output just moves PC. After output it fills
				// zeros up to the new address, keeping the binary contiguous, and moving backwards
				// is an error. PC $1003 followed by ORG $1008 emits five zero bytes.
				if (!IsOs9)
				{
					if (!IsBegin)
					{
						int org = (ushort)PC;
						if (org > val)
						{
							AddErrorInfo(ERROR, ORG不正, AsmMsg.ReverseAddress);
						}
						else
						{
							for (int n = 0; n < (val - org); n++)
							{
								Output1Byte(ref bin, 0x00);
							}
						}
					}
					else
					{
						PC = val;
					}
					// The label on an ORG line was stored with the old PC, so it is moved to the
					// new one, and a change asks for another pass.
					if (!Label.Equals(""))
					{
						string lb = IsCase ? Label : Label.ToUpper();
						if (lb.StartsWith("@"))
						{
							lb = location + lb;
						}
						if (PC != LabelTable[lb])
						{
							LabelTable[lb] = PC;
							IsContinue = true;
						}
					}
				}
				else
				{
					// In OS-9 mode, ORG only sets the data counter used for RMB labels.
					DC = val;
				}
			}
			if (Opecode.ToUpper().Equals("BSZ") || Opecode.ToUpper().Equals("RMB"))
			{
				int val = (ushort)Calc(Operand);
				// OS-9 RMB reserves data space by advancing DC and emits nothing; otherwise RMB
				// and BSZ emit that many zero bytes.
				if (IsOs9 && Opecode.ToUpper().Equals("RMB"))
				{
					DC += val;
				}
				else
				{
					for (int n = 0; n < val; n++)
					{
						Output1Byte(ref bin, 0x00);
					}
				}
			}
			if (Opecode.ToUpper().Equals("SETDP"))
			{
				int val = Calc(Operand);
				if (val > 255 || val < -128)
				{
					AddErrorInfo(ERROR, 値不正, string.Format(AsmMsg.ValueOutOfRange, Operand));
				}
				else
				{
					DP = val;
				}
			}
			if (Opecode.ToUpper().Equals("END"))
			{
				// An operand on END sets the entry address; otherwise the entry taken from Start
				// remains.
				if (!Operand.Equals(""))
				{
					Entry = Calc(Operand);
				}
			}
			if (Opecode.ToUpper().Equals("EQU"))
			{
				if (Label.Equals(""))
				{
					AddErrorInfo(ERROR, ラベル不正, AsmMsg.LackOfLabel);
				}
				else
				{
					int val = Calc(Operand);
					string lb = IsCase ? Label : Label.ToUpper();
					if (lb.StartsWith("@"))
					{
						lb = location + lb;
					}
					// A changed EQU value asks for another pass; a value still changing in the
					// last pass is an error.
					if (val != LabelTable[lb])
					{
						LabelTable[lb] = val;
						IsContinue = true;
						if (IsLastPass)
						{
							AddErrorInfo(ERROR, ラベル不正, string.Format(AsmMsg.UndecidedLavelValue, Label));
						}
					}
				}
			}
			if (Opecode.ToUpper().Equals("SET"))
			{
				if (Label.Equals(""))
				{
					AddErrorInfo(ERROR, ラベル不正, AsmMsg.LackOfLabel);
				}
				else
				{
					int val = Calc(Operand);
					string lb = IsCase ? Label : Label.ToUpper();
					if (lb.StartsWith("@"))
					{
						lb = location + lb;
					}
					// SET overwrites the value each time without asking for another pass, so such
					// a label may be redefined.
					LabelTable[lb] = val;
				}
			}
			if (Opecode.ToUpper().Equals("OS9"))
			{
				if (IsOs9)
				{
					// Emits the same 10 3F bytes as SWI2, followed by the low byte of the operand.
					Output2Bytes(ref bin, 0x103F);
					int val = Calc(Operand);
					Output1Byte(ref bin, val);
				}
				else
				{
					AddErrorInfo(ERROR, 未定義命令, string.Format(AsmMsg.UnimplementedOpecode, Opecode));
				}
			}
			if (Opecode.ToUpper().Equals("MOD"))
			{
				if (IsOs9)
				{
					// Needs exactly six operands. They produce 87 CD, two 16-bit fields, two byte
					// fields, a check byte equal to 0xFF minus the XOR of those first eight bytes,
					// and then two more 16-bit fields.
					string[] arg = Operand.Split(new char[] { ',' });
					if (arg.Length != 6)
					{
						AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
					}
					else
					{
						Output2Bytes(ref bin, 0x87CD);
						Output2Bytes(ref bin, Calc(arg[0]));
						Output2Bytes(ref bin, Calc(arg[1]));
						Output1Byte(ref bin, Calc(arg[2]));
						Output1Byte(ref bin, Calc(arg[3]));
						byte cs = 0;
						for (int i = 0; i < 8; i++)
						{
							cs ^= bin[i];
						}
						Output1Byte(ref bin, 0xff - cs);
						Output2Bytes(ref bin, Calc(arg[4]));
						Output2Bytes(ref bin, Calc(arg[5]));
					}
				}
				else
				{
					AddErrorInfo(ERROR, 未定義命令, string.Format(AsmMsg.UnimplementedOpecode, Opecode));
				}
			}
			if (Opecode.ToUpper().Equals("ENDM"))
			{
				AddErrorInfo(ERROR, マクロ不正, AsmMsg.EndmWithoutMacro);
			}
			if (Opecode.ToUpper().Equals("PROC"))
			{
				string prog;
				// 無名プロシージャーの場合は"&カウント"
				prog = Label.Equals("") ? (CntProc++).ToString() : Label;
				// Unnamed procedures are numbered by CntProc, which restarts at 0 in each pass, so
				// the same PROC gets the same key in every pass.
				location += (location.Equals("")) ? prog : ("&" + prog);
			}
			if (Opecode.ToUpper().Equals("ENDP"))
			{
				if (location.Equals(""))
				{
					AddErrorInfo(ERROR, 命令不正, AsmMsg.EndpWithoutProc);
				}
				else
				{
					// Removes the last '&' segment of the path, turning 'MAIN&0' back into 'MAIN'.
					string[] prog = location.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
					Array.Resize(ref prog, prog.Length - 1);
					location = string.Join("&", prog);
					if (MacroLocation.Count > 0 && MacroLocation.Peek().Equals(location))
					{
						MacroLocation.Pop();
					}
				}
			}
			return bin;
		}
		/// <summary>
		/// Encodes 8-bit accumulator instructions: the base code for immediate, +0x10 for direct,
		/// +0x20 for indexed or extended indirect, and +0x30 for extended. LDA #5 is 86 05; with DP
		/// 0, LDA $1234 is B6 12 34.
		/// </summary>
		private byte[] AccumulatorOperation(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			switch (GetAddressing())
			{
				case Addressing.Immediate:
					Output1Byte(ref bin, code);
					val = Calc(Operand.Substring(1));
					if (val > 255 || val < -128)
					{
						AddErrorInfo(ERROR, 値不正, AsmMsg.DataLengthUnmatch);
					}
					Output1Byte(ref bin, val);
					break;
				case Addressing.Direct:
					Output1Byte(ref bin, code + 0x10);
					val = Calc(Operand.Substring(1));
					// A forced direct address whose high byte is not DP only warns, and its low
					// byte is emitted anyway.
					if ((ushort)val / 0x100 != DP)
					{
						AddErrorInfo(WARNING, 値不正, AsmMsg.NotMatchDP);
					}
					Output1Byte(ref bin, val);
					break;
				case Addressing.Index:
					Output1Byte(ref bin, code + 0x20);
					OutputPostBytes(ref bin);
					break;
				case Addressing.ExtInDirect:
					Output1Byte(ref bin, code + 0x20);
					val = Calc(Operand[0].Equals('[') ?
						Operand.Substring(1, Operand.Length - 2) : Operand.Substring(2, Operand.Length - 3));
					// Extended indirect is the indexed opcode with postbyte 9F and a 16-bit
					// address, taken from the operand with its '[..]' or '>[..]' removed.
					Output1Byte(ref bin, 0x9F);
					Output2Bytes(ref bin, val);
					break;
				case Addressing.Extend:
					Output1Byte(ref bin, code + 0x30);
					val = Calc(Operand.Substring(1));
					Output2Bytes(ref bin, val);
					break;
				case Addressing.ExtOrDirect:
					val = Calc(Operand);
					// An unprefixed address uses the direct form when its high byte equals DP and
					// no label in it is unsettled. With DP $20, LDA $2040 encodes as 96 40.
					if ((ushort)(val) / 0x100 == DP && !IsUndefLabel)
					{
						Output1Byte(ref bin, code + 0x10);
						Output1Byte(ref bin, val);
					}
					else
					{
						Output1Byte(ref bin, code + 0x30);
						Output2Bytes(ref bin, val);
					}
					break;
				default:
					AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
					break;
			}

			return bin;
		}
		/// <summary>
		/// Encodes memory instructions and JMP: the base code for direct, +0x60 for indexed and
		/// +0x70 for extended, with no immediate form. With DP 0, CLR $10 is 0F 10 and JMP $1234 is
		/// 7E 12 34.
		/// </summary>
		private byte[] MemoryOperation(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			switch (GetAddressing())
			{
				case Addressing.Direct:
					Output1Byte(ref bin, code);
					val = Calc(Operand.Substring(1));
					if ((ushort)val / 0x100 != DP)
					{
						AddErrorInfo(WARNING, 値不正, AsmMsg.NotMatchDP);
					}
					Output1Byte(ref bin, val);
					break;
				case Addressing.Index:
					Output1Byte(ref bin, code + 0x60);
					OutputPostBytes(ref bin);
					break;
				case Addressing.ExtInDirect:
					Output1Byte(ref bin, code + 0x60);
					val = Calc(Operand[0].Equals('[') ?
						Operand.Substring(1, Operand.Length - 2) : Operand.Substring(2, Operand.Length - 3));
					Output1Byte(ref bin, 0x9F);
					Output2Bytes(ref bin, val);
					break;
				case Addressing.Extend:
					Output1Byte(ref bin, code + 0x70);
					val = Calc(Operand.Substring(1));
					Output2Bytes(ref bin, val);
					break;
				case Addressing.ExtOrDirect:
					val = Calc(Operand);
					if ((ushort)val / 0x100 == DP && !IsUndefLabel)
					{
						Output1Byte(ref bin, code);
						Output1Byte(ref bin, val);
					}
					else
					{
						Output1Byte(ref bin, code + 0x70);
						Output2Bytes(ref bin, val);
					}
					break;
				default:
					AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
					break;
			}
			return bin;
		}
		/// <summary>
		/// The offset is the target minus the address after the 2-byte instruction, so BEQ at $1000
		/// to $1010 gives 27 0E. An out-of-range offset matters only in Pass2: it is an error
		/// without optimization, or else the long form is used. Pass is set to 0 during that call
		/// so LongBranch does not try to shorten it again.
		/// </summary>
		private byte[] ShortBranch(int code)
		{
			byte[] bin = new byte[0];
			int offset = (ushort)Calc(Operand) - (ushort)beforePC - 2;
			int backPass = Pass;
			if (offset > 127 || offset < -128)
			{
				if (Pass > 1)
				{
					if (!IsOptimize)
					{
						AddErrorInfo(ERROR, ブランチ不正, AsmMsg.ShortBranchTooFar);
					}
					else
					{
						AddErrorInfo(MESSAGE, ブランチ最適化, AsmMsg.ReplacedLongBranch);
						int[] mnemonic;
						Mnemonic.TryGetValue("L" + Opecode.ToUpper(), out mnemonic);
						Pass = 0;
						bin = LongBranch(mnemonic[0]);
						Pass = backPass;
						return bin;
					}
				}
			}
			Output1Byte(ref bin, code);
			Output1Byte(ref bin, offset);
			return bin;
		}
		/// <summary>
		/// Conditional long branch: prefix 10, the opcode and a 16-bit offset from the end of the
		/// 4-byte instruction. The short form's offset would be this one plus 2, so -130..125 fits
		/// it. In that range Pass2 warns or, when optimizing, emits the short form, with Pass set
		/// to 0 so it does not grow back.
		/// </summary>
		private byte[] LongBranch(int code)
		{
			byte[] bin = new byte[0];
			int offset = (ushort)Calc(Operand) - (ushort)beforePC - 4;
			int backPass = Pass;
			if (offset < 126 && offset > -131 && Pass > 1)
			{
				if (!IsOptimize)
				{
					AddErrorInfo(WARNING, ブランチ警告, AsmMsg.ShortBranchReachable);
				}
				else
				{
					AddErrorInfo(MESSAGE, ブランチ最適化, AsmMsg.ReplacedShortBranch);
					int[] mnemonic;
					Mnemonic.TryGetValue(Opecode.Substring(1).ToUpper(), out mnemonic);
					Pass = 0;
					bin = ShortBranch(mnemonic[0]);
					Pass = backPass;
					return bin;
				}
			}
			Output1Byte(ref bin, 0x10);
			Output1Byte(ref bin, code);
			Output2Bytes(ref bin, offset);
			return bin;
		}
		/// <summary>
		/// Category 6 takes only '#value': one opcode byte and a byte operand checked against
		/// -128..255, except codes 0x8F and 0xCF, which take a 16-bit operand.
		/// </summary>
		private byte[] Immediate(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			Addressing mode = GetAddressing();
			if (mode == Addressing.Immediate)
			{
				Output1Byte(ref bin, code);
				val = Calc(Operand.Substring(1));
				if (code == 0x8f || code == 0xcf)
				{
					Output2Bytes(ref bin, val);
				}
				else
				{
					if (val > 255 || val < -128)
					{
						AddErrorInfo(ERROR, 値不正, string.Format(AsmMsg.ValueOutOfRange, Operand));
					}
					Output1Byte(ref bin, val);
				}
			}
			else
			{
				AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
			}
			return bin;
		}
		/// <summary>
		/// 16-bit version of the accumulator encoding: an immediate value takes two bytes, and the
		/// other modes add 0x10, 0x20 or 0x30 as in AccumulatorOperation. Cmp and Ld reuse it after
		/// writing their prefix byte.
		/// </summary>
		private byte[] AdddSubd(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			switch (GetAddressing())
			{
				case Addressing.Immediate:
					Output1Byte(ref bin, code);
					val = Calc(Operand.Substring(1));
					Output2Bytes(ref bin, val);
					break;
				case Addressing.Direct:
					Output1Byte(ref bin, code + 0x10);
					val = Calc(Operand.Substring(1));
					if ((ushort)val / 0x100 != DP)
					{
						AddErrorInfo(WARNING, 値不正, AsmMsg.NotMatchDP);
					}
					Output1Byte(ref bin, val);
					break;
				case Addressing.Index:
					Output1Byte(ref bin, code + 0x20);
					OutputPostBytes(ref bin);
					break;
				case Addressing.ExtInDirect:
					Output1Byte(ref bin, code + 0x20);
					val = Calc(Operand[0].Equals('[') ?
						Operand.Substring(1, Operand.Length - 2) : Operand.Substring(2, Operand.Length - 3));
					Output1Byte(ref bin, 0x9F);
					Output2Bytes(ref bin, val);
					break;
				case Addressing.Extend:
					Output1Byte(ref bin, code + 0x30);
					val = Calc(Operand.Substring(1));
					Output2Bytes(ref bin, val);
					break;
				case Addressing.ExtOrDirect:
					val = Calc(Operand);
					if ((ushort)val / 0x100 == DP && !IsUndefLabel)
					{
						Output1Byte(ref bin, code + 0x10);
						Output1Byte(ref bin, val);
					}
					else
					{
						Output1Byte(ref bin, code + 0x30);
						Output2Bytes(ref bin, val);
					}
					break;
				default:
					AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
					break;
			}

			return bin;
		}
		/// <summary>
		/// Writes prefix 10 for CMPD and CMPY or 11 for CMPU and CMPS, then the AdddSubd bytes;
		/// CMPY #1 is 10 8C 00 01.
		/// </summary>
		private byte[] Cmp(int code)
		{
			byte[] bin = new byte[0];
			GetAddressing();
			if (Opecode.ToUpper().Equals("CMPD") || Opecode.ToUpper().Equals("CMPY"))
			{
				Output1Byte(ref bin, 0x10);
			}
			if (Opecode.ToUpper().Equals("CMPU") || Opecode.ToUpper().Equals("CMPS"))
			{
				Output1Byte(ref bin, 0x11);
			}
			byte[] ary = AdddSubd(code);
			int n = bin.Length;
			Array.Resize(ref bin, n + ary.Length);
			Array.Copy(ary, 0, bin, n, ary.Length);
			return bin;
		}
		/// <summary>
		/// LDS and LDY add the 10 prefix, so LDY #$1234 is 10 8E 12 34.
		/// </summary>
		private byte[] Ld(int code)
		{
			byte[] bin = new byte[0];
			GetAddressing();
			if (Opecode.ToUpper().Equals("LDS") || Opecode.ToUpper().Equals("LDY"))
			{
				Output1Byte(ref bin, 0x10);
			}
			byte[] ary = AdddSubd(code);
			int n = bin.Length;
			Array.Resize(ref bin, n + ary.Length);
			Array.Copy(ary, 0, bin, n, ary.Length);
			return bin;
		}
		/// <summary>
		/// Stores have no immediate form. The base code is direct, +0x10 indexed and +0x20
		/// extended, with prefix 10 for STS and STY. With DP 0, STX $1234 is BF 12 34.
		/// </summary>
		private byte[] St(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			Addressing mode = GetAddressing();
			if (Opecode.ToUpper().Equals("STS") || Opecode.ToUpper().Equals("STY"))
			{
				Output1Byte(ref bin, 0x10);
			}
			switch (mode)
			{
				case Addressing.Direct:
					Output1Byte(ref bin, code);
					val = Calc(Operand.Substring(1));
					if ((ushort)(val) / 0x100 != DP)
					{
						AddErrorInfo(WARNING, 値不正, AsmMsg.NotMatchDP);
					}
					Output1Byte(ref bin, val);
					break;
				case Addressing.Index:
					Output1Byte(ref bin, code + 0x10);
					OutputPostBytes(ref bin);
					break;
				case Addressing.ExtInDirect:
					Output1Byte(ref bin, code + 0x10);
					val = Calc(Operand[0].Equals('[') ?
						Operand.Substring(1, Operand.Length - 2) : Operand.Substring(2, Operand.Length - 3));
					Output1Byte(ref bin, 0x9F);
					Output2Bytes(ref bin, val);
					break;
				case Addressing.Extend:
					Output1Byte(ref bin, code + 0x20);
					val = Calc(Operand.Substring(1));
					Output2Bytes(ref bin, val);
					break;
				case Addressing.ExtOrDirect:
					val = Calc(Operand);
					if ((ushort)val / 0x100 == DP && !IsUndefLabel)
					{
						Output1Byte(ref bin, code);
						Output1Byte(ref bin, val);
					}
					else
					{
						Output1Byte(ref bin, code + 0x20);
						Output2Bytes(ref bin, val);
					}
					break;
				default:
					AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
					break;
			}
			return bin;
		}
		/// <summary>
		/// JMP's base 0x0E lines up with MemoryOperation's offsets: 0E direct, 6E indexed, 7E
		/// extended.
		/// </summary>
		private byte[] Jmp(int code)
		{
			return MemoryOperation(code);
		}
		/// <summary>
		/// Same layout as St without a prefix: 9D direct, AD indexed, BD extended.
		/// </summary>
		private byte[] Jsr(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			switch (GetAddressing())
			{
				case Addressing.Direct:
					Output1Byte(ref bin, code);
					val = Calc(Operand.Substring(1));
					if ((ushort)val / 0x100 != DP)
					{
						AddErrorInfo(WARNING, 値不正, AsmMsg.NotMatchDP);
					}
					Output1Byte(ref bin, val);
					break;
				case Addressing.Index:
					Output1Byte(ref bin, code + 0x10);
					OutputPostBytes(ref bin);
					break;
				case Addressing.ExtInDirect:
					Output1Byte(ref bin, code + 0x10);
					val = Calc(Operand[0].Equals('[') ?
						Operand.Substring(1, Operand.Length - 2) : Operand.Substring(2, Operand.Length - 3));
					Output1Byte(ref bin, 0x9F);
					Output2Bytes(ref bin, val);
					break;
				case Addressing.Extend:
					Output1Byte(ref bin, code + 0x20);
					val = Calc(Operand.Substring(1));
					Output2Bytes(ref bin, val);
					break;
				case Addressing.ExtOrDirect:
					val = Calc(Operand);
					if ((ushort)val / 0x100 == DP && !IsUndefLabel)
					{
						Output1Byte(ref bin, code);
						Output1Byte(ref bin, val);
					}
					else
					{
						Output1Byte(ref bin, code + 0x20);
						Output2Bytes(ref bin, val);
					}
					break;
				default:
					AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
					break;
			}
			return bin;
		}
		/// <summary>
		/// LEA accepts only indexed or extended-indirect operands, and its opcode is used as is.
		/// </summary>
		private byte[] Lea(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			switch (GetAddressing())
			{
				case Addressing.Index:
					Output1Byte(ref bin, code);
					OutputPostBytes(ref bin);
					break;
				case Addressing.ExtInDirect:
					Output1Byte(ref bin, code);
					val = Calc(Operand[0].Equals('[') ?
						Operand.Substring(1, Operand.Length - 2) : Operand.Substring(2, Operand.Length - 3));
					Output1Byte(ref bin, 0x9F);
					Output2Bytes(ref bin, val);
					break;
				default:
					AddErrorInfo(ERROR, アドレッシング不正, string.Format(AsmMsg.IllegalAddressingMode, Operand));
					break;
			}
			return bin;
		}
		/// <summary>
		/// Encodes 'r1,r2' as the opcode plus a postbyte with r1 in the high nibble, so TFR X,Y is
		/// 1F 12. Registers with bit 3 set are 8-bit; mixing sizes is reported and still encoded.
		/// </summary>
		private byte[] ExgTfr(int code)
		{
			byte[] bin = new byte[0];
			int r1, r2;
			string[] parm = Operand.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (parm.Length != 2)
			{
				AddErrorInfo(ERROR, オペランド不正, string.Format(AsmMsg.IllegalOperand, Operand));
			}
			else
			{

				r1 = GetRR(parm[0]);
				r2 = GetRR(parm[1]);
				if ((r1 & 8) != (r2 & 8))
				{
					AddErrorInfo(ERROR, レジスタ不正, AsmMsg.RegisterLengthUnmatch);
				}
				Output1Byte(ref bin, code);
				Output1Byte(ref bin, r1 * 0x10 + r2);
			}
			return bin;
		}
		/// <summary>
		/// Builds the register mask for push and pull, so PSHS A,B,X is 34 16. U and S share bit
		/// 0x40, and each is rejected on the instruction that uses it as its own stack. A bit
		/// already set is reported, so 'A,D' fails because D is A plus B. An unknown name uses
		/// 0x100, which Output1Byte drops from the mask byte.
		/// </summary>
		private byte[] PshPul(int code)
		{
			byte[] bin = new byte[0];
			int val = 0;
			int tmp = 0;
			foreach (string s in Operand.Split(new char[] { ',' }))
			{
				switch (s.ToUpper())
				{
					case "PC":
						tmp = 0x80;
						break;
					case "U":
						tmp = 0x40;
						if (Opecode.ToUpper().Equals("PSHU") || Opecode.ToUpper().Equals("PULU"))
						{
							AddErrorInfo(ERROR, レジスタ不正, string.Format(AsmMsg.IncorrectRegister, s));
						}
						break;
					case "S":
						tmp = 0x40;
						if (Opecode.ToUpper().Equals("PSHS") || Opecode.ToUpper().Equals("PULS"))
						{
							AddErrorInfo(ERROR, レジスタ不正, string.Format(AsmMsg.IncorrectRegister, s));
						}
						break;
					case "Y":
						tmp = 0x20;
						break;
					case "X":
						tmp = 0x10;
						break;
					case "DP":
						tmp = 0x08;
						break;
					case "B":
						tmp = 0x04;
						break;
					case "A":
						tmp = 0x02;
						break;
					case "CC":
						tmp = 0x01;
						break;
					case "D":
						tmp = 0x06;
						break;
					default:
						AddErrorInfo(ERROR, レジスタ不正, string.Format(AsmMsg.IncorrectRegister, s));
						tmp = 0x100;
						break;
				}
				if ((val & tmp) != 0)
				{
					AddErrorInfo(ERROR, レジスタ不正, string.Format(AsmMsg.IncorrectRegister, s));
				}
				val |= tmp;
			}
			Output1Byte(ref bin, code);
			Output1Byte(ref bin, val);
			return bin;
		}
		/// <summary>
		/// Unconditional short branch or call: 2 bytes, with the offset taken from the end of the
		/// instruction. optimize is false when called from LbraLbsr, which stops the two from
		/// switching back and forth.
		/// </summary>
		private byte[] BraBsr(int code, bool optimize)
		{
			byte[] bin = new byte[0];
			int offset = (ushort)Calc(Operand) - (ushort)beforePC - 2;
			if ((offset > 127 || offset < -128) && Pass > 1 && optimize)
			{
				if (!IsOptimize)
				{
					AddErrorInfo(ERROR, ブランチ不正, AsmMsg.ShortBranchTooFar);
				}
				else
				{
					AddErrorInfo(MESSAGE, ブランチ最適化, AsmMsg.ReplacedLongBranch);
					int[] mnemonic;
					Mnemonic.TryGetValue("L" + Opecode.ToUpper(), out mnemonic);
					return LbraLbsr(mnemonic[0], false);
				}
			}
			Output1Byte(ref bin, code);
			Output1Byte(ref bin, offset);
			return bin;
		}
		/// <summary>
		/// LBRA and LBSR have no prefix, so they are 3 bytes and the offset is from the start plus
		/// 3. The short form's offset would be one larger, so -129..126 fits it and triggers the
		/// warning or the switch to BraBsr.
		/// </summary>
		private byte[] LbraLbsr(int code, bool optimize)
		{
			byte[] bin = new byte[0];
			int offset = (ushort)Calc(Operand) - (ushort)beforePC - 3;
			if (offset < 127 && offset > -130 && Pass > 1 && optimize)
			{
				if (!IsOptimize)
				{
					AddErrorInfo(WARNING, ブランチ警告, AsmMsg.ShortBranchReachable);
				}
				else
				{
					AddErrorInfo(MESSAGE, ブランチ最適化, AsmMsg.ReplacedShortBranch);
					int[] mnemonic;
					Mnemonic.TryGetValue(Opecode.Substring(1).ToUpper(), out mnemonic);
					return BraBsr(mnemonic[0], false);
				}
			}
			Output1Byte(ref bin, code);
			Output2Bytes(ref bin, offset);
			return bin;
		}
		/// <summary>
		/// Writes the indexed postbyte and any offset bytes after the opcode. Register bits come
		/// from GetIdxRR, and 0x10 marks indirect. ',R' is 84, ',R+' 80, ',R++' 81, ',-R' 82,
		/// ',--R' 83, 'A,R' 86, 'B,R' 85 and 'D,R' 8B. Constant offsets use 88 for 8 bits and 89
		/// for 16 bits; PC-relative offsets use 8C and 8D.
		/// </summary>
		private void OutputPostBytes(ref byte[] bin)
		{
			int data = 0;
			IndexInfo info = IndexAnalysis();
			if (info.Mode.Equals(IndexMode.ZeroOffset))
			{
				data = info.Indirect ? 0x94 : 0x84;
				Output1Byte(ref bin, data + GetIdxRR(info.Param2));
			}
			if (info.Mode.Equals(IndexMode.AutoInc) || info.Mode.Equals(IndexMode.AutoInc2))
			{
				data = info.Indirect ? 0x90 : 0x80;
				if (info.Mode.Equals(IndexMode.AutoInc2))
				{
					data += 0x01;
				}
				Output1Byte(ref bin, data + GetIdxRR(info.Param2));
				// Indirect single increment or decrement is reported, and its postbyte is written
				// anyway.
				if (info.Indirect && info.Mode.Equals(IndexMode.AutoInc))
				{
					AddErrorInfo(ERROR, インデックス不正, AsmMsg.IllegalIndirectAutoIncDec);
				}
			}
			if (info.Mode.Equals(IndexMode.AutoDec) || info.Mode.Equals(IndexMode.AutoDec2))
			{
				data = info.Indirect ? 0x92 : 0x82;
				if (info.Mode.Equals(IndexMode.AutoDec2))
				{
					data += 0x01;
				}
				Output1Byte(ref bin, data + GetIdxRR(info.Param2));
				if (info.Indirect && info.Mode.Equals(IndexMode.AutoDec))
				{
					AddErrorInfo(ERROR, インデックス不正, AsmMsg.IllegalIndirectAutoIncDec);
				}
			}
			if (info.Mode.Equals(IndexMode.AccumuOffset))
			{
				switch (info.Param1.ToUpper())
				{
					case "A":
						data = 0x86;
						break;
					case "B":
						data = 0x85;
						break;
					case "D":
						data = 0x8B;
						break;
					default:
						AddErrorInfo(ERROR, インデックス不正, string.Format(AsmMsg.IllegalOperand, Operand));
						break;
				}
				if (info.Indirect)
				{
					data += 0x10;
				}
				Output1Byte(ref bin, data + GetIdxRR(info.Param2));
			}
			if (info.Mode.Equals(IndexMode.ConstantOffset) || info.Mode.Equals(IndexMode.PCR))
			{
				int offset = 0;
				char c = info.Param1[0];
				// A '<' or '>' before the offset forces 8 or 16 bits; combined with indirect
				// brackets it is reported.
				if (c.Equals('<') || c.Equals('>'))
				{
					offset = Calc(info.Param1.Substring(1));
					if (info.Indirect)
					{
						AddErrorInfo(ERROR, インデックス不正, string.Format(AsmMsg.IllegalOperand, Operand));
					}
					info.offset = c.Equals('<') ? 8 : 16;
				}
				else
				{
					offset = Calc(info.Param1);
				}
				if (info.Mode.Equals(IndexMode.PCR) && info.Param2.ToUpper().Equals("PCR"))
				{
					// Output1Byte has already counted the opcode, so PC is the postbyte's address
					// and PC + 2 is the end of the instruction with an 8-bit offset. LEAX
					// $1010,PCR with LEAX at $1000 gives offset 13, encoded 30 8C 0D. A 16-bit
					// offset makes the instruction one byte longer, so the offset drops by 1 and
					// IsUndefLabel is set to force that form.
					offset = (ushort)offset - ((ushort)PC + 2);
					if (info.offset.Equals(16) || (!info.offset.Equals(8) && (IsUndefLabel || offset > 127 || offset < -128)))
					{
						offset -= 1;
						IsUndefLabel = true;
					}
				}
				// The 5-bit form is used for -16..15 when the offset is not indirect, not forced
				// and fully known; the offset sits in the low five bits, so -1,X gives 0x1F and
				// 3,Y gives 0x23.
				if (offset >= -16 && offset <= 15 && !info.Indirect && !IsUndefLabel && info.offset == 0
					&& !info.Mode.Equals(IndexMode.PCR))
				{
					data = offset < 0 ? (0x10 + (0x10 + offset)) : offset;
					Output1Byte(ref bin, data + GetIdxRR(info.Param2));
				}
				else if ((offset >= -128 && offset <= 127 && !IsUndefLabel) || info.offset.Equals(8))
				{
					// The 8-bit form is used when the offset fits and is known, or when '<' forces
					// it; an out-of-range forced value is then reported. A '>' prefix on a small
					// known value also arrives here and goes to the 16-bit encoding below.
					if (!info.offset.Equals(16))
					{
						if (offset > 127 || offset < -128)
						{
							AddErrorInfo(ERROR, 値不正, string.Format(AsmMsg.ValueOutOfRange, info.Param1));
						}
						if (info.Mode.Equals(IndexMode.ConstantOffset))
						{
							data = info.Indirect ? 0x98 : 0x88;
						}
						else
						{
							data = info.Indirect ? 0x9C : 0x8C;
						}
						if (info.Mode.Equals(IndexMode.ConstantOffset))
						{
							Output1Byte(ref bin, data + GetIdxRR(info.Param2));
						}
						else
						{
							Output1Byte(ref bin, data);
						}
						Output1Byte(ref bin, offset);
					}
					else
					{
						if (info.Mode.Equals(IndexMode.ConstantOffset))
						{
							data = info.Indirect ? 0x99 : 0x89;
						}
						else
						{
							data = info.Indirect ? 0x9D : 0x8D;
						}
						if (info.Mode.Equals(IndexMode.ConstantOffset))
						{
							Output1Byte(ref bin, data + GetIdxRR(info.Param2));
						}
						else
						{
							Output1Byte(ref bin, data);
						}
						Output2Bytes(ref bin, offset);
					}
				}
				else
				{
					if (info.Mode.Equals(IndexMode.ConstantOffset))
					{
						data = info.Indirect ? 0x99 : 0x89;
					}
					else
					{
						data = info.Indirect ? 0x9D : 0x8D;
					}
					if (info.Mode.Equals(IndexMode.ConstantOffset))
					{
						Output1Byte(ref bin, data + GetIdxRR(info.Param2));
					}
					else
					{
						Output1Byte(ref bin, data);
					}
					Output2Bytes(ref bin, offset);
				}
			}
		}
		/// <summary>
		/// An unknown register is reported and encoded with X's bits.
		/// </summary>
		private int GetIdxRR(string reg)
		{
			int val = 0;
			switch (reg.ToUpper())
			{
				case "X":
					val = 0x00;
					break;
				case "Y":
					val = 0x20;
					break;
				case "U":
					val = 0x40;
					break;
				case "S":
					val = 0x60;
					break;
				default:
					AddErrorInfo(ERROR, インデックス不正, string.Format(AsmMsg.IllegalIndexRegister, reg));
					break;
			}
			return val;
		}
		/// <summary>
		/// Register numbers for EXG and TFR: 16-bit registers are 0-5 and 8-bit registers 8-11. An
		/// unknown name is reported and treated as D.
		/// </summary>
		private int GetRR(string reg)
		{
			int val = 0;
			switch (reg.ToUpper())
			{
				case "D":
					val = 0;
					break;
				case "X":
					val = 1;
					break;
				case "Y":
					val = 2;
					break;
				case "U":
					val = 3;
					break;
				case "S":
					val = 4;
					break;
				case "PC":
					val = 5;
					break;
				case "A":
					val = 8;
					break;
				case "B":
					val = 9;
					break;
				case "CC":
					val = 10;
					break;
				case "DP":
					val = 11;
					break;
				default:
					AddErrorInfo(ERROR, レジスタ不正, string.Format(AsmMsg.IncorrectRegister, reg));
					break;
			}
			return val;
		}
		/// <summary>
		/// Appends the low byte of val and advances PC, so -1 becomes FF. Nothing is emitted and PC
		/// does not move while listing is off inside IFP1.
		/// </summary>
		private void Output1Byte(ref byte[] bin, int val)
		{
			if (!IsList)
			{
				return;
			}
			val = (ushort)val % 0x100;
			Array.Resize(ref bin, bin.Length + 1);
			bin[bin.Length - 1] = (byte)val;
			PC++;
		}
		/// <summary>
		/// High byte first: $1234 gives 12 34.
		/// </summary>
		private void Output2Bytes(ref byte[] bin, int val)
		{
			Output1Byte(ref bin, (ushort)val / 0x100);
			Output1Byte(ref bin, (ushort)val % 0x100);
		}
		/// <summary>
		/// Formats one or more listing lines for the current line: a five-digit line number (Line +
		/// 1), the start address pc, the emitted bytes in hex, then the label, opcode, operand and
		/// comment. Lines in skipped code are left out, and conditional directives are listed only
		/// when an error was recorded on their line.
		/// </summary>
		private void WriteAsmList(byte[] obj, int pc, bool ismacro)
		{
			bool useundef = false;
			foreach (ErrorInfo info in Err)
			{
				if (info.Line == Line)
				{
					useundef = true;
					break;
				}
			}
			int[] opecode;
			string label = IsCase ? Label : Label.ToUpper();
			string opcode = Opecode.ToUpper();
			if(label.StartsWith("@"))
			{
				label = location + label;
			}
			// Unknown opcodes, macro names among them, get category 99 so the checks below treat
			// them as ordinary lines.
			if (!Mnemonic.TryGetValue(opcode, out opecode))
			{
				Array.Resize(ref opecode, 2);
				opecode[0] = 0xff;
				opecode[1] = 99;
			}
			if (!IsAssemble && opecode[1] != 19)
			{
				return;
			}
			if (opecode[1] == 19 && !useundef)
			{
				return;
			}
			string hexstr = "";
			string spc = new string(' ', 23);
			string asmline = string.Format("{0,-8}  {1,-6} {2,-12}  {3}", Label, Opecode, Operand, Comment).TrimEnd();
			if (obj.Length == 0)
			{
				if (!ismacro)
				{
					// Lines without bytes that define a value show it in the address column: EQU,
					// SET and a labelled PROC show the label's value, and a labelled OS-9 RMB
					// shows its data address.
					if (opcode.Equals("EQU") || opcode.Equals("SET")
					|| (opcode.Equals("PROC") && !Label.Equals("")))
					{
						if (!Label.Equals(""))
						{
							AsmList.Add((Line + 1).ToString("D5") + "               "
								+ ((short)LabelTable[label]).ToString("X4") + "    " + asmline);
						}
						else
						{
							AsmList.Add((Line + 1).ToString("D5") + "               "
								+ 0.ToString("X4") + "    " + asmline);
						}
						return;
					}
				}
				if (!ismacro && opcode.Equals("RMB") && IsOs9 && !Label.Equals(""))
				{
					AsmList.Add((Line + 1).ToString("D5") + "               "
						+ ((short)LabelTable[label]).ToString("X4") + "    " + asmline);
					return;
				}
				AsmList.Add((Line + 1).ToString("D5") + spc + asmline);
				return;
			}
			string[] arr = new string[obj.Length];
			for (int i = 0; i < obj.Length; i++)
			{
				arr[i] = obj[i].ToString("X2");
			}
			if (obj.Length == 1)
			{
				hexstr = string.Format(" {0}              ", arr[0]);
			}
			if (opcode.Equals("FCB") || opcode.Equals("FDB") || opcode.Equals("FQB")
				|| opcode.Equals("FCC") || opcode.Equals("FCN") || opcode.Equals("FCS")
				|| opcode.Equals("BSZ") || opcode.Equals("RMB")
				|| opcode.Equals("ORG") || opcode.Equals("EMOD") || opcode.Equals("MOD"))
			{
				// ORG padding bytes are not shown, only the source line.
				if (opcode.Equals("ORG"))
				{
					AsmList.Add((Line + 1).ToString("D5") + spc + asmline);
					return;
				}
				if (opcode.Equals("FDB"))
				{
					// FDB output wraps at three words per row, and later rows show only the
					// address and the bytes; FQB wraps at one long word per row and other data at
					// five bytes.
					for (int i = 0; i < obj.Length; i += 6)
					{
						hexstr = " ";
						for (int n = 0; n < 3; n++)
						{
							if (i + n * 2 < obj.Length)
							{
								hexstr += arr[i + n * 2] + arr[i + n * 2 + 1] + " ";
							}
							else
							{
								hexstr += "     ";
							}
						}
						if (i == 0)
						{
							AsmList.Add(string.Format("{0}  {1}{2} {3}", (Line + 1).ToString("D5")
								, ((short)pc).ToString("X4"), hexstr, asmline));
						}
						else
						{
							AsmList.Add(string.Format("       {0}{1}", ((short)(pc + i)).ToString("X4"), hexstr));
						}
					}
					return;
				}
				if (opcode.Equals("FQB"))
				{
					for (int i = 0; i < obj.Length; i += 4)
					{
						hexstr = " ";
						for (int n = 0; n < 1; n++)
						{
							if (i + n * 4 < obj.Length)
							{
								hexstr += arr[i + n * 4] + arr[i + n * 4 + 1] + " "
									+ arr[i + n * 4 + 2] + arr[i + n * 4 + 3] + " ";
							}
							else
							{
								hexstr += "          ";
							}
						}
						if (i == 0)
						{
							AsmList.Add(string.Format("{0}  {1}{2}      {3}", (Line + 1).ToString("D5")
								, ((short)pc).ToString("X4"), hexstr, asmline));
						}
						else
						{
							AsmList.Add(string.Format("       {0}{1}", ((short)(pc + i)).ToString("X4"), hexstr));
						}
					}
					return;
				}
				if (opcode.Equals("BSZ") || opcode.Equals("RMB"))
				{
					// Reserved blocks show their length instead of the zero bytes, so RMB 16 shows
					// 0010.
					hexstr = "         ";
					AsmList.Add(string.Format("{0}  {1}{2}{3}    {4}", (Line + 1).ToString("D5")
						, ((short)pc).ToString("X4"), hexstr, ((short)(obj.Length)).ToString("X4"), asmline));
					return;
				}
				for (int i = 0; i < obj.Length; i += 5)
				{
					hexstr = " ";
					for (int n = 0; n < 5; n++)
					{
						if (i + n < obj.Length)
						{
							hexstr += arr[i + n] + " ";
						}
						else
						{
							hexstr += "   ";
						}
					}
					if (i == 0)
					{
						AsmList.Add(string.Format("{0}  {1}{2} {3}", (Line + 1).ToString("D5")
							, ((short)pc).ToString("X4"), hexstr, asmline));
					}
					else
					{
						AsmList.Add(string.Format("       {0}{1}", ((short)(pc + i)).ToString("X4"), hexstr));
					}
				}
				return;
			}
			if (obj.Length == 2)
			{
				hexstr = string.Format(" {0}   {1}         ", arr[0], arr[1]);
			}
			if (obj.Length == 3)
			{
				// The prefix bytes 10 and 11 print joined to the opcode as four digits. Otherwise,
				// a comma in the operand means the second byte is a postbyte, printed apart from
				// the offset that follows.
				if (obj[0] == 0x10 || obj[0] == 0x11)
				{
					hexstr = string.Format(" {0}{1} {2}         ", arr[0], arr[1], arr[2]);
				}
				else if (Operand.Contains(","))
				{
					hexstr = string.Format(" {0}   {1} {2}      ", arr[0], arr[1], arr[2]);
				}
				else
				{
					hexstr = string.Format(" {0}   {1}{2}       ", arr[0], arr[1], arr[2]);
				}
			}
			if (obj.Length == 4)
			{
				if (obj[0] == 0x10 || obj[0] == 0x11)
				{
					hexstr = string.Format(" {0}{1} {2}{3}       ", arr[0], arr[1], arr[2], arr[3]);
				}
				else
				{
					hexstr = string.Format(" {0}   {1} {2}{3}    ", arr[0], arr[1], arr[2], arr[3]);
				}
			}
			if (obj.Length == 5)
			{
				hexstr = string.Format(" {0}{1} {2} {3}{4}    ", arr[0], arr[1], arr[2], arr[3], arr[4]);
			}
			AsmList.Add((Line + 1).ToString("D5") + "  " + ((short)pc).ToString("X4") + hexstr + asmline);
		}
	}
}
