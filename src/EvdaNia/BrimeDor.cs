/*
 * Compiles a BASIC-like source language into 6809 assembly text, run by Execute in a fixed order.
 * PreProcess expands #include, #define and #if into the Text line array. LexAnalysis turns those
 * lines into the shared token list List. SetTables fills the label, function, constant and
 * variable tables, and Parse walks the tokens through Statement and a recursive-descent expression
 * parser that keeps intermediate values on the U stack. Optimize then rewrites peephole patterns.
 * Each stage reads state left by the earlier ones (Text, List, the tables, labelno, location), so
 * the calls must keep that order; errors collect in Err instead of stopping the run.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Linq;
namespace EvdaNia
{
	public class BrimeDor
	{
		/// <summary>
		/// Nesting depth of (* *) comments. It survives from one LineAnalysis call to the next, so
		/// a comment opened on one line can close on a later one.
		/// </summary>
		private int comment;
		/// <summary>
		/// True while a block comment is still open at the end of a line, so the next line starts
		/// in comment mode.
		/// </summary>
		private bool IsComment;
		/// <summary>
		/// True between #asm and #endasm. Each line in between becomes one Asm token holding the
		/// raw text.
		/// </summary>
		private bool IsAsm;
		/// <summary>
		/// Set by PRINT or '?' and cleared by ';' or the end of the line. While it is set, "//" is
		/// read as two '/' output items rather than a v2 line comment.
		/// </summary>
		private bool IsPrint;
		
		/* エラー種別 */
		const int NORMAL = 0;
		/// <summary>
		/// Error severities stored in ErrorInfo.Type. GetErrStatus ranks ERROR above WARNING above
		/// NORMAL.
		/// </summary>
		const int WARNING = -1;
		const int ERROR = -2;
		
		/* エラーコード */
		const int 文法不正 = 10;
		/// <summary>
		/// Error codes stored in ErrorInfo.Code and carried by KCException; they classify the
		/// message but do not change control flow.
		/// </summary>
		const int ラベル不正 = 20;
		const int ラベル重複定義 = 22;
		const int 変数不正 = 30;
		const int 変数重複定義 = 32;
		const int 式不正 = 40;
		const int ファイル不正 = 50;
		const int 条件コンパイル不正 = 60;
		const int 関数不正 = 70;
		const int マクロ不正 = 90;
		const int コンパイル不正 = 100;
		const int プログラム不正 = 102;
		
		/// <summary>
		/// AsmAdd appends this tag and a six-digit source index to every generated assembly line.
		/// IsMatch demands the tag, so lines added without it (library text, raw #asm lines) are
		/// never touched by Optimize.
		/// </summary>
		const string ASMMSG = "_Line=";
		/// <summary>
		/// PreProcess throws once the include depth passes this value, which ends runaway recursive
		/// includes.
		/// </summary>
		const int MAX_INCLUDE_NEST = 255;
		
		/// <summary>
		/// Every FUNCTION name in the source, uppercased when ignoreCase is set.
		/// DeleteUnusedFunction fills it and FunctionSearch uses it to spot identifiers that are
		/// calls.
		/// </summary>
		List<string> FunctionList = new List<string>();
		
		/// <summary>
		/// In non-v2 mode LineAnalysis splits these words off the front of a letter run, so
		/// "GOTOLOOP" lexes as GOTO followed by LOOP.
		/// </summary>
		string[] TopKeywordList = { "CALL", "CODE", "CONST", "CPOKE", "DEF", "END", "FOR", "GOSUB",
			"GOTO","IF", "POKE", "PRINT", "REPEAT", "RETURN", "WHILE"};
		/// <summary>
		/// Always part of KeywordList; SetKeywordList copies it first.
		/// </summary>
		string[] OrgKeywordList = { "ABS", "ADR", "AND", "CALL", "CHR$", "CODE", "CONST", "CPOKE", "DEF", "ELSE",
			"END", "FI", "FOR", "GET", "GOSUB", "GOTO", "HEX$", "HEX2$", "HIGH", "IF", "INPUT", "LOW", "NEXT", "NOT",
			"OR", "PEEK", "POKE", "PRINT", "REPEAT", "RETURN", "RND", "SEX", "SGN", "SPC$", "STEP", "THEN", "TO",
			"UNTIL", "WEND", "WHILE"}; /*  旧キーワード */
		/// <summary>
		/// Added to KeywordList only when isv2 is set, so in v1 these words stay plain identifiers.
		/// </summary>
		string[] ExKeywordList = { "ANDALSO", "BREAK", "CASE", "CONTINUE", "DEFAULT", "DIM", "DPEEK", "DPOKE", "FUNCTION",
			"IIF", "MOD", "ORELSE", "SIZEOF", "STR$", "SWITCH", "SWEND"}; /*  新キーワード */
		/// <summary>
		/// Rebuilt by SetKeywordList on each run. LexAnalysis and SetKeyword compare uppercased
		/// identifier text against it to retype tokens as Keyword.
		/// </summary>
		List<string> KeywordList = new List<string>(); /* キーワード */
		
		/// <summary>
		/// Token kinds. The lexer produces only the basic kinds; Identifier tokens are later
		/// retyped in place (Function, Label, Constant, Variable, Local, Parameter, Array) by the
		/// table builders.
		/// </summary>
		private enum  Type {
			Keyword=0, Identifier=2, Function=10, Constant=12, Label=14,
			Variable=16, Local=18, Parameter=20, Argument=22, ConstArg=24, MacroParameter=26, Array=28,
			Number=30, Character=32, String=34, Plus=40, Minus=42, Multi=44, Divi=46, Equal=50, Comparison=52,
			AutoIncDec=54, CompoundAssign=56, LParen=60, RParen=61, LBracket=62, RBracket=63, LCurl=64, RCurl=65,
			Sharp=70, Exclamation=71, Comma=72, Colon=73, SemiColon=74, Percent=75, Asm=80, Include=82, If=84, Define=86, Option=88,
			Eol=90, Blank=92, Comment=94, Null=96, Other=98
		};
		
		/// <summary>
		/// One line after preprocessing. Its index in Text is the line value stored in tokens and
		/// errors; FileName and Line point back to the original file and its 1-based line.
		/// </summary>
		private class KText {
			public int Line = 0;
			public string Text = "";
			public string FileName = "";
		}
		/// <summary>
		/// Grown by TextAdd during PreProcess and read by LexAnalysis, ErrAdd, GetXrefList and
		/// SourceText.
		/// </summary>
		private KText[] Text = new KText[0];
		
		/// <summary>
		/// Thrown by the parsing and declaration routines. Statement, the Declare methods and
		/// PreProcess catch it, record Code and Message through ErrAdd, then resume.
		/// </summary>
		private class KCException : Exception
		{
			public int Code { get; private set; }
			public KCException(string message, int code) : base(message)
			{
				Code = code;
			}
		}
		
		/// <summary>
		/// Equality, hashing and ordering use only Key, which Tokens assigns in insertion order, so
		/// two tokens with the same text and type are still distinct.
		/// </summary>
		private class Token: IComparable, IComparable<Token>
	    {
			private int Key;
			public string Text;
			public Type Type;
			public int Line;
			public int Value;
	
			public Token(int key, string text, Type type, int line, int val)
			{
		       Key = key;
			   Text = text;
		       Type = type;
		       Line = line;
		       Value = val;
			}
			/* nullトークン */
			public Token(int key)
			{
		       // A null token (Type.Null) returned by Tokens for any index out of range. Loops
		       // test for it instead of checking bounds.
		       Key = key;
			   Text = "null";
		       Type = Type.Null;
		       Line = 0;
		       Value = 0;
			}
			
		    public override bool Equals(Object obj) {
		        if (obj == null || GetType() != obj.GetType()) {
		            return false;
		        }
		        Token item = (Token)obj;
		        return (Key.Equals(item.Key));
		    }
		    public override int GetHashCode() {return Key;}
			public int CompareTo(Token other) {
				if (other == null)
		        {
		            return 1;
		        }
		        return this.Key.CompareTo(other.Key);
			}
			public int CompareTo(Object obj) {
				if (obj == null)
		        {
		            return 1;
		        }
				if (GetType() != obj.GetType())
		        {
					throw new ArgumentException(KCMsg.TypeUnmatch, obj.GetType().ToString());
				}
		        return CompareTo((Token)obj);
			}
		}
	
	    /// <summary>
	    /// Walks an ArrayList. MoveNext stops advancing at Count, and Current throws before the
	    /// first MoveNext or after the end.
	    /// </summary>
	    private class Enumerator : IEnumerator
	    {
			int _cursor;
			object IEnumerator.Current { get {
					if (_cursor < 0 || _cursor == _list.Count)
						throw new InvalidOperationException();
					return _list[_cursor];
				} }
	
			ArrayList _list = new ArrayList();
			public Enumerator() {}
			public Enumerator(ArrayList list)
			{
				_cursor = -1;
				_list = list;
			}
			void IEnumerator.Reset() {_cursor = -1;}
			Boolean IEnumerator.MoveNext() {
				if (_cursor < _list.Count)
					_cursor++;
				return (!(_cursor == _list.Count));
			}
		};
	
		/// <summary>
		/// Token list with a cursor Pos. Current, NextToken, PrevToken and MoveNext all skip Blank
		/// and Comment tokens, and the indexer returns a null token rather than throwing when out
		/// of range.
		/// </summary>
		private class Tokens: ICollection
		{
			ArrayList _list = new ArrayList();
			int ICollection.Count {get {return _list.Count;}}
			Object ICollection.SyncRoot { get { return this ; } }
			Boolean ICollection.IsSynchronized { get { return false ; } }
			/// <summary>
			/// Incremented on every Add and never reset by Clear, so keys stay unique within one
			/// Tokens instance.
			/// </summary>
			int indexkey = 0;
			int pos;
	
			public Tokens() {_list.Clear();}
			void ICollection.CopyTo(Array list, int index) {
				foreach( Object t in _list )
				{
					list.SetValue(t, index);
					index++;
				}
			}
			IEnumerator IEnumerable.GetEnumerator() {return new Enumerator(_list);}
			public Token this[int index]
			{
				get {
					if (index >= _list.Count || index < 0)
						return new Token(0);
					return (Token)_list[index];
				}
			}
			public int Pos
			{
				get {return pos;}
				set {pos = value;}
			}
			public void Add(string text, Type type, int line, int val)
			{
				// The caller's line number lands in Token.Line; it is an index into Text for the
				// main list.
				Token t = new Token(indexkey++, text, type, line, val);
				_list.Add(t);
			}
			public void Add(string text, Type type, int line)
			{
				Token t = new Token(indexkey++, text, type, line, 0);
				_list.Add(t);
			}
			public void Add(Token t)
			{
				// Stores a copy with a fresh key, so retyping a token in this list does not change
				// the original it came from.
				Token t1 = new Token(indexkey++, t.Text, t.Type, t.Line, t.Value);
				_list.Add(t1);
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
			/// <summary>
			/// Drops only the last token; an empty list is left unchanged.
			/// </summary>
			public void Remove()
			{
				if (_list.Count > 0)
					_list.RemoveAt(_list.Count - 1);
			}
			public Token Current()
			{
				// Reading Current moves pos past blanks and comments as a side effect, so Pos can
				// change merely by inspecting the token.
				pos = SkipBlank(pos);
				if (pos < 0 || pos >= _list.Count)
					return new Token(0);
				return (Token)_list[pos];
			}
			public Token PrevToken()
			{
				// Walks backward from the token before pos over blanks and comments; at the start
				// of the list a null token is returned. SetFunction uses this to tell whether an
				// identifier begins a statement.
				int i = pos-1;
				while( i >= 0 && i < _list.Count && (
				(((Token)_list[i]).Type == Type.Blank || ((Token)_list[i]).Type == Type.Comment)) ) {
					i--;
				}
				if (i < 0 || i >= _list.Count)
					return new Token(0);
				return (Token)_list[i];
			}
			public Token NextToken()
			{
				int i = SkipBlank(pos+1);
				if (i < 0 || i >= _list.Count)
					return new Token(0);
				return (Token)_list[i];
			}
			public int MoveNext()
			{
				// Pos is clamped to Count; Pos == Count means past the end, and Current then
				// yields a null token.
				pos = SkipBlank(pos+1);
				if (pos >= _list.Count)
					pos = _list.Count;
				return pos;
			}
			public void Trim()
			{
				// Strips trailing Blank, Comment and Eol tokens. The #define checks rely on this
				// so that "##" is compared with the real last token of a macro body.
				while (Count() > 0 && (((Token)_list[Count() - 1]).Type == Type.Blank || ((Token)_list[Count() - 1]).Type == Type.Comment
				|| ((Token)_list[Count() - 1]).Type == Type.Eol))
					Remove();
				if (pos >= _list.Count)
					pos = _list.Count;
			}
			private int SkipBlank(int p)
			{
				while( p < _list.Count && (((Token)_list[p]).Type == Type.Blank || ((Token)_list[p]).Type == Type.Comment) ) {
					p++;
				}
				return p;
			}
			public bool IsToken(Type type, string text)
			{
				// Keyword and directive tokens compare without case, so IsToken(Type.Keyword, "END
				// FUNCTION") matches "End Function"; all other kinds need an exact text match.
				string cu = Current().Text;
				string tx = text;
				switch( type ) {
					case Type.Keyword:
					case Type.Asm:
					case Type.Include:
					case Type.If:
					case Type.Define:
					case Type.Option:
						cu = cu.ToUpper(); tx = tx.ToUpper(); break;
				}
				if (Current().Type == type && cu.Equals(tx))
					return true;
				return false;
			}
			public bool IsToken(Type type)
			{
				if (Current().Type == type)
					return true;
				return false;
			}
			public string[] RebuildText()
			{
				// The lexer stores strings and characters without quotes, so they are re-quoted
				// here. Eol becomes a newline before the split; since each line ends in Eol, the
				// array normally ends with an empty element.
				StringBuilder sb = new StringBuilder();
				foreach (Token t in _list)
				{
					switch(t.Type) {
						case Type.String: sb.Append("\"" + t.Text + "\""); break;
						case Type.Character: sb.Append("'" + t.Text + "'"); break;
						case Type.Eol: sb.Append("\n"); break;
						default: sb.Append(t.Text); break;
					}
				}
				return sb.ToString().Split(new char[] {'\n'});
			}
		};
		
		/// <summary>
		/// The main token stream shared by every stage after lexing. DeleteUnusedFunction replaces
		/// it with a filtered copy, and IsKeyword can replace it with a re-split copy.
		/// </summary>
		private Tokens List = new Tokens();
		
		/// <summary>
		/// Generated assembly lines, filled by AsmAdd during Parse and rewritten by Optimize.
		/// </summary>
		string[] AsmText = new string[0]; 
		
		/// <summary>
		/// When IgnoreCase is on, keys are uppercased on every access. A key stored before the flag
		/// changes may therefore be missed after it changes, which is why SetCase sets the flag
		/// before the tables are filled.
		/// </summary>
		private class Table<T1, T2>: Dictionary<string, T2>
		{
			bool ignoreCase = false;
			public bool IgnoreCase {set {ignoreCase = value;}}
			public new T2 this[string key]
			{
				get { return base[ignoreCase ? key.ToUpper() : key];}
				set {base[ignoreCase ? key.ToUpper() : key] = value;}
			}
			public new void Add(string key, T2 value) {base.Add(ignoreCase ? key.ToUpper() : key, value);}
			public new bool ContainsKey(string key) {return base.ContainsKey(ignoreCase ? key.ToUpper() : key);}
			public new bool Remove(string key) {return base.Remove(ignoreCase ? key.ToUpper() : key);}
		}
		
		/* マクロテーブル */
		private Table<string,Tokens> DefineTable = new Table<string,Tokens>();
		
		/* マクロパラメータテーブル */
		private Table<string,int> MacroTable = new Table<string,int>();
		
		/* 定数テーブル */
		private Table<string,int> ConstantTable = new Table<string,int>();
		
		/* 変数テーブル */
		private Table<string,int> VariableTable = new Table<string,int>();
		
		/* 配列テーブル */
		private Table<string,int> ArrayTable = new Table<string,int>();
		
		/* 関数テーブル */
		private Table<string,int> FunctionTable = new Table<string,int>();
		
		/* ラベルテーブル */
		private Table<string,string> LabelTable = new Table<string,string>();
		
		/* 文字列テーブル */
		private Dictionary<string,string> StrTable = new Dictionary<string,string>();
		
		/* エラー情報配列 */
		private ErrorInfo[] Err = new ErrorInfo[0];
		/// <summary>
		/// Line is the index into Text. ErrAdd copies FileName and FileLine from that entry so
		/// callers can report the original file position.
		/// </summary>
		public class ErrorInfo {
			public int Line;
			public int Type;
			public int Code;
			public string Message = "";
			public string FileName = "";
			public int FileLine;
		}
		
		/* スタート位置 */
		int start = 0x4D00;
		/* 入力バッファのアドレス */
		int inpbuf = 0x043D;
		/* 変数用領域 */
		short dp = 0x4C00;
		/* ユーザスタック領域 */
		int stack = 0x4C00;
		
		/* ライブラリパス */
		string libPath = "";
		
		/* Ifスタック */
		class IfCondition {
			/// <summary>
			/// Status tells whether lines in the current #if branch are kept. Elif records that
			/// some branch of this chain has already been taken, so later #elif and #else stay off.
			/// Else is set after #else, so a further #elif or #else is an error.
			/// </summary>
			public bool Status = true;
			public bool Else = false;
			public bool Elif = false;
		}
		Stack<IfCondition> ifstack = new Stack<IfCondition>();
		
		/* Loopスタック */
		class Loop {
			/// <summary>
			/// Targets for CONTINUE and BREAK. Switch marks entries pushed by SWITCH; each such
			/// entry keeps its selector word on the U stack, which CONTINUE and RETURN must drop.
			/// </summary>
			public string Continue = "";
			public string Break = "";
			public bool Switch = false;
			public Loop(string Continue, string Break)
			{
				this.Continue = Continue;
				this.Break = Break;
			}
		}
		Stack<Loop> loopstack = new Stack<Loop>();
		
		/*　else elif ラベル（現段) */
		int labelno = 0;
		/*　factor */
		int factor = 0;
		/*　asm出力制御 */
		bool asmout = true;
		/*　漢字指定 */
		bool isKanji = true;
		/*　文字を区別しない */
		bool ignoreCase = false;
		/*　#OPTION命令を無効化 */
		bool ignoreOption = false;
		/*　最適化要求 */
		bool optimize = true;
		/*　未使用関数削除要求 */
		bool remove = true;
		/*　条件コンパイル */
		bool isCond = false;
		
		/// <summary>
		/// Selects the extended dialect: ExKeywordList, ++ and --, compound assignment, &amp;&amp;
		/// and ||, "//" comments, joining of adjacent strings, "_" line continuation, declared
		/// variables and case-sensitive names.
		/// </summary>
		bool isv2 = false;
		
		/* 大域変数現レベル */
		int globalno = 0;
		/* 局所変数現レベル */
		int localno = 0;
		/* 実引数現レベル */
		int parameterno = 0;
		/* （インタプリタ用）配列使用位置 */
		int arraypos = 0;
		
		/* メイン関数に仮引数あり */
		bool mainprm = false;
		/* 関数スキップ */
		bool skipFunction = false;
		
		/* （インタプリタ用）現関数名 */
		string location = "";
		/// <summary>
		/// Entry to the recursive-descent expression compiler. Precedence runs from ORELSE/||
		/// (lowest) through ANDALSO/&amp;&amp;, OR, AND, = and &lt;&gt;, the comparisons, + and -,
		/// * / MOD, and unary sign to primaries. Every level leaves exactly one 16-bit result
		/// pushed on the U stack.
		/// </summary>
		void Expression()
		{
			LogicalOr();
		}
		void LogicalOr()
		{
			LogicalAnd();
			while (List.IsToken(Type.Keyword, "ORELSE") ||
			       List.IsToken(Type.Keyword, "||") ) {
				// labelno is shared by the whole compile, so labels from nested expressions never
				// collide. Six digits give names such as _l000042.
				string l_false = "_l" + labelno++.ToString("d6");
				string l_true = "_l" + labelno++.ToString("d6");
				string l_exit = "_l" + labelno++.ToString("d6");
				List.MoveNext();
				// A nonzero left operand branches straight to the code that loads 1, skipping the
				// right operand's code at run time. Otherwise a zero right operand selects 0. The
				// result is always normalised to 0 or 1.
				AsmAdd(" pulu d");
				AsmAdd(" bne "+l_false);
				LogicalAnd();
				AsmAdd(" pulu d");
				AsmAdd(" beq "+l_true);
				AsmAdd(l_false + " equ *");
				AsmAdd(" ldd #1");
				AsmAdd(" bra "+l_exit);
				AsmAdd(l_true + " equ *");
				AsmAdd(" ldd #0");
				AsmAdd(l_exit + " equ *");
				AsmAdd(" pshu d");
			}
		}
		void LogicalAnd()
		{
			Or();
			while (List.IsToken(Type.Keyword, "ANDALSO") ||
			       List.IsToken(Type.Keyword, "&&") ) {
				string l_false = "_l" + labelno++.ToString("d6");
				string l_exit = "_l" + labelno++.ToString("d6");
				List.MoveNext();
				// A zero left operand jumps directly to the code that loads 0 without running the
				// right side; otherwise the right side decides. The result is 0 or 1.
				AsmAdd(" pulu d");
				AsmAdd(" beq "+l_false);
				Or();
				AsmAdd(" pulu d");
				AsmAdd(" beq "+l_false);
				AsmAdd(" ldd #1");
				AsmAdd(" bra "+l_exit);
				AsmAdd(l_false + " equ *");
				AsmAdd(" ldd #0");
				AsmAdd(l_exit + " equ *");
				AsmAdd(" pshu d");
			}
		}
		void Or()
		{
			And();
			while (IsKeyword("OR")) {
				List.MoveNext();
				And();
				// Bitwise OR. The right operand is popped into D and the left is merged in byte by
				// byte while ,u+ pops it. The result is not normalised: 5 OR 2 gives 7.
				AsmAdd(" pulu d");
				AsmAdd(" ora ,u+");
				AsmAdd(" orb ,u+");
				AsmAdd(" cmpd #0");
				AsmAdd(" pshu d");
			}
		}
		void And()
		{
			Equal();
			while (IsKeyword("AND")) {
				List.MoveNext();
				Equal();
				// Bitwise AND done the same way as Or, so 6 AND 3 gives 2.
				AsmAdd(" pulu d");
				AsmAdd(" anda ,u+");
				AsmAdd(" andb ,u+");
				AsmAdd(" cmpd #0");
				AsmAdd(" pshu d");
			}
		}
		void Equal()
		{
			Comparizon();
			// The right operand is popped into D while the left remains on the U stack, and the
			// runtime routine is called; whatever D holds afterwards is pushed as the result.
			while (List.IsToken(Type.Equal) || List.IsToken(Type.Comparison, "<>") ) {
				switch (List.Current().Text) {
					case "=":
						List.MoveNext();
						Comparizon();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _beq");
						AsmAdd(" pshu d");
						break;
					case "<>":
						List.MoveNext();
						Comparizon();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _bne");
						AsmAdd(" pshu d");
						break;
				}
			}
		}
		void Comparizon()
		{
			AddSub();
			// Each operator is paired with the mirrored routine name: > calls _blt and < calls
			// _bgt. Optimize's rewrite of these calls uses the same pairing, so the two must be
			// changed together.
			while (List.IsToken(Type.Comparison) && !List.Current().Text.Equals("<>") ) {
				switch (List.Current().Text) {
					case ">":
						List.MoveNext();
						AddSub();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _blt");
						AsmAdd(" pshu d");
						break;
					case "<":
						List.MoveNext();
						AddSub();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _bgt");
						AsmAdd(" pshu d");
						break;
					case ">=":
						List.MoveNext();
						AddSub();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _ble");
						AsmAdd(" pshu d");
						break;
					case "<=":
						List.MoveNext();
						AddSub();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _bge");
						AsmAdd(" pshu d");
						break;
				}
			}
		}
		void AddSub()
		{
			MulDiv();
			while (List.IsToken(Type.Plus) || List.IsToken(Type.Minus) ) {
				switch (List.Current().Type) {
					case Type.Plus:
						List.MoveNext();
						MulDiv();
						// addd ,u++ adds the left operand from the stack and pops it at the same
						// time.
						AsmAdd(" pulu d");
						AsmAdd(" addd ,u++");
						AsmAdd(" pshu d");
						break;
					case Type.Minus:
						List.MoveNext();
						MulDiv();
						AsmAdd(" pulu d");
						// subd ,u++ computes right minus left, and the two's complement that
						// follows turns it into left minus right. For 10-3: D=3, 3-10 = -7,
						// negated to 7.
						AsmAdd(" subd ,u++");
						AsmAdd(" coma");
						AsmAdd(" comb");
						AsmAdd(" addd #1");
						AsmAdd(" pshu d");
						break;
				}
			}
		}
		void MulDiv()
		{
			Sign();
			// MOD calls the same _divs as division but pushes X instead of D. The "*dont optimize"
			// line sits between the ldd and the lbsr, so Optimize's power-of-two shift rewrite,
			// which needs ldd directly before the call, cannot apply to MOD.
			while (List.IsToken(Type.Multi) || List.IsToken(Type.Divi) || List.IsToken(Type.Keyword, "MOD") ) {
				switch (List.Current().Type) {
					case Type.Multi:
						List.MoveNext();
						Sign();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _muls");
						AsmAdd(" pshu d");
						break;
					case Type.Divi:
						List.MoveNext();
						Sign();
						AsmAdd(" pulu d");
						AsmAdd(" lbsr _divs");
						AsmAdd(" pshu d");
						break;
					case Type.Keyword:
						List.MoveNext();
						Sign();
						AsmAdd(" pulu d");
						AsmAdd("*dont optimize");
						AsmAdd(" lbsr _divs");
						AsmAdd(" leax ,x");
						AsmAdd(" pshu x");
						break;
				}
			}
		}
		/// <summary>
		/// A unary sign applies to a single primary only, so -A*B compiles as (-A)*B. A unary plus
		/// emits nothing.
		/// </summary>
		void Sign()
		{
			switch (List.Current().Type) {
				case Type.Plus:
					List.MoveNext();
					Num();
					break;
				case Type.Minus:
					List.MoveNext();
					Num();
					AsmAdd(" pulu d");
					AsmAdd(" coma");
					AsmAdd(" comb");
					AsmAdd(" addd #1");
					AsmAdd(" pshu d");
					break;
				default:
					Num();
					break;
			}
		}
		/// <summary>
		/// Compiles one primary and pushes its value. Every kind that is not a compile-time
		/// constant sets a bit in factor (1 variable, 2 constant call, 4 function call, 8 keyword
		/// function, 16 string, 32 address). IsConst decides from factor whether Calc can fold the
		/// expression.
		/// </summary>
		void Num()
		{
			// An unresolved name is typed from the tables here; in v1 SetIdentifierType may create
			// a new global variable on first use.
			if (List.Current().Type == Type.Identifier)
				SetIdentifierType();
			int w = 0;
			switch (List.Current().Type) {
				case Type.Number:
				case Type.Character:
					w = List.Current().Value;
					// The (short) cast keeps 16 bits and formats them as four hex digits, so 300
					// becomes ldd #$012c.
					AsmAdd(" ldd #$" + ((short)w).ToString("x4"));
					AsmAdd(" pshu d");
					List.MoveNext();
					break;
				case Type.ConstArg:
					// Rewrites %NAME into the argument token %n, taking n from the constant's
					// value, and then treats it like any variable.
					Const2Arg();
					goto case Type.Variable;
				case Type.Variable:
				case Type.Local:
				case Type.Parameter:
				case Type.Argument:
				case Type.Array:
				case Type.AutoIncDec:
					GetVariable();
					AsmAdd(" pshu d");
					factor |= 1;
					break;
				case Type.Constant:
					// A constant followed by '[' is a call to that address; otherwise its value
					// becomes an immediate operand.
					if (List.NextToken().Type != Type.LBracket) {
						AsmAdd(" ldd #$" + ((short)ConstantTable[List.Current().Text]).ToString("x4"));
						AsmAdd(" pshu d");
						List.MoveNext();
					} else {
						CallFunction();
						AsmAdd(" pshu d");
						factor |= 2;
					}
					break;
				case Type.Function:
				case Type.Label:
					if (List.NextToken().Type != Type.LBracket) {
						// Without brackets, a function or label name yields its address, formed
						// relative to the program counter.
						AsmAdd(string.Format(" leax {0},pcr",GetLabelName(List.Current().Text)));
						AsmAdd(" pshu x");
						List.MoveNext();
						factor |= 32;
					} else {
						CallFunction();
						AsmAdd(" pshu d");
						factor |= 4;
					}
					break;
				case Type.Keyword:
					switch (List.Current().Text.ToUpper()) {
						case "ABS": Abs(); break;
						case "ADR": Adr(); break;
						case "HIGH": HighLow(true); break;
						case "LOW": HighLow(false); break;
						case "NOT": Not(); break;
						case "PEEK": Peek(false); break;
						case "DPEEK": Peek(true); break;
						case "RND": Rnd(); break;
						case "SEX": Sex(); break;
						case "SGN": Sgn(); break;
						case "INPUT": Input(); break;
						case "GET": Get(); break;
						case "IIF": Iif(); break;
						case "SIZEOF": Sizeof(); break;
						default:
							throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, List.Current().Text), 式不正);
					}
					// Keyword functions always set this bit after returning. Their own inner
					// IsConst calls reset factor to 0, and this bit keeps the outer expression
					// from being taken as constant.
					factor |= 8;
					break;
				case Type.String:
					string label;
					// Identical string texts share one label through StrTable. SetStringTable
					// emits the bytes after the code, and only the address is pushed here.
					if (!StrTable.TryGetValue(List.Current().Text, out label)) {
						label = "_l" + labelno++.ToString("d6");
						StrTable.Add(List.Current().Text, label);
					}
					AsmAdd(string.Format(" leax {0},pcr", label));
					AsmAdd(" pshu x");
					List.MoveNext();
					factor |= 16;
					break;
				case Type.LParen:
					List.MoveNext();
					// A parenthesised group restarts at the lowest precedence and must end with
					// ')'.
					Expression();
					if (List.Current().Type != Type.RParen)
						throw new KCException(string.Format(KCMsg.ExpressionSyntaxError,"'('に対応する')'がありません"), 式不正);
					List.MoveNext();
					break;
				default:
					throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, List.Current().Text), 式不正);
			}
		}
		
		/// <summary>
		/// Leaves in D (not pushed) a variable's value, an array element, or the result of a prefix
		/// or postfix ++/--. IsArray consumes "(" for word elements or ":" for byte elements, and
		/// both forms must end with ')'.
		/// </summary>
		void GetVariable()
		{
			Token autoincdec = new Token(0);
			if (List.IsToken(Type.AutoIncDec)) {
				autoincdec = List.Current();
				List.MoveNext();
			}
			Token var = List.Current();
			if (var.Type != Type.Variable && var.Type != Type.Local && var.Type != Type.Parameter
			    && var.Type != Type.Argument && var.Type != Type.Array) {
				throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, List.Current().Text), 式不正);
			}
			// A name followed by '[' is called through as a code pointer, unless it had a ++ or --
			// prefix.
			if (autoincdec.Type != Type.AutoIncDec && List.NextToken().Type == Type.LBracket) {
				CallFunction();
				return;
			}
			int i = IsArray();
			if (i == 0) {
				if (autoincdec.Type == Type.AutoIncDec) {
					PreAutoIncDecCode(autoincdec, var);
				} else {
					if (List.IsToken(Type.AutoIncDec)) {
						PostAutoIncDecCode(List.Current(), var);
						List.MoveNext();
					} else {
						// A plain variable loads its word; a bare array name yields the array's
						// address instead.
						if (var.Type != Type.Array)
							AsmAdd(" ldd " + GetVarCode(var));
						else {
							AsmAdd(" leax " + GetVarCode(var));
							AsmAdd(" tfr x,d");
						}
					}
				}
			} else {
				ArrayOperation(i);
				if (List.Current().Type != Type.RParen)
					throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, List.Current().Text), 式不正);
				List.MoveNext();
				if (autoincdec.Type == Type.AutoIncDec) {
					PreAutoIncDecCode(autoincdec, var, i);
				} else {
					if (List.IsToken(Type.AutoIncDec)) {
						PostAutoIncDecCode(List.Current(), var, i);
						List.MoveNext();
					} else {
						// A pointer variable loads its base with ldx, a declared array takes its
						// base address with leax, and D holds the byte offset. Word elements load
						// with ldd d,x; byte elements are zero-extended by clra.
						if (i == 2) {
							AsmAdd(((var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
							AsmAdd(" ldd d,x");
						} else {
							AsmAdd(((var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
							AsmAdd(" ldb d,x");
							AsmAdd(" clra");
							AsmAdd(" tstb");
						}
					}
				}
			}
		}
		
		void Input()
		{
			List.MoveNext();
			// X is set to the input buffer address (inpbuf, settable with #OPTION input) before
			// _input runs. An optional empty () or [] after INPUT is consumed.
			AsmAdd(" ldx #$" + ((short)inpbuf).ToString("x4"));
			AsmAdd(" lbsr _input");
			AsmAdd(" pshu d");
			if ((List.IsToken(Type.LBracket) && List.NextToken().Type == Type.RBracket) ||
			    (List.IsToken(Type.LParen) && List.NextToken().Type == Type.RParen)) {
				List.MoveNext();
				List.MoveNext();
		    }
		}
		
		void Get()
		{
			List.MoveNext();
			// An optional empty () or [] after GET is consumed, just as for INPUT.
			AsmAdd(" lbsr _get");
			AsmAdd(" pshu d");
			if ((List.IsToken(Type.LBracket) && List.NextToken().Type == Type.RBracket) ||
			    (List.IsToken(Type.LParen) && List.NextToken().Type == Type.RParen)) {
				List.MoveNext();
				List.MoveNext();
		    }
		}
		
		void Abs()  
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "ABS"), 文法不正);
			List.MoveNext();

			// This IsConst-then-Calc pattern recurs throughout: IsConst test-parses the argument
			// without output, and a constant argument is folded here, so ABS(-5) emits ldd #$0005.
			if (IsConst()) {
				int w = Calc(List);
				AsmAdd(" ldd #$" + ((short)Math.Abs(w)).ToString("x4"));
			} else {
				string l_abs = "_l" + labelno++.ToString("d6");
				Expression();
				AsmAdd(" pulu d");
				// At run time, a clear sign bit in A means the value is already non-negative and
				// the negation is skipped.
				AsmAdd(" tsta");
				AsmAdd(" bpl " + l_abs);
				AsmAdd(" coma");
				AsmAdd(" comb");
				AsmAdd(" addd #1");
				AsmAdd(l_abs + " equ *");
			}
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "ABS"), 文法不正);
			List.MoveNext();
		}
		void Adr() 
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "ADR"), 文法不正);
			List.MoveNext();
			if (List.IsToken(Type.Identifier))
				SetIdentifierType();
			Token t = List.Current();
			if (t.Type != Type.Variable && t.Type != Type.Local && t.Type != Type.Parameter
				&& t.Type != Type.Argument && t.Type != Type.Array)
				throw new KCException(string.Format(KCMsg.NotVariable, t.Text), 文法不正);
			List.MoveNext();
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"ADR"), 文法不正);
			
			// A global is located by putting the DP register in A and the variable's offset in B.
			// Global offsets stay below 256 because SetIdentifierType and DeclareVariable report
			// an error at 128 variables of 2 bytes.
			switch (t.Type) {
				case Type.Variable:
					AsmAdd(" tfr dp,a");
					AsmAdd(" ldb #$" + ((short)VariableTable[t.Text]).ToString("x2"));
					AsmAdd(" pshu d");
					break;
				case Type.Local:
					// Locals sit at slot*2 from S. Parameters sit past the locals plus 2 bytes of
					// return address: with 3 locals, parameter 1 is at 1*2+3*2+2 = 10,s.
					AsmAdd(string.Format(" leax {0},s",VariableTable[location + "." + t.Text]*2));
					AsmAdd(" pshu x");
					break;
				case Type.Parameter:
					AsmAdd(string.Format(" leax {0},s",VariableTable[location + "%" + t.Text]*2
						+ FunctionTable[location]*2 + 2));
					AsmAdd(" pshu x");
					break;
				case Type.Argument:
					AsmAdd(string.Format(" leax {0},s",int.Parse(t.Text.Substring(1))*2));
					AsmAdd(" pshu x");
					break;
				case Type.Array:
					AsmAdd(" leax " + GetVarCode(t));
					AsmAdd(" pshu x");
					break;
			}
			List.MoveNext();
		}
		void HighLow(bool high)
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, high?"HIGH":"LOW"), 文法不正);
			List.MoveNext();
			if (IsConst()) {
				int w = Calc(List);
				// Constant folding: HIGH($1234) gives $0012 and LOW($1234) gives $0034.
				AsmAdd(" ldd #$" + ((short)(high?(w >> 8) & 255:w & 255)).ToString("x4"));
			} else {
				Expression();
				AsmAdd(" pulu d");
				// For HIGH the high byte is copied into B before A is cleared, so both forms
				// return a zero-extended byte.
				if (high)
					AsmAdd(" tfr a,b");
				AsmAdd(" clra");
				AsmAdd(" tstb");
			}
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, high?"HIGH":"LOW"), 文法不正);
			List.MoveNext();
		}
		void Not()
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "NOT"), 文法不正);
			List.MoveNext();
			if (IsConst()) {
				int w = Calc(List);
				// Logical NOT: zero gives 1 and any nonzero value gives 0, both when folded and at
				// run time.
				AsmAdd(" ldd #$" + ((short)((w == 0) ? 1 : 0)).ToString("x4"));
			} else {
				Expression();
				string l_notzero = "_l" + labelno++.ToString("d6");
				string l_exit = "_l" + labelno++.ToString("d6");
				AsmAdd(" pulu d");
				AsmAdd(" subd  #0");
				AsmAdd(" beq " + l_notzero);
				AsmAdd(" ldd #0");
				AsmAdd(" bra " + l_exit);
				AsmAdd(l_notzero + " equ *");
				AsmAdd(" ldd #1");
				AsmAdd(l_exit + " equ *");
			}
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "NOT"), 文法不正);
			List.MoveNext();
		}
		void Peek(bool dpeek) 
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, dpeek ? "DPEEK":"PEEK"), 文法不正);
			List.MoveNext();
			if (IsConst()) {
				int w = Calc(List);
				// A constant address uses extended addressing. PEEK zero-extends the byte; DPEEK
				// reads a full word.
				if (!dpeek)
				{
					AsmAdd(" clra");
					AsmAdd(" ldb $" + ((short)w).ToString("x4"));
				} else
					AsmAdd(" ldd $" + ((short)w).ToString("x4"));
			} else {
				Expression();
				if (!dpeek) {
					AsmAdd(" clra");
					// A runtime address stays on the U stack and is read indirectly through
					// [,u++], which also pops it.
					AsmAdd(" ldb [,u++]");
				} else
					AsmAdd(" ldd [,u++]");
			}
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, dpeek ? "DPEEK":"PEEK"), 文法不正);
			List.MoveNext();
		}
		void Rnd() 
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "RND"), 文法不正);
			List.MoveNext();
			// Operation leaves the argument in D for _rnd, and the routine's D is pushed as the
			// result.
			Operation();
			AsmAdd(" lbsr _rnd");
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "RND"), 文法不正);
			List.MoveNext();
		}
		void Sex() 
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "SEX"), 文法不正);
			List.MoveNext();
			Operation();
			// The sex instruction copies B's sign bit into A, so SEX(200) gives $FFC8, which is
			// -56.
			AsmAdd(" sex");
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "SEX"), 文法不正);
			List.MoveNext();
		}
		void Sgn() 
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "SGN"), 文法不正);
			List.MoveNext();

			if (IsConst()) {
				int w = Calc(List);
				// Folded result is -1, 0 or 1. At run time subd #0 sets the flags, zero keeps D at
				// 0, positive loads 1 and negative loads $ffff.
				AsmAdd(" ldd #$" + ((short)(w == 0 ? 0 : (w > 0 ? 1 : -1))).ToString("x4"));
			} else {
				string l_positive = "_l" + labelno++.ToString("d6");
				string l_zero = "_l" + labelno++.ToString("d6");
				Expression();
				AsmAdd(" pulu d");
				AsmAdd(" subd #0");
				AsmAdd(" beq " + l_zero);
				AsmAdd(" bpl " + l_positive);
				AsmAdd(" ldd #$ffff");
				AsmAdd(" bra " + l_zero);
				AsmAdd(l_positive + " equ *");
				AsmAdd(" ldd #1");
				AsmAdd(l_zero + " equ *");
			}
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "SGN"), 文法不正);
			List.MoveNext();
		}
			
		void Iif()
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
			List.MoveNext();
			
			string l_false = "_l" + labelno++.ToString("d6");
			string l_exit = "_l" + labelno++.ToString("d6");
			// With a constant condition only the chosen branch emits code. The other branch is
			// still parsed, with asmout off, so its tokens are consumed. Error messages name the
			// function "IF".
			if (IsConst()) {
				int w = Calc(List);
				if (!List.IsToken(Type.Comma))
					throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
				List.MoveNext();
				if (w == 0) {
					bool bak = asmout;
					asmout = false;
					Expression();
					asmout = bak;
					if (!List.IsToken(Type.Comma))
						throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
					List.MoveNext();
				}
				Operation();
				if (w != 0) {
					if (!List.IsToken(Type.Comma))
						throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
					List.MoveNext();
					bool bak = asmout;
					asmout = false;
					Expression();
					asmout = bak;
				}
			} else {
				// At run time the condition selects the branch. Both branches leave their value in
				// D through Operation, and D is pushed once after the join label.
				Expression();
				AsmAdd(" pulu d");
				AsmAdd(" lbeq " + l_false);
				if (!List.IsToken(Type.Comma))
					throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
				List.MoveNext();
				Operation();
				AsmAdd(" lbra " + l_exit);
				if (!List.IsToken(Type.Comma))
					throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
				List.MoveNext();
				AsmAdd(l_false + " equ *");
				Operation();
				AsmAdd(l_exit + " equ *");
			}
			AsmAdd(" pshu d");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IF"), 文法不正);
			List.MoveNext();
		}
		
		void Sizeof()
		{
			List.MoveNext();
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "SIZEOF"), 文法不正);
			List.MoveNext();
			Token t = List.Current();
			if (t.Type != Type.Array)
				throw new KCException(string.Format(KCMsg.NotArray, t.Text), 文法不正);
			List.MoveNext();
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "SIZEOF"), 文法不正);
			List.MoveNext();
			// A local array (location.name) takes priority over a global of the same name.
			// ArrayTable holds the size in bytes, so DIM A(10) gives 20.
			string name = (ArrayTable.ContainsKey(location+"."+t.Text)) ? location+"."+t.Text : t.Text;
			AsmAdd(" ldd #$" + ((short)ArrayTable[name]).ToString("x4"));
			AsmAdd(" pshu d");
		}
		
		/// <summary>
		/// Leaves the element's byte offset in D. A constant index is multiplied at compile time
		/// (word index 3 becomes $0006); a runtime index is doubled with aslb/rola for word arrays.
		/// </summary>
		void ArrayOperation(int array)
		{
			if (IsConst()) {
				int i = Calc(List);
				AsmAdd(" ldd #$" + ((short)(i*array)).ToString("x4"));
			} else {
				Expression();
				AsmAdd(" pulu d");
				if (array == 2) {
					AsmAdd(" aslb");
					AsmAdd(" rola");
				}
			}
		}
		
		/// <summary>
		/// Compiles an expression into D rather than onto the stack; a constant expression becomes
		/// a single ldd.
		/// </summary>
		void Operation()
		{
			if (IsConst()) {
				int w = Calc(List);
				AsmAdd(" ldd #$" + ((short)w).ToString("x4"));
			} else {
				Expression();
				AsmAdd(" pulu d");
			}
		}
		
		bool IsConst()
		{
			// Test-parses the expression with output off, then restores the cursor and asmout so
			// the caller can compile the same tokens for real. factor is cleared first so that
			// only this expression's primaries count.
			bool bak = asmout;
			int pos = List.Pos;
			asmout = false;
			factor = 0;
			Expression();
			asmout = bak;
			List.Pos = pos;
			if (factor == 0)
				return true;
			else
				return false;
		}
		/// <summary>
		/// Compile-time evaluator with the same precedence as Expression. It returns a C# int, not
		/// truncated to 16 bits, and consumes tokens from the list it is given. Inside #if (isCond)
		/// keyword names are retyped first and unknown identifiers count as 0.
		/// </summary>
		int Calc(Tokens list)
		{
			if (isCond)
				list = SetKeyword(list);
			return CalcLogicalOr(list);
		}
		int CalcLogicalOr(Tokens list)
		{
			int result = CalcLogicalAnd(list);
			while( list.IsToken(Type.Keyword, "ORELSE") || list.IsToken(Type.Keyword, "||") ) {
				list.MoveNext();
				// The non-short-circuit | always evaluates the right side, which is needed to
				// consume its tokens; the result is 0 or 1.
				if (result != 0 | CalcLogicalAnd(list) != 0)
					result = 1;
				else
					result = 0;
			}
			return result;
		}
		int CalcLogicalAnd(Tokens list)
		{
			int result = CalcOr(list);
			while( list.IsToken(Type.Keyword, "ANDALSO") || list.IsToken(Type.Keyword, "&&") ) {
				list.MoveNext();
				// & evaluates both sides for the same reason, so the token position always ends
				// after the right operand.
				if (result != 0 & CalcOr(list) != 0)
					result = 1;
				else
					result = 0;
			}
			return result;
		}
		int CalcOr(Tokens list)
		{
			int result = CalcAnd(list);
			// IsKeyword takes the list by ref because in v1 it may swap in a rebuilt list in which
			// a fused keyword such as "OR5" has been split.
			while( IsKeyword("OR", ref list) ) {
				list.MoveNext();
				result |= CalcAnd(list);
			}
			return result;
		}
		int CalcAnd(Tokens list)
		{
			int result = CalcEqual(list);
			while( IsKeyword("AND", ref list) ) {
				list.MoveNext();
				result &= CalcEqual(list);
			}
			return result;
		}
		int CalcEqual(Tokens list)
		{
			int result = CalcComparizon(list);
			while (list.IsToken(Type.Equal) || list.IsToken(Type.Comparison, "<>") ) {
				switch (list.Current().Text) {
					case "=":
						list.MoveNext();
						if (result == CalcComparizon(list))
							result = 1;
						else
							result = 0;
						break;
					case "<>":
						list.MoveNext();
						if (result != CalcComparizon(list))
							result = 1;
						else
							result = 0;
						break;
				}
			}
			return result;
		}
		int CalcComparizon(Tokens list)
		{
			int result = CalcAddSub(list);
			while (list.IsToken(Type.Comparison) && !list.Current().Text.Equals("<>") ) {
				switch (list.Current().Text) {
					case ">":
						list.MoveNext();
						if (result > CalcAddSub(list))
							result = 1;
						else
							result = 0;
						break;
					case "<":
						list.MoveNext();
						if (result < CalcAddSub(list))
							result = 1;
						else
							result = 0;
						break;
					case ">=":
						list.MoveNext();
						if (result >= CalcAddSub(list))
							result = 1;
						else
							result = 0;
						break;
					case "<=":
						list.MoveNext();
						if (result <= CalcAddSub(list))
							result = 1;
						else
							result = 0;
						break;
				}
			}
			return result;
		}
		int CalcAddSub(Tokens list)
		{
			int result = CalcMulDiv(list);
			while (list.IsToken(Type.Plus) || list.IsToken(Type.Minus) ) {
				switch (list.Current().Type) {
					case Type.Plus:
						list.MoveNext();
						result += CalcMulDiv(list);
						break;
					case Type.Minus:
						list.MoveNext();
						result -= CalcMulDiv(list);
						break;
				}
			}
			return result;
		}
		int CalcMulDiv(Tokens list)
		{
			int result = CalcSign(list);
			while (list.IsToken(Type.Multi) || list.IsToken(Type.Divi) || list.IsToken(Type.Keyword, "MOD") ) {
				switch (list.Current().Type) {
					case Type.Multi:
						list.MoveNext();
						result *= CalcSign(list);
						break;
					case Type.Divi:
						list.MoveNext();
						int divisor = CalcSign(list);
						// Dividing by a constant zero is reported as an expression error instead
						// of raising an exception.
						if (divisor == 0)
							throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, "/"), 式不正);
						// C# integer division truncates toward zero, so -7/2 folds to -3.
						result /= divisor;
						break;
					case Type.Keyword:
						list.MoveNext();
						int modulus = CalcSign(list);
						if (modulus == 0)
							throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, "MOD"), 式不正);
						result %= modulus;
						break;
				}
			}
			return result;
		}
		int CalcSign(Tokens list)
		{
			int result = 0;
			switch (list.Current().Type) {
				case Type.Plus:
					list.MoveNext();
					result = CalcNum(list);
					break;
				case Type.Minus:
					list.MoveNext();
					result = CalcNum(list) * -1;
					break;
				default:
					result = CalcNum(list);
					break;
			}
			return result;
		}
		int CalcNum(Tokens list)
		{
			// Outside #if, names are resolved against the tables; inside #if they stay
			// identifiers.
			if (list.Current().Type == Type.Identifier && !isCond)
				SetIdentifierType();
			int result = 0;
			switch (list.Current().Type) {
				case Type.Number:
				case Type.Character:
					result = list.Current().Value;
					break;
				case Type.Constant:
					// A constant must already be in ConstantTable, so a constant may only use
					// constants declared before it.
					if (!ConstantTable.ContainsKey(list.Current().Text))
						throw new KCException(string.Format(KCMsg.NotConstExpression, list.Current().Text), 式不正);
					if (list.NextToken().Type != Type.LBracket) {
						result = ConstantTable[list.Current().Text];
					} else 
						throw new KCException(string.Format(KCMsg.NotConstExpression, list.Current().Text), 式不正);
					break;
				case Type.Keyword:
					string key = list.Current().Text.ToUpper();
					switch (key) {
						case "NOT":
							if (list.NextToken().Type != Type.LParen)
								throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "NOT"), 文法不正);
							list.MoveNext();
							list.MoveNext();
							// NOT(x) folds to 1 for zero and 0 otherwise; the closing ')' is
							// consumed by the common MoveNext at the end.
							result = (Calc(list)==0)?1:0;
							if (!list.IsToken(Type.RParen))
								throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "NOT"), 文法不正);
							break;
						case "IIF":
							if (list.NextToken().Type != Type.LParen)
								throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IIF"), 文法不正);
							list.MoveNext();
							list.MoveNext();
							int t = Calc(list);
							if (!list.IsToken(Type.Comma))
								throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IIF"), 文法不正);
							list.MoveNext();
							int f1 = Calc(list);
							if (!list.IsToken(Type.Comma))
								throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IIF"), 文法不正);
							list.MoveNext();
							int f2 = Calc(list);
							if (!list.IsToken(Type.RParen))
								throw new KCException(string.Format(KCMsg.FunctionSyntaxError, "IIF"), 文法不正);
							// Both IIF branches are evaluated so their tokens are consumed, and
							// then one value is chosen.
							result = (t != 0) ? f1 : f2;
							break;
						default:
							throw new KCException(string.Format(KCMsg.NotConstExpression, list.Current().Text), 式不正);
					}
					break;
				case Type.Identifier:
					// In #if conditions an undefined name evaluates to 0.
					if (isCond)
						result = 0;
					else
						throw new KCException(string.Format(KCMsg.NotConstExpression, list.Current().Text), 式不正);
					break;
				case Type.LParen:
					list.MoveNext();
					result = Calc(list);
					if (!list.IsToken(Type.RParen)) {
						throw new KCException(string.Format(KCMsg.ExpressionSyntaxError,"'('に対応する')'がありません"), 式不正);
					}
					break;
				default:
					throw new KCException(string.Format(KCMsg.NotConstExpression, list.Current().Text), 式不正);
			}
			// Every primary finishes by stepping past its last token, which is the closing ')' for
			// NOT, IIF and parentheses.
			list.MoveNext();
			return result;
		}
		/// <summary>
		/// #if tokens come straight from LineAnalysis and have not been keyword-marked, so keyword
		/// names are retyped here, in place.
		/// </summary>
		Tokens SetKeyword(Tokens list)
		{
			for (int i = 0; i < list.Count(); i++) {
				if (list[i].Type == Type.Identifier && KeywordList.Contains(list[i].Text.ToUpper()))
					list[i].Type = Type.Keyword;
			}
			return list;
		}
		/// <summary>
		/// Tokenises each Text line, using the line's index as the token line so every token maps
		/// back to Text. Keywords are retyped, END FUNCTION is merged into one token, blanks and
		/// comments are dropped, and v2 joins adjacent strings and "_" continuations.
		/// </summary>
		int LexAnalysis(KText[] text)
		{
			comment = 0;
			IsComment = false;
			IsAsm = false;
			IsPrint = false;
			List.Clear();
			for(int i = 0; i < text.Length; i++) {
				foreach( Token t in LineAnalysis(text[i].Text, i) ) {
					if (t.Type == Type.Identifier && KeywordList.Contains(t.Text.ToUpper()))
						t.Type = Type.Keyword;
					// The indexer returns a null token on an empty list, so looking at the
					// previous token is safe for the very first token.
					if (t.Type == Type.Keyword && t.Text.ToUpper().Equals("FUNCTION") 
						&& List[List.Count() - 1].Type == Type.Keyword && List[List.Count() - 1].Text.ToUpper().Equals("END"))
					{
						Token t1 = List[List.Count() - 1];
						// END followed by FUNCTION becomes a single keyword "END FUNCTION", which
						// the parsers test as one token.
						t1.Text += " " + t.Text;
					} else
					if (t.Type == Type.String && List[List.Count() - 1].Type == Type.String && isv2) {
						// In v2, a string that directly follows a string is appended to it: "AB"
						// "CD" becomes "ABCD".
						List[List.Count() - 1].Text += t.Text;
					} else if (t.Type != Type.Blank && t.Type != Type.Comment)
						List.Add(t);
				}
				// In v2, a line ending in the identifier "_" loses both that token and its Eol, so
				// the next line continues the same statement.
				if (List.Count() > 1 && List[List.Count() - 2].Type == Type.Identifier
					&& List[List.Count() - 2].Text.Equals("_") && isv2)
				{
					List.Remove();
					List.Remove();
				}
			}
			// Guarantees that the stream ends with Eol, so statement loops always find a
			// terminator.
			if (List.Count() > 0 && List[List.Count() - 1].Type != Type.Eol)
				List.Add("\\n", Type.Eol, Text.Length - 1);
			// Pruning runs on the token list before SetTables, so removed functions never reach
			// the tables.
			if (remove)
				DeleteUnusedFunction();
			return GetErrStatus();
		}
		/// <summary>
		/// Tokenises one line and keeps Blank and Comment tokens for callers that need them. The
		/// returned list always ends with an Eol token. It reads and updates the comment,
		/// IsComment, IsAsm and IsPrint fields across calls, and its local List hides the field of
		/// that name.
		/// </summary>
		Tokens LineAnalysis(string text, int line)
		{
			int p = 0;
			Tokens List = new Tokens();
			
			/* コードライン先頭の行番号を切り出す */
			if (Regex.IsMatch(text,@"^[0-9]+\s+'")) {
				List.Add(text.Substring(0,text.IndexOf('\'')+1), Type.Comment, line);
				p = text.IndexOf('\'')+1;
			}
			
			while (p < text.Length) {
				if (IsComment) {	/* コメントモード */
					while( p < text.Length ) {
						// Continuing a block comment from an earlier line, "(*" nests deeper and
						// "*)" unnests. If no closing mark is found, the whole line becomes one
						// comment token and the mode carries over.
						if (p < text.Length-1 && text.Substring(p,2).Equals("(*")) {
							comment++;
							p += 2;
							continue;
						}
						if (p < text.Length-1 && text.Substring(p,2).Equals("*)")) {
							comment--;
							if (comment <= 0)
								break;
							p += 2;
							continue;
						}
						p++;
					}
					if (p == text.Length) {
						List.Add(text, Type.Comment, line);
						break;
					}
					List.Add(text.Substring(0,p+2), Type.Comment, line);
					p += 2;
					IsComment = false;
				} else if (IsAsm) {
					// Inside #asm every line is kept verbatim until a line whose trimmed text
					// starts with #endasm.
					if (text.Trim().ToLower().StartsWith("#endasm")) {
						List.Add("#endasm", Type.Asm, line);
						IsAsm = false;
					} else
						List.Add(text, Type.Asm, line);
					break;
				} else if (text[p].Equals(' ') || text[p].Equals('\t')) {	/* 空白・タブ */
					string ts = "";
					while( p < text.Length && (text[p].Equals(' ') || text[p].Equals('\t')) ) {
						ts += text[p++].ToString();
					}
					List.Add(ts, Type.Blank, line);
				} else if (text.Trim().ToLower().StartsWith("#include")) {
					// The rest of the line after #include becomes the token text; PreProcess
					// splits it into the path and any further items.
					List.Add(text.Substring(text.ToLower().IndexOf("#include")+8), Type.Include, line);
					break;
				} else if (text.Trim().ToLower().StartsWith("#asm")) {
					IsAsm = true;
					List.Add("#asm", Type.Asm, line);
					break;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#option")) {
					List.Add("#option", Type.Option, line);
					p = text.ToLower().IndexOf("#option")+7;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#define")) {
					List.Add("#define", Type.Define, line);
					p = text.ToLower().IndexOf("#define")+7;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#undef")) {
					List.Add("#undef", Type.Define, line);
					p = text.ToLower().IndexOf("#undef")+6;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#ifdef")) {
					List.Add("#ifdef", Type.If, line);
					p = text.ToLower().IndexOf("#ifdef")+6;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#ifndef")) {
					List.Add("#ifndef", Type.If, line);
					p = text.ToLower().IndexOf("#ifndef")+7;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#if")) {
					List.Add("#if", Type.If, line);
					p = text.ToLower().IndexOf("#if")+3;
				} else if (text.Substring(p).Trim().ToLower().StartsWith("#elif")) {
					List.Add("#elif", Type.If, line);
					p = text.ToLower().IndexOf("#elif")+5;
				} else if (text.Trim().ToLower().StartsWith("#else")) {
					List.Add("#else", Type.If, line);
					break;
				} else if (text.Trim().ToLower().StartsWith("#endif")) {
					List.Add("#endif", Type.If, line);
					break;
				} else if (p < text.Length-1 && text.Substring(p,2).Equals("(*")) {	/* コメント */
					int i = p;
					p += 2;
					comment++;
					while( p < text.Length && comment > 0 ) {
						if (p < text.Length-1 && text.Substring(p,2).Equals("(*")) {
							comment++;
							p += 2;
							continue;
						}
						if (p < text.Length-1 && text.Substring(p,2).Equals("*)")) {
							comment--;
							if (comment <= 0)
								break;
							p += 2;
							continue;
						}
						p++;
					}
					if (p == text.Length) {
						List.Add(text.Substring(i), Type.Comment, line);
						IsComment = true;
						break;
					}
					List.Add(text.Substring(i,p-i+2), Type.Comment, line);
					p += 2;
				} else if (isv2 && p < text.Length-1 && text.Substring(p,2).Equals("//") && !IsPrint) {	/* Cコメント */
					List.Add(text.Substring(p), Type.Comment, line);
					break;
				} else if (Regex.IsMatch(text[p].ToString(), "[\"]")) {	/* 文字列 */
					string ts = "";
					while( p++ < text.Length-1 ) {
						if (text[p].Equals('"')) {
						   	p++;
							break;
						}
						ts += text[p].ToString();
					}
					List.Add(ts, Type.String, line);
				} else if (Regex.IsMatch(text[p].ToString(), "[\\']")) {	/* 文字 */
					string ts = "";
					int val = 0;
					while( p++ < text.Length-1 ) {
						if (text[p].Equals('\'')) {
						   	p++;
							break;
						}
						ts += text[p].ToString();
					}
					if (ts.Length != 0)
						val = (ts.Length == 1) ? ts[0] : ts[0] * 256 + ts[1]; 
					List.Add(ts, Type.Character, line, val);
				} else if (Regex.IsMatch(text[p].ToString(), "[0-9]")) {	/* 数値 */
					string ts = text[p++].ToString();
					while( p < text.Length && Regex.IsMatch(text[p].ToString(), "[0-9]") ) {
						ts += text[p++].ToString();
					}
					// Decimal values are masked to 16 bits, so 70000 becomes 70000 & 65535 = 4464.
					List.Add(ts, Type.Number, line, Int32.Parse(ts)&65535);
				} else if (text[p].Equals('$') && p < text.Length-1 && Regex.IsMatch(text[p+1].ToString(), "[0-9A-Fa-f]")) {	/* 16進数値 */
					string ts = text[p++].ToString();
					while( p < text.Length && Regex.IsMatch(text[p].ToString(), "[0-9A-Fa-f]") ) {
						ts += text[p++].ToString();
					}
					// "$" followed by hex digits: the text keeps the '$' and the value is masked
					// to 16 bits.
					List.Add(ts, Type.Number, line, Convert.ToInt32(ts.Substring(1),16)&65535);
				} 
				else if (Regex.IsMatch(text[p].ToString(), "[_A-Za-z]")) {
					// In v1 a keyword at the start of a letter run is split off, and PRINT turns
					// on PRINT mode. The token is typed Identifier here; LexAnalysis retypes it as
					// a keyword.
					if (!isv2) {
						/* 特別なキーワード */
						bool found = false;
						foreach (string s in TopKeywordList) {
							if (text.Substring(p).ToUpper().StartsWith(s)) {
								if (s.Equals("PRINT")) IsPrint = true;
								List.Add(text.Substring(p, s.Length), Type.Identifier, line);
								p += s.Length;
								found = true;
								break;
							}
						}
						if (found) continue;
					}
					/* 識別子 */
					string ts = text[p++].ToString();
					// Identifiers may carry '$' after the first character, which lets CHR$ or
					// HEX2$ lex as single names.
					while( p < text.Length && Regex.IsMatch(text[p].ToString(), "[_A-Za-z0-9$]") ) {
						ts += text[p++].ToString();
					}
					List.Add(ts, Type.Identifier, line);
				} else 
				if (p < text.Length-1 && text[p].Equals('%') && Regex.IsMatch(text[p+1].ToString(), "[0-9]")) {	/* 引数番号 */
					string ts = text[p++].ToString();
					while( p < text.Length && Regex.IsMatch(text[p].ToString(), "[0-9]") ) {
						ts += text[p++].ToString();
					}
					// %digits is an argument reference; the text keeps the '%' and Value holds the
					// number.
					List.Add(ts, Type.Argument, line, Int32.Parse(ts.Substring(1)));
				} else
				if (p < text.Length-1 && text[p].Equals('%') && Regex.IsMatch(text[p+1].ToString(), "[_A-Za-z]")) {	/* 定数引数 */
					string ts = text[p++].ToString();
					while( p < text.Length && Regex.IsMatch(text[p].ToString(), "[_A-Za-z0-9$]")) {
						ts += text[p++].ToString();
					}
					// %name becomes ConstArg, which Const2Arg later resolves through
					// ConstantTable.
					List.Add(ts, Type.ConstArg, line);
				} else
				if (Regex.IsMatch(text[p].ToString(), "[+\\-*/]")) {	/* 演算子 */
					string ts = text[p++].ToString();
					Type t = Type.Plus;
					switch(ts) {
						case "+":
							t = Type.Plus;
							// In v2 only, a doubled '+' or '-' becomes AutoIncDec and an operator
							// followed by '=' becomes CompoundAssign; v1 always yields single
							// operators.
							if (p < text.Length && text[p].Equals('+') && isv2) {
								ts += text[p++].ToString();
								t = Type.AutoIncDec;
							} else if (p < text.Length && text[p].Equals('=') && isv2) {
								ts += text[p++].ToString();
								t = Type.CompoundAssign;
							}
							break;
						case "-":
							t = Type.Minus;
							if (p < text.Length && text[p].Equals('-') && isv2) {
								ts += text[p++].ToString();
								t = Type.AutoIncDec;
							} else if (p < text.Length && text[p].Equals('=') && isv2) {
								ts += text[p++].ToString();
								t = Type.CompoundAssign;
							}
							break;
						case "*":
							t = Type.Multi;
							if (p < text.Length && text[p].Equals('=') && isv2) {
								ts += text[p++].ToString();
								t = Type.CompoundAssign;
							}
							break;
						case "/":
							t = Type.Divi;
							if (p < text.Length && text[p].Equals('=') && isv2) {
								ts += text[p++].ToString();
								t = Type.CompoundAssign;
							}
							break;
					}
					List.Add(ts, t, line);
				} else
				if (text[p].Equals('=')) {	/* 代入演算子 */
					List.Add(text[p++].ToString(), Type.Equal, line);
				} else
				if (Regex.IsMatch(text[p].ToString(), "[<>]")) {	/* 比較演算子 */
					string ts = text[p++].ToString();
					switch (ts) {
						case "<":
							if (p >= text.Length)
								break;
							// Builds <, <=, <>, > and >=; any other second character is left for
							// the next token.
							if (Regex.IsMatch(text[p].ToString(), "[=>]")) {
								ts += text[p++].ToString();
							}
							break;
						case ">":
							if (p >= text.Length)
								break;
							if (text[p].Equals('=')) {
								ts += text[p++].ToString();
							}
							break;
					}
					List.Add(ts, Type.Comparison, line);
				} else {
					// In v2, && and || become Keyword tokens so LogicalAnd and LogicalOr match
					// them by text. A single & or | falls through to Other.
					if (Regex.IsMatch(text[p].ToString(), "[&|]") && isv2) {	/* 演算子 */
						switch(text[p]) {
							case '&':
								if (p < text.Length-1 && text[p+1].Equals('&')) {
									List.Add("&&", Type.Keyword, line);
									p += 2;
									continue;
								}
								break;
							case '|':
								if (p < text.Length-1 && text[p+1].Equals('|')) {
									List.Add("||", Type.Keyword, line);
									p += 2;
									continue;
								}
								break;
						}
					}
					if (Regex.IsMatch(text[p].ToString(), "[()\\[\\],:;#!?%]")) {	/* その他の記号 */
						Type t = Type.Comma;
						switch(text[p]) {
							case '(': t = Type.LParen; break;
							case ')': t = Type.RParen; break;
							case '[': t = Type.LBracket; break;
							case ']': t = Type.RBracket; break;
							case ',': t = Type.Comma; break;
							case ':': t = Type.Colon; break;
							// ';' ends PRINT mode. '?' is a PRINT alias, so it is made a keyword
							// and turns the mode on.
							case ';': t = Type.SemiColon; IsPrint = false; break;
							case '#': t = Type.Sharp;
								// "##" is kept as one Sharp token for macro token pasting.
								if (p < text.Length-1 && text[p+1].Equals('#')) {
									List.Add("##", t, line);
									p += 2;
									continue;
								}
								break;
							case '!': t = Type.Exclamation; break;
							case '?': t = Type.Keyword; IsPrint = true; break;
							case '%': t = Type.Percent; break;
						}
						List.Add(text[p++].ToString(), t, line);
					} else {	/* その他 */
						List.Add(text[p++].ToString(), Type.Other, line);
					}
				}
			}
			// Every line ends with Eol, and PRINT mode is reset so it never carries into the next
			// line.
			List.Add("\\n", Type.Eol, line);
			IsPrint = false;
			return List;
		}
		/* 未使用関数の削除 */
		void DeleteUnusedFunction()
		{
			// Three passes over the tokens. The first collects every function name. The second
			// marks functions reachable from top-level code, plus MAIN. The third copies the
			// tokens, leaving out the bodies of unmarked functions. FunctionTable is used as the
			// set of marked names and is rebuilt later by SetFunction.
			Tokens tmp = new Tokens();
			FunctionTable.Clear();
			FunctionList.Clear();
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				if (List.IsToken(Type.Keyword, "FUNCTION") && List.NextToken().Type == Type.Identifier) {
					if (!FunctionList.Contains(ignoreCase?List.NextToken().Text.ToUpper():List.NextToken().Text))
						FunctionList.Add(ignoreCase?List.NextToken().Text.ToUpper():List.NextToken().Text);
				}
				List.Pos++;
			}
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				// Function bodies are skipped here, so only top-level references count; calls made
				// inside bodies are followed by FunctionSearch.
				if (List.IsToken(Type.Keyword, "FUNCTION")) {
					do {
						List.MoveNext();
						if (List.IsToken(Type.Keyword, "END FUNCTION"))
							break;
					} while (!List.IsToken(Type.Null));
				} else {
					if (List.IsToken(Type.Identifier)) {
						if (FunctionList.Contains(ignoreCase?List.Current().Text.ToUpper():List.Current().Text))
							FunctionSearch(List.Current().Text, !ignoreCase);
					}
				}
				List.Pos++;
			}
			// MAIN is kept whether or not anything refers to it, matched without regard to case.
			FunctionSearch("MAIN", false);
			FunctionTable.IgnoreCase = ignoreCase;
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				if (List.IsToken(Type.Keyword, "FUNCTION")) {
					if (!FunctionTable.ContainsKey(List.NextToken().Text)) {
						do {
							List.MoveNext();
							if (List.IsToken(Type.Keyword, "END FUNCTION"))
								break;
						} while (!List.IsToken(Type.Null));
						// For an unused function, the cursor steps over END FUNCTION as well, so
						// none of its tokens are copied.
						List.Pos++;
						continue;
					}
				}
				tmp.Add(List.Current());
				List.Pos++;
			}
			// The pruned copy replaces List; the tokens are copies with new keys.
			List = tmp;
		}
		
		/* 未使用関数の削除用（関数を検索してテーブルに保存する） */
		void FunctionSearch(string function, bool iscase)
		{
			// The early return when a name is already recorded stops recursion when functions call
			// each other in a cycle.
			if (FunctionTable.ContainsKey(function))
				return;
			int pos = List.Pos;
			// The table's case mode is switched for the lookup and then reset to ignoreCase before
			// Add, so the key is stored under the normal rule.
			FunctionTable.IgnoreCase = !iscase;
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				if (List.IsToken(Type.Keyword, "FUNCTION") && List.NextToken().Type == Type.Identifier) {
					if ((iscase ? List.NextToken().Text.Equals(function):
					     List.NextToken().Text.ToUpper().Equals(function.ToUpper())) )
					{
						// From here on the name is the spelling used in the definition.
						if (!FunctionTable.ContainsKey(function = List.NextToken().Text)) {
							FunctionTable.IgnoreCase = ignoreCase;
							FunctionTable.Add(function,0);
						}
						List.MoveNext();
						List.MoveNext();
						while (!List.IsToken(Type.Null) && !List.IsToken(Type.Keyword, "END FUNCTION")) {
							if (List.IsToken(Type.Identifier)) {
								if (FunctionList.Contains(ignoreCase?List.Current().Text.ToUpper():List.Current().Text)) {
									// The cursor is saved around each recursive search because
									// FunctionSearch also moves List.Pos.
									int i = List.Pos;
									FunctionSearch(List.Current().Text, !ignoreCase);
									List.Pos = i;
								}
							}
							List.MoveNext();
						}
						break;
					}
				}
				List.Pos++;
			}
			// Restores the caller's position, since this search scans the whole list from the
			// start.
			List.Pos = pos;
		}
		
		/* キーワードテーブルをセットアップする */
		void SetKeywordList()
		{
			// Cleared on every run so a change to IsV2 takes effect on the next compile.
			KeywordList.Clear();
			foreach (string k in OrgKeywordList)
				KeywordList.Add(k);
			if (isv2)
			foreach (string k in ExKeywordList)
				KeywordList.Add(k);
		}
		
		/* テーブルの大文字小文字区別設定 */
		void SetCase()
		{
			// Applies ignoreCase to the name tables; it must run before they are filled, because
			// Table uppercases keys only while the flag is set.
			DefineTable.IgnoreCase = ignoreCase;
			MacroTable.IgnoreCase = ignoreCase;
			ConstantTable.IgnoreCase = ignoreCase;
			VariableTable.IgnoreCase = ignoreCase;
			FunctionTable.IgnoreCase = ignoreCase;
			LabelTable.IgnoreCase = ignoreCase;
		}
		/* プロパティ */
		public bool IgnoreCase
		{
			// Has no effect in v2, which is always case-sensitive.
			set {if (!isv2) {ignoreCase = value; SetCase();}}
			get {return ignoreCase;}
		}
		
		public int StartAddress
		{
			set { start = value; }
			get { return start; }
		}
		public int WorkAddress
		{
			// Only the high byte is kept because Parse loads it into the DP register: 0x4C80
			// becomes 0x4C00.
			set { dp = (short)(value & 0xff00); }
			get { return dp; }
		}
		public int UserStack
		{
			set { stack = value; }
			get { return stack; }
		}
		public int InputBuffer
		{
			set { inpbuf = value; }
			get { return inpbuf; }
		}
		public string[] SourceText
		{
			get {
				string[] result = new string[Text.Length];
				for (int i = 0; i < result.Length; i++) {
					result[i] = Text[i].Text;
				}
				return result;
			}
		}
		public Dictionary<string, int> VariableList
		{
			get {
				// Only globals are listed: keys with '%' (parameters) or '.' (locals) and array
				// names are excluded. Each value is the byte offset within the direct page.
				return VariableTable.Where(kvp =>
				                           !kvp.Key.Contains('%') && !kvp.Key.Contains('.') &&
				                           !ArrayTable.ContainsKey(kvp.Key))
					.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			}
		}
		public Dictionary<string, Dictionary<string, int[]>> XrefList
		{
			get {
				return GetXrefList();
			}
		}
		public ErrorInfo[] ErrorInformation
		{
			get { return Err; }
		}
		public string LibraryPath
		{
			set {libPath = value;}
			get {return libPath;}
		}
		public bool SkipOptimize {
			set {optimize = !value;}
		}
		public bool IgnoreOption {
			set {ignoreOption = value;}
		}
		public bool IsV2 {
			// Setting v2 also clears ignoreCase, so v2 ends case-sensitive whichever order the two
			// properties are set in.
			set {isv2 = value; if (value) ignoreCase = false; SetCase();}
			get {return isv2;}
		}
		public bool RemoveFunction {
			set {remove = value;}
		}
		public int Execute(string[] KText, string FileName, out string[] AsmText, bool kanji)
		{
			// Clears the per-run buffers. Each stage's status is checked, and an ERROR stops the
			// run with an empty AsmText.
			Array.Resize(ref Text, 0);
			AsmText = new string[0];
			Array.Resize(ref Err, 0);
			isKanji = kanji;
			SetKeywordList();
			SetCase();
			DefineTable.Clear();
			MacroTable.Clear();
			ifstack.Clear();
			if (PreProcess(KText, FileName, 0) == ERROR) {
				AsmText = new string[0];
				return ERROR;
			}
			if (LexAnalysis(Text) == ERROR) {
				AsmText = new string[0];
				return ERROR;
			}
			if (SetTables() == ERROR) {
				AsmText = new string[0];
				return ERROR;
			}
			if (Parse() == ERROR) {
				AsmText = new string[0];
				return ERROR;
			}
			// The optimiser works on the AsmText field that Parse filled; otherwise that field is
			// returned unchanged.
			if (optimize)
				AsmText = Optimize();
			else
				AsmText = this.AsmText;
			// Returns WARNING when only warnings were recorded.
			return GetErrStatus();
		}
		public string[] GetIncludedSource(string fileName, string libraryPath, bool remove, bool kanji)
		{
			// Preprocesses one file without compiling it and returns the expanded lines: includes
			// inlined, macros applied, inactive #if blocks removed. Errors from PreProcess are not
			// returned here but remain readable through ErrorInformation.
			libPath = libraryPath;
			isKanji = kanji;
			string path = GetFilePath(fileName);
			// The encoding follows the kanji flag, as for included files.
			string[] kTexts = File.ReadAllLines(path, Encoding.GetEncoding(kanji?"shift_jis":"windows-1252"));
			Array.Resize(ref Text, 0);
			AsmText = new string[0];
			Array.Resize(ref Err, 0);
			SetKeywordList();
			SetCase();
			DefineTable.Clear();
			MacroTable.Clear();
			ifstack.Clear();
			PreProcess(kTexts, path, 0);
			string[] result = SourceText;
			if (remove)
				result = RemoveComment(result);
			return result;
		}
		
		/// <summary>
		/// Re-tokenises each line, drops comments, turns each run of blanks into one space and
		/// re-quotes strings and characters. Lines left empty are omitted. The lexer's comment
		/// state carries between lines, so multi-line (* *) comments are removed whole.
		/// </summary>
		string[] RemoveComment(string[] source)
		{
			string[] result = new string[0];
			foreach (string l in source) {
				StringBuilder sb = new StringBuilder();
				foreach (Token t in LineAnalysis(l, 0)) {
					switch (t.Type) {
						case Type.String:
							sb.Append("\""+t.Text+"\"");
							break;
						case Type.Character:
							sb.Append("'"+t.Text+"'");
							break;
						case Type.Blank:
							sb.Append(" ");
							break;
						case Type.Eol:
						case Type.Comment:
							break;
						default:
							sb.Append(t.Text);
							break;
					}
				}
				if (!sb.ToString().Trim().Equals("")) {
					Array.Resize(ref result, result.Length + 1);
					result[result.Length-1] = sb.ToString();
				}
			}
			return result;
		}
		
		/* csvファイルのライン分割 */
		string[] Split(string str, char[] sep)
		{
			// Splits an #include argument. Separators and whitespace end a token, and quotes group
			// text and are removed. '"lib.bas", x' gives ["lib.bas", "x"], and a trailing
			// separator adds a final empty element.
			string[] result = new string[0];
			string token = "";
			int i = 0;
			str = str.Trim();
			if (str.Equals(""))
				return result;
			while (i < str.Length) {
				if (str[i].Equals(' ') || str[i].Equals('\t')) {
					if (!token.Equals("")) {
						Array.Resize<string>(ref result, result.Length + 1);
						result[result.Length-1] = token;
						token = "";
					}
					while (i < str.Length && (str[i].Equals(' ') || str[i].Equals('\t'))) {
						i++;
					}
				} else if (str[i].Equals('\"')) {
					while ( ++i < str.Length ) {
						if (str[i].Equals('\"'))
						   	break;
						token += str[i].ToString();
					}
					i++;
				} else if (sep.Contains(str[i])) {
					Array.Resize<string>(ref result, result.Length + 1);
					result[result.Length-1] = token;
					token = "";
					i++;
				} else {
					token += str[i++].ToString();
				}
			}
			if (!token.Equals("") || sep.Contains(str[str.Length-1])) {
				Array.Resize<string>(ref result, result.Length + 1);
				result[result.Length-1] = token;
			}
			return result;
		}
		/* Include命令のファイルパス */
		string GetFilePath(string fileName)
		{
			// Path.GetDirectoryName of a bare file name is empty, and Contains("") is always true,
			// so nothing is added in that case.
			fileName = fileName.Trim(new char[] {'"'});
			/* ライブラリパスにソースファイルのフォルダを追加 */
			if (!libPath.Contains(Path.GetDirectoryName(fileName)))
				libPath += ";" + Path.GetDirectoryName(fileName) + ";";
			/* ライブラリパスにコンパイラのフォルダを追加 */
			if (!libPath.Contains(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)))
				libPath += ";" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + ";";

			// The name as given is tried first, then each library directory in order.
			if (File.Exists(fileName))
				return fileName;
			
			foreach (string p in libPath.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries))
			{
				string f = fileName;
				// A directory separator is inserted only when neither side already has one.
				if (!p.EndsWith(Path.DirectorySeparatorChar.ToString()) && !f.StartsWith(Path.DirectorySeparatorChar.ToString()))
					f = Path.DirectorySeparatorChar.ToString() + f;
				if ( File.Exists(p+f) )
					return p+f;
			}
			// If nothing exists the name comes back unchanged; the later File.ReadAllLines then
			// throws, and the caller records the failure.
			return fileName;
		}
		/* エラーステータス取得 */
		int GetErrStatus()
		{
			// The first ERROR settles the result; WARNING applies only when no error was found.
			int result = NORMAL;
			foreach (ErrorInfo e in Err) {
				if (e.Type == ERROR) {
					result = ERROR;
					break;
				}
				else if (e.Type == WARNING && result == NORMAL)
					result = WARNING;
			}
			return result;
		}
		/* 変数とその参照箇所のリスト取得 */
		Dictionary<string,Dictionary<string,int[]>> GetXrefList()
		{
			// For each distinct source file, collects the Variable tokens whose line belongs to
			// that file and maps each name (uppercased when ignoreCase) to the distinct line
			// numbers in that file. Only tokens already retyped to Variable count, and files
			// without any are omitted.
			Dictionary<string,Dictionary<string,int[]>> result = new Dictionary<string,Dictionary<string,int[]>>();
			for (int i = 0; i < Text.Length; i++) {
				if (!result.ContainsKey(Text[i].FileName)) {
					Dictionary<string, int[]> table = new Dictionary<string,int[]>();
					foreach (Token t in List) {
						if (t.Type == Type.Variable && Text[t.Line].FileName.Equals(Text[i].FileName)) {
							string v = ignoreCase ? t.Text.ToUpper() : t.Text;
							if (!table.ContainsKey(v)) {
								int[] ln = { Text[t.Line].Line };
								table.Add(v, ln);
							} else {
								int[] ln = table[v];
								if (!ln.Contains(Text[t.Line].Line)) {
									Array.Resize(ref ln, ln.Length + 1);
									ln[ln.Length-1] = Text[t.Line].Line;
									table[v] = ln;
								}
							}
						}
					}
					if (table.Count > 0) {
						result.Add(Text[i].FileName, table);
					}
				}
			}
			return result;
		}
		/* エラー追加（エラー配列の重複は追加しない） */
		void ErrAdd(int line, int code, int type, string message)
		{
			// line is an index into Text and must be in range. An entry with the same line, type,
			// code and message is not added twice, which matters because some tokens are parsed
			// more than once (the FOR limit, IsConst test runs).
			bool found = false;
			foreach (ErrorInfo e in Err) {
				if (e.Line == line && e.Type == type && e.Code == code && e.Message.Equals(message)) {
					found = true;
					break;
				}
			}
			if (!found) {
				Array.Resize(ref Err, Err.Length+1);
				Err[Err.Length-1] = new ErrorInfo();
				Err[Err.Length-1].Line = line;
				Err[Err.Length-1].Code = code;
				Err[Err.Length-1].Type = type;
				Err[Err.Length-1].Message = message;
				Err[Err.Length-1].FileName = Text[line].FileName;
				Err[Err.Length-1].FileLine = Text[line].Line;
			}
		}
		string[] Optimize() {
			// Repeats peephole passes until one pass leaves the line count unchanged, then turns
			// ldd #$0000 into clra/clrb. Each pass copies AsmText into list. Patterns are tested
			// against the unmodified AsmText, while some rules edit or shrink lines already copied
			// to the end of list.
			int num = 0;
			string[] list = new string[0];
			do {
	    		num = AsmText.Length;
	    		Array.Resize(ref list, 0);
	    		for (int i = 0; i < AsmText.Length; i++) {
					// Number of consecutive std lines ending just before this one. The empty
					// branches after the subtraction rule use it to drop an ldd that reloads a
					// value just loaded before those stores; they also drop an ldd or std that
					// repeats the operand of the line before.
					int stdlines = GetMatchLines(i-1,@" std .+");
					// A constant-index word element ++ or --: ldd #$0006 / ldx p / leax d,x / ldd
					// ,x / addd #1 / std ,x becomes ldx p / ldd $0006,x / addd #1 / std $0006,x.
					// Substring(7,4) takes the four hex digits after " ldd #$".
					if (IsMatch(i,@" ldd #\$.+") && IsMatch(i+1,@" ldx .+")
					    && IsMatch(i+2,@" leax d,x") && IsMatch(i+3,@" ldd ,x")
					    && (IsMatch(i+4,@" addd #1") || IsMatch(i+4,@" subd #1")) && IsMatch(i+5,@" std ,x"))
					{
						Array.Resize(ref list, list.Length+4);
						list[list.Length-4] = AsmText[i+1];
						list[list.Length-3] = " ldd $"+AsmText[i].Substring(7,4)+AsmText[i+3].Substring(5);
						list[list.Length-2] = AsmText[i+4];
						list[list.Length-1] = " std $"+AsmText[i].Substring(7,4)+AsmText[i+3].Substring(5);
						i+=5;
					} else if (IsMatch(i,@" ldd #\$.+") && IsMatch(i+1,@" ldx .+") && (IsMatch(i+2,@" inc d,x") || IsMatch(i+2,@" dec d,x"))
					    && IsMatch(i+3,@" ldb d,x") && IsMatch(i+4,@" clra"))
					{
						Array.Resize(ref list, list.Length+4);
						list[list.Length-4] = AsmText[i+1];
						// Same folding for byte elements: " inc d,x" becomes " inc $0006,x",
						// keeping the mnemonic and the line tag.
						list[list.Length-3] = AsmText[i+2].Substring(0,5)+"$"+AsmText[i].Substring(7,4)+AsmText[i+2].Substring(6);
						list[list.Length-2] = " ldb $"+AsmText[i].Substring(7,4)+AsmText[i+2].Substring(6);
						list[list.Length-1] = AsmText[i+4];
						i+=4;
					} else if (IsMatch(i,@" pshu d") && IsMatch(i+1,@"pulu d")) {
						i++;
					} else if (IsMatch(i,@" pshu x") && IsMatch(i+1,@"pulu d")) {
						Array.Resize(ref list, list.Length+1);
						// A push of X followed by a pop into D becomes tfr x,d; Substring(8) keeps
						// the tag of the pshu line.
						list[list.Length-1] = " tfr x,d "+AsmText[i].Substring(8);
						i++;
					} else if (IsMatch(i,@" pshu d") && IsMatch(i+1,@"ldy ,u\+\+")) {
						Array.Resize(ref list, list.Length+1);
						list[list.Length-1] = " tfr d,y "+AsmText[i].Substring(8);
						i++;
					} else if (IsMatch(i,@" ldd #\$00.+") && IsMatch(i+1,@" stb ,y\+")) {
						Array.Resize(ref list, list.Length+1);
						// ldd #$00nn followed by stb ,y+ uses only B, so the load becomes ldb.
						list[list.Length-1] = AsmText[i].Replace("ldd","ldb");
					} else if (IsMatch(i,@" addd ,u\+\+") && IsMatch(i-1,@" ldd .+") && IsMatch(i-2,@" pshu d") && !AsmText[i-1].Contains(",u++")) {
						Array.Resize(ref list, list.Length-1);
						list[list.Length-1] = string.Format(" addd {0}",AsmText[i-1].Substring(5));
					} else if (IsMatch(i,@" addd #1") && IsMatch(i-1,@" comb") && IsMatch(i-2,@" coma")
					           && IsMatch(i-3,@" subd ,u\+\+") && IsMatch(i-4,@" ldd .+") && IsMatch(i-5,@" pshu d") && !AsmText[i-4].Contains(",u++")) {
						// pshu d / ldd X / subd ,u++ / coma / comb / addd #1 becomes subd X. Of
						// the five lines already copied, four are dropped and the remaining pshu
						// slot is overwritten.
						Array.Resize(ref list, list.Length-4);
						list[list.Length-1] = string.Format(" subd {0}",AsmText[i-4].Substring(5));
					} else if (IsMatch(i,@" ldd .+") && IsMatch(i-1,@" std .+") && AsmText[i].Substring(4,14).Equals(AsmText[i-1].Substring(4,14)) && !AsmText[i].Contains(",u++")) {
					} else if (IsMatch(i,@" std .+") && IsMatch(i-1,@" ldd .+") && AsmText[i].Substring(4,14).Equals(AsmText[i-1].Substring(4,14)) && !AsmText[i].Contains(",u++")) {
					} else if (IsMatch(i,@" ldd .+") && stdlines > 0 && IsMatch(i-stdlines-1,@" ldd .+") && AsmText[i].Substring(4,14).Equals(AsmText[i-stdlines-1].Substring(4,14)) && !AsmText[i].Contains(",u++")) {
					} else
					if (IsMatch(i,@" lbsr _muls") && IsMatch(i-1,@" ldd .+") && IsMatch(i-2,@" pshu d")) {
						string regnum = AsmText[i-1].Substring(5,6);
						string reg = AsmText[i-1].Substring(12);
						if (regnum.Equals("#$0002") || regnum.Equals("#$0004") || regnum.Equals("#$0008") || regnum.Equals("#$0010")) {
							list[list.Length-2] = " aslb "+reg;
							list[list.Length-1] = " rola "+reg;
							int p = (int)(Math.Log(Convert.ToInt32(regnum.Substring(2),16),2));
							for (int j = 0; j < p - 1; j++) {
								Array.Resize(ref list, list.Length+2);
								list[list.Length-2] = " aslb "+reg;
								list[list.Length-1] = " rola "+reg;
							}
						} else {
							Array.Resize(ref list, list.Length+1);
							list[list.Length-1] = AsmText[i];
						}
					} else if (IsMatch(i,@" lbsr _divs") && IsMatch(i-1,@" ldd .+") && IsMatch(i-2,@" pshu d")) {
						string regnum = AsmText[i-1].Substring(5,6);
						string reg = AsmText[i-1].Substring(12);
						// Division by 2, 4, 8 or 16 becomes asra/rorb pairs, which shift D right
						// while keeping its sign.
						if (regnum.Equals("#$0002") || regnum.Equals("#$0004") || regnum.Equals("#$0008") || regnum.Equals("#$0010")) {
							list[list.Length-2] = " asra "+reg;
							list[list.Length-1] = " rorb "+reg;
							int p = (int)(Math.Log(Convert.ToInt32(regnum.Substring(2),16),2));
							for (int j = 0; j < p - 1; j++) {
								Array.Resize(ref list, list.Length+2);
								list[list.Length-2] = " asra "+reg;
								list[list.Length-1] = " rorb "+reg;
							}
						} else {
							Array.Resize(ref list, list.Length+1);
							list[list.Length-1] = AsmText[i];
						}
					} else
					if (IsMatch(i,@" lbsr _beq") && IsMatch(i-2,@" pshu d") && IsMatch(i-1,@" ldd #.+") && IsMatch(i+1,@" lbeq .+")) {
						list[list.Length-2] = " subd #" + AsmText[i-1].Substring(6);
						list[list.Length-1] = " lbne " + AsmText[i+1].Substring(6);
						i++;
					} else if (IsMatch(i,@" lbsr _bne") && IsMatch(i-2,@" pshu d") && IsMatch(i-1,@" ldd #.+") && IsMatch(i+1,@" lbeq .+")) {
						list[list.Length-2] = " subd #" + AsmText[i-1].Substring(6);
						list[list.Length-1] = " lbeq " + AsmText[i+1].Substring(6);
						i++;
					} else if (IsMatch(i,@" lbsr _blt") && IsMatch(i-2,@" pshu d") && IsMatch(i-1,@" ldd #.+") && IsMatch(i+1,@" lbeq .+")) {
						// The source operator > (_blt) branches away with lble when the left value
						// is not greater.
						list[list.Length-2] = " subd #" + AsmText[i-1].Substring(6);
						list[list.Length-1] = " lble " + AsmText[i+1].Substring(6);
						i++;
					} else if (IsMatch(i,@" lbsr _bgt") && IsMatch(i-2,@" pshu d") && IsMatch(i-1,@" ldd #.+") && IsMatch(i+1,@" lbeq .+")) {
						list[list.Length-2] = " subd #" + AsmText[i-1].Substring(6);
						list[list.Length-1] = " lbge " + AsmText[i+1].Substring(6);
						i++;
					} else if (IsMatch(i,@" lbsr _ble") && IsMatch(i-2,@" pshu d") && IsMatch(i-1,@" ldd #.+") && IsMatch(i+1,@" lbeq .+")) {
						list[list.Length-2] = " subd #" + AsmText[i-1].Substring(6);
						list[list.Length-1] = " lblt " + AsmText[i+1].Substring(6);
						i++;
					} else if (IsMatch(i,@" lbsr _bge") && IsMatch(i-2,@" pshu d") && IsMatch(i-1,@" ldd #.+") && IsMatch(i+1,@" lbeq .+")) {
						list[list.Length-2] = " subd #" + AsmText[i-1].Substring(6);
						list[list.Length-1] = " lbgt " + AsmText[i+1].Substring(6);
						i++;
					} else
					if (IsMatch(i,@" rts") && IsMatch(i-1,@" leas .+") && (IsMatch(i-2,@" rts") || IsMatch(i-2,@" puls cc,a,b,dp,x,y,u,pc"))) {
						Array.Resize(ref list, list.Length-1);
					} else
					if (IsMatch(i,@" rts") && (IsMatch(i-1,@" rts") || IsMatch(i-1,@" puls cc,a,b,dp,x,y,u,pc") && IsMatch(i-2,@" lds <.+fe"))) {
					} else
					if (IsMatch(i,@" puls cc,a,b,dp,x,y,u,pc") && IsMatch(i-1,@" lds <.+fe")
					    && (IsMatch(i-2,@" rts") || IsMatch(i-2,@" puls cc,a,b,dp,x,y,u,pc") && IsMatch(i-3,@" lds <.+fe"))) {
						Array.Resize(ref list, list.Length-1);
					} else
					if (IsMatch(i,@" puls cc,a,b,dp,x,y,u,pc") && IsMatch(i-1,@" lds <.+fe") && IsMatch(i-2,@" std \$39")
					    && IsMatch(i-3,@" clrb") && IsMatch(i-4,@" clra") && IsMatch(i-5,@" clr \$38")
					    && (IsMatch(i-6,@" rts") || IsMatch(i-6,@" puls cc,a,b,dp,x,y,u,pc") && IsMatch(i-7,@" lds <.+fe"))) {
						Array.Resize(ref list, list.Length-5);
					} else {
						Array.Resize(ref list, list.Length+1);
						list[list.Length-1] = AsmText[i];
					}
				}
				AsmText = list;
			} while (AsmText.Length != num);
			// ldd #$0000 -> clra,clrb
			Array.Resize(ref list, 0);
			for (int i = 0; i < AsmText.Length; i++) {
				if (IsMatch(i,@" ldd #\$0000")) {
					Array.Resize(ref list, list.Length + 2);
					// The line tag is kept on both replacement lines.
					list[list.Length-2] = " clra " + AsmText[i].Substring(12);
					list[list.Length-1] = " clrb " + AsmText[i].Substring(12);
				} else {
					Array.Resize(ref list, list.Length + 1);
					list[list.Length-1] = AsmText[i];
				}
			}
			AsmText = list;
			return AsmText;
		}
		int GetMatchLines(int line, string pattern)
		{
			// Counts matching lines going backward from line; it is 0 when line itself does not
			// match.
			int start = 0;
			while (IsMatch(line-start,pattern))
				start++;
			return start;
		}
		bool IsMatch(int line, string pattern)
		{
			// Out-of-range indexes simply do not match, so rules can look before the first line or
			// after the last without extra checks.
			if (line < 0 || line >= AsmText.Length)
				return false;
			// The pattern must reach the line tag, which fixes where the operand ends; there is no
			// ^ anchor, so text before the pattern is not checked.
			return Regex.IsMatch(AsmText[line], pattern + " " + ASMMSG + "\\d{6}");
		}
		int Parse()
		{
			// Emits, in order: the prologue, top-level code (with the call to main), an END
			// epilogue, the function bodies, constant equates, the string pool, the runtime
			// library text, then the _work and _end labels.
			Array.Resize(ref AsmText, 0);
			StrTable.Clear();
			asmout = true;
			if (isv2)
				CheckLocation();
			// The high byte of the work address becomes the assembler's direct-page setting: $4c00
			// gives setdp $4c.
			AsmAdd(" setdp $"+dp.ToString("x4").Substring(0,2),0);
			AsmAdd(" org $"+((short)start).ToString("x4"),0);
			// The prologue saves the caller's registers and switches DP and U. S is saved at
			// DP+254 so End can restore it and return from any call depth.
			AsmAdd(" pshs cc,a,b,dp,x,y,u",0);
			AsmAdd(" lda #$"+dp.ToString("x4").Substring(0,2),0);
			AsmAdd(" tfr a,dp",0);
			AsmAdd(" ldu #$" + ((short)stack).ToString("x4"),0);
			AsmAdd(" sts <$" + ((short)(dp+254)).ToString("x4"),0);
			// Only v2 clears this byte in the prologue.
			if (isv2)	/* 再入フラグ初期化 */
				AsmAdd(" clr $1cb",0);
			
			ParseGlobalCode();
			End();
			ParseFunctionCode();
			ConstDef();
			SetStringTable();

			// The library is located through GetFilePath and appended without line tags, so
			// Optimize leaves it alone. It is always read as shift-jis.
			foreach (string s in File.ReadAllLines(GetFilePath("krunt.asm"), Encoding.GetEncoding("shift-jis")))
			{
				Array.Resize(ref AsmText, AsmText.Length + 1);
				AsmText[AsmText.Length - 1] = s;
			}
			
			AsmAdd("_work equ *",0);
			SetArray();
			// _end lies just past the array storage, arraypos bytes after _work.
			AsmAdd(string.Format("_end equ _work+{0}",arraypos),0);
			return GetErrStatus();
		}
		/* ローカル変数領域を求める */
		void CheckLocation()
		{
			// v2-only pre-pass. A FUNCTION must start at top level, not inside another function or
			// an open block, and a GOTO target must belong to the same function; LabelTable stores
			// each label's owning function, "" for top level. level counts the open IF, WHILE,
			// REPEAT, FOR and SWITCH blocks.
			location = "";
			level = 0;
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				if (List.IsToken(Type.Keyword, "FUNCTION")) {
					Token t1 = List.NextToken();
					List.MoveNext();
					if (!location.Equals("") || level != 0)
						ErrAdd(t1.Line, 文法不正, ERROR, string.Format(KCMsg.IllegalFunctionLocation, t1.Text));
					location = t1.Text;
					localno = 0;
					parameterno = 0;
				}
				/* gotoがある関数が同一か */
				if (List.IsToken(Type.Keyword, "GOTO")) {
					Token t2 = List.NextToken();
					List.MoveNext();
					if (t2.Type != Type.Label)
						ErrAdd(t2.Line, 文法不正, ERROR, string.Format(KCMsg.GotoSyntaxError, t2.Text));
					else if (!location.Equals(LabelTable[t2.Text]))
						ErrAdd(t2.Line, 文法不正, ERROR, KCMsg.GotoOutLocation);
				}
				if (List.IsToken(Type.Keyword, "END FUNCTION"))
					location = "";
				if (List.IsToken(Type.Keyword, "IF") || List.IsToken(Type.Keyword, "WHILE")
				    || List.IsToken(Type.Keyword, "REPEAT") || List.IsToken(Type.Keyword, "FOR")
				    || List.IsToken(Type.Keyword, "SWITCH")) {
					level++;
				}
				if (List.IsToken(Type.Keyword, "FI") || List.IsToken(Type.Keyword, "WEND")
				    || List.IsToken(Type.Keyword, "UNTIL") || List.IsToken(Type.Keyword, "NEXT")
				    || List.IsToken(Type.Keyword, "SWEND")) {
					if (level > 0)
						level--;
				}
				List.Pos++;
			}
		}

		/// <summary>
		/// Block depth used only by CheckLocation; closing keywords never take it below 0.
		/// </summary>
		int level = 0;
		/* メイン関数以外の関数定義を除いてコンパイル */
		void ParseGlobalCode()
		{
			// With skipFunction set, Function() skips whole bodies, so this pass compiles only the
			// top-level statements.
			skipFunction = true;
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				// When FUNCTION MAIN is reached, the call to main and an END epilogue are emitted
				// at that point. The cursor then returns to the FUNCTION token so Statement can
				// skip the body.
				if (List.IsToken(Type.Keyword, "FUNCTION") && List.NextToken().Type == Type.Function && List.NextToken().Text.ToUpper().Equals("MAIN")) { /* main関数*/
					int i = List.Pos;
					List.MoveNext();
					string main = List.Current().Text;
					if (HasParameter())
					{	/* 仮引数あり */
						mainprm = true;
						string l_sep = "_l" + labelno++.ToString("d6");
						string l_lp1 = "_l" + labelno++.ToString("d6");
						string l_lp2 = "_l" + labelno++.ToString("d6");
						string l_lp3 = "_l" + labelno++.ToString("d6");
						string l_lpe = "_l" + labelno++.ToString("d6");
						string l_exit = "_l" + labelno++.ToString("d6");
						
						// With a parameter list, the byte at $38 and the text pointed to by $39
						// are split at spaces into NUL-terminated pieces on the U stack, stopping
						// at NUL or '"' and counting the pieces in $38. Pointers to each piece are
						// then pushed on S from the back, followed by the count and the list
						// address.
						AsmAdd(" ldb $38");
						AsmAdd(" beq " + l_exit);

						/* 引数リストの場所を確保 */
						AsmAdd(" clra");
						AsmAdd(" addd #2");
						AsmAdd(" coma");
						AsmAdd(" comb");
						AsmAdd(" addd #1");
						AsmAdd(" leau d,u");
						AsmAdd(" tfr u,y");

						AsmAdd(" ldx $39");
						AsmAdd(" stu $39");
						AsmAdd(" clr $38");

						AsmAdd(l_lp1 + " lda ,x");
						AsmAdd(" beq " + l_lpe);
						AsmAdd(" cmpa #$22");
						AsmAdd(" beq " + l_lpe);
						AsmAdd(" cmpa #$20");
						AsmAdd(" bne "+l_sep);
						AsmAdd(" leax 1,x");
						AsmAdd(" bra "+l_lp1);
						
						AsmAdd(l_sep + " inc $38");
						AsmAdd(" clr ,y+");

						AsmAdd(l_lp2 + " lda ,x+");
						AsmAdd(" beq " + l_lpe);
						AsmAdd(" cmpa #$22");
						AsmAdd(" beq " + l_lpe);
						AsmAdd(" cmpa #$20");
						AsmAdd(" beq " + l_lp1);
						AsmAdd(" sta ,y+");
						AsmAdd(" bra " + l_lp2);
						
						AsmAdd(l_lpe + " clr ,y");
						AsmAdd(l_lp3 + " lda ,-y");
						AsmAdd(" cmpy $39");
						AsmAdd(" blo " + l_exit);
						AsmAdd(" tsta");
						AsmAdd(" bne " + l_lp3);
						AsmAdd(" tfr y,x");
						AsmAdd(" leax 1,x");
						AsmAdd(" pshs x");
						AsmAdd(" bra " + l_lp3);
						AsmAdd(l_exit + " leax ,s");
						AsmAdd(" clra");
						AsmAdd(" ldb $38");
						AsmAdd(" pshs d,x");
					}
					// The low byte of main's D is stored at $1cb after main returns.
					AsmAdd(" lbsr "+main);
					AsmAdd(" stb $1cb");
					// End also advances the cursor, which is why the saved position is restored
					// straight afterwards.
					End();
					List.Pos = i;
				}
				Statement();
			}
		}
		
		/* 関数定義をコンパイル */
		void ParseFunctionCode()
		{
			// Second walk: only FUNCTION blocks are compiled and every other token is stepped
			// over.
			skipFunction = false;
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				if (List.IsToken(Type.Keyword, "FUNCTION")) {
					Statement();
				} else {
					List.Pos++;
				}
			}
		}
		void Statement()
		{
			// Compiles one statement. A KCException is recorded against the current token's line,
			// and NextStatement then skips past the next Eol or ';' so later statements still
			// compile.
			try {
				// v1 resolves names lazily here; v2 names were already typed by SetVariable.
				if (List.Current().Type == Type.Identifier && !isv2)
					SetIdentifierType();
				switch (List.Current().Type) {
					case Type.ConstArg:
						Const2Arg();
						goto case Type.Variable;
					case Type.AutoIncDec:
						GetVariable();
						break;
					case Type.Variable:
					case Type.Local:
					case Type.Parameter:
					case Type.Argument:
					case Type.Array:
						// In v2 a variable followed by '[' is a call through a code pointer.
						if (List.NextToken().Type == Type.LBracket && isv2)
							CallFunction();
						else
							AssignVariable();
						break;
					case Type.Constant:
						if (List.NextToken().Type == Type.LBracket)
							CallFunction();
						else
							throw new KCException(string.Format(KCMsg.LabelIncorrectUse, List.Current().Text), 文法不正);
						break;
					case Type.Function:
						if (List.NextToken().Type == Type.LBracket)
							CallFunction();
						else
							throw new KCException(string.Format(KCMsg.LabelIncorrectUse, List.Current().Text), 文法不正);
						break;
					case Type.Label:
						// "NAME;" at the start of a statement defines a label at the current
						// address.
						if (List.NextToken().Type == Type.SemiColon) {
							AsmAdd(GetLabelName(List.Current().Text)+" equ *");
							List.MoveNext();
							List.MoveNext();
						} else if (List.NextToken().Type == Type.LBracket)
							CallFunction();
						else
							throw new KCException(string.Format(KCMsg.LabelIncorrectUse, List.Current().Text), 文法不正);
						break;
					case Type.Keyword:
						switch (List.Current().Text.ToUpper()) {
							case "FUNCTION": Function(); break;
							case "CONST":
							// In v2 constants were already recorded by SetVariable, so the
							// statement is only skipped.
							case "DEF": if (!isv2) DeclareConstant(); else NextStatement(); break;
							case "SET": NextStatement(); break;
							// Storage was assigned earlier; only initialisers generate code.
							case "DIM": InitVariable(); break;
							case "IF": If(); break;
							case "FOR": if (!isv2) Forv1(); else Forv2(); break;
							case "WHILE": While(); break;
							case "REPEAT": Repeat(); break;
							case "SWITCH": Switch(); break;
							case "CONTINUE":
								if (loopstack.Count == 0 || loopstack.Peek().Continue.Equals(""))
									throw new KCException(KCMsg.ContinueOutOfLoop, 文法不正);
								// TakeWhile counts the SWITCH entries above the nearest loop; each
								// holds a 2-byte selector on U. Two nested SWITCHes inside a WHILE
								// give leau 4,u.
								int sw = loopstack.TakeWhile(l => l.Switch).Count();	/* 抜けるSWITCHの値を捨てる */
								if (sw > 0)
									AsmAdd(string.Format(" leau {0},u", sw * 2));
								AsmAdd(" lbra " + loopstack.Peek().Continue);
								List.MoveNext();
								break;
							case "BREAK":
								if (loopstack.Count == 0)
									throw new KCException(KCMsg.ContinueOutOfLoop, 文法不正);
								// Inside a SWITCH this jumps to that switch's exit, which pops the
								// selector itself.
								AsmAdd(" lbra " + loopstack.Peek().Break);
								List.MoveNext();
								break;
							case "GOTO": /* goto */
								List.MoveNext();
								if (List.IsToken(Type.Identifier) && !isv2)
									SetIdentifierType();
								if (!List.IsToken(Type.Label)) {
									if (List.IsToken(Type.Variable))
										throw new KCException(string.Format(KCMsg.LabelNotFound, List.Current().Text), 文法不正);
									else
										throw new KCException(string.Format(KCMsg.GotoSyntaxError, List.Current().Text), 文法不正);
								}
								AsmAdd(" lbra " + GetLabelName(List.Current().Text));
								List.MoveNext();
								break;
							case "GOSUB": /* gosub */
								List.MoveNext();
								if (List.IsToken(Type.Identifier) && !isv2)
									SetIdentifierType();
								if (!List.IsToken(Type.Label) && !List.IsToken(Type.Constant) && !List.IsToken(Type.Function)) {
									if (List.IsToken(Type.Variable))
										throw new KCException(string.Format(KCMsg.LabelNotFound, List.Current().Text), 文法不正);
									else
										throw new KCException(string.Format(KCMsg.GotoSyntaxError, List.Current().Text), 文法不正);
								}
								if (List.NextToken().Type == Type.LBracket) {
									CallFunction();
									break;
								}
								// Labels and functions are called relative to the program counter;
								// a constant is called as an absolute address.
								if (List.IsToken(Type.Label) || List.IsToken(Type.Function))
									AsmAdd(" lbsr " + GetLabelName(List.Current().Text));
								else
									AsmAdd(" jsr " + GetLabelName(List.Current().Text));
								List.MoveNext();
								break;
							case "CALL": /* call addr */
								List.MoveNext();
								// A constant address is folded into jsr $nnnn; otherwise the
								// address is computed into X.
								if (IsConst()) {
									int i = Calc(List);
									AsmAdd(" jsr $" + ((short)i).ToString("x4"));
								} else {
									Expression();
									AsmAdd(" pulu d");
									AsmAdd(" tfr d,x");
									AsmAdd(" jsr ,x");
								}
								break;
							case "RETURN":
								List.MoveNext();
								// In v2 an optional value is left in D and the locals are
								// released; leas and leau do not change D.
								if (isv2) {
									if (!List.IsToken(Type.SemiColon) && !List.IsToken(Type.Eol))
										Operation();
									int n = !location.Equals("") ? FunctionTable[location] : 0;
									if (n > 0)
										AsmAdd(string.Format(" leas {0},s",n * 2));
								}
								// Unlike CONTINUE, every enclosing SWITCH's selector is dropped,
								// because the function is left entirely.
								int swr = loopstack.Count(l => l.Switch);	/* 抜けるSWITCHの値を捨てる */
								if (swr > 0)
									AsmAdd(string.Format(" leau {0},u", swr * 2));
								AsmAdd(" rts");
								break;
							case "END":
								End();
								break;
							case "POKE":
								Poke(false);
								break;
							case "DPOKE":
								Poke(true);
								break;
							case "CPOKE":
								if (!isv2) CPokev1(); else CPokev2();
								break;
							case "CODE":
								Code();
								break;
							case "?":
							case "PRINT":
								Print();
								break;
							case "FI":
								throw new KCException(KCMsg.FiWithoutIf, 文法不正);
							case "ELSE":
								throw new KCException(KCMsg.ElseWithoutIf, 文法不正);
							case "WEND":
								throw new KCException(KCMsg.WEndWithoutWhile, 文法不正);
							case "UNTIL":
								throw new KCException(KCMsg.UntilWithoutRepeat, 文法不正);
							case "NEXT":
								throw new KCException(KCMsg.NextWithoutFor, 文法不正);
							case "END FUNCTION":
								throw new KCException(KCMsg.EndWithoutFunction, 文法不正);
							case "SWEND":
								throw new KCException(KCMsg.SwendWithoutSwitch, 文法不正);
							default:
								throw new KCException(string.Format(KCMsg.KeywordSyntaxError, List.Current().Text), 文法不正);
						}
						break;
					case Type.Asm: /* stmt中のアセンブラ */
						// Raw #asm lines go out untagged, so Optimize never rewrites them.
						if (List.IsToken(Type.Asm, "#asm") || List.IsToken(Type.Asm, "#endasm")) {
							List.MoveNext();
						} else {
							Array.Resize(ref AsmText, AsmText.Length+1);
							AsmText[AsmText.Length-1] = List.Current().Text;
							List.MoveNext();
						}
						break;
					case Type.Define:	/* スキップ */
						// #define and #undef lines remaining after preprocessing are skipped up to
						// the end of the line.
						while (!List.IsToken(Type.Eol))
							List.MoveNext();
						break;
					case Type.Eol:
						List.MoveNext();
						break;
					case Type.SemiColon:
						List.MoveNext();
						break;
					default:
						throw new KCException(string.Format(KCMsg.SyntaxError, List.Current().Text), 文法不正);
				}
			} catch (KCException e) {
				int i;
				// Past the end of the list, the error is charged to the last token's line.
				if (List.Pos >= List.Count())
					i = List[List.Count()-1].Line;
				else
					i = List.Current().Line;
				ErrAdd(i, e.Code, ERROR, e.Message);
				NextStatement();
			}
		}
		void Function()
		{
			List.MoveNext();
			if (List.IsToken(Type.Function)) {
				location = List.Current().Text;
				// During the top-level pass the whole body is skipped.
				if (skipFunction) {	/* メイン関数コンパイル時に関数定義をスキップ */
					while (List.Pos < List.Count() && !List.IsToken(Type.Keyword, "END FUNCTION")) {
						List.MoveNext();
					}
				} else {	/* 関数定義のみをコンパイル */
					AsmAdd(GetLabelName(List.Current().Text) + " equ *");
					// Parameters are skipped here; their stack offsets come from VariableTable.
					while (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon))	/* 引数はスキップ */
						List.MoveNext();
					// The local count that SetVariable stores (v2 only; 0 in v1) sizes the frame:
					// n words are reserved and released with leas.
					int n = FunctionTable[location];
					if (n > 0)	/* ローカル変数領域確保 */
						AsmAdd(string.Format(" leas -{0},s", n * 2));
					while (List.Pos < List.Count() && !List.IsToken(Type.Keyword, "END FUNCTION")) {
						Statement();
					}
					if (n > 0) 
						AsmAdd(string.Format(" leas {0},s", n * 2));
					AsmAdd(" rts");
				}
				if (!List.IsToken(Type.Keyword, "END FUNCTION"))
					throw new KCException(KCMsg.FunctionWithoutEnd, 文法不正);
				location = "";
				List.MoveNext();
			} else
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, List.Current()), 文法不正);
		}
		void InitVariable()
		{
			// Loops over the declarators of a DIM. Only "name = expr" compiles, through
			// AssignVariable; other declarators are skipped to the next comma.
			while( !List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon)) {
				Token t = List.NextToken();
				List.MoveNext();
				if (List.NextToken().Type == Type.Equal) {
					AssignVariable();
				} else {
					while (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma))
						List.MoveNext();
				}
				if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma))
					throw new KCException(string.Format(KCMsg.VariabeAssignSyntaxError, t.Text), 文法不正);
			}
		}
		void Print()
		{
			List.MoveNext();
			// Items run until Eol or ';'. Commas only separate items and print nothing.
			while( List.Pos < List.Count() && !(List.IsToken(Type.Eol) || List.IsToken(Type.SemiColon))) {
				switch( List.Current().Type ) {
					case Type.Sharp:
						List.MoveNext();
						bool zero = false;
						// A width that starts with "0" asks for zero fill. If that token is not
						// directly followed by a comma it is skipped and the width is read from
						// the tokens after it.
						if (List.Current().Text.StartsWith("0")) {
							zero = true;
							if (List.NextToken().Type != Type.Comma)
								List.MoveNext();
						}
						if (IsConst()) {
							int n = Calc(List);
							AsmAdd(" ldy #$" + n.ToString("x4"));
						} else {
							Expression();
							AsmAdd(" pulu d");
							AsmAdd(" tfr d,y");
						}
		   				if (!List.IsToken(Type.Comma))
							throw new KCException(string.Format(
								KCMsg.PrintSyntaxError, List.Current().Text), 文法不正);
						List.MoveNext();
						Operation();
						// _outdec gets the zero-fill flag in X, the width in Y and the value in D.
						AsmAdd(zero ? " ldx #1" : " ldx #0");
						AsmAdd(" lbsr _outdec");
						break;
					case Type.String:
						AsmAdd(" lbsr _out1l");
						// The string bytes are emitted as fcb right after the call, so the text
						// sits inline after lbsr _out1l.
						AsmAdd(SetString(List.Current().Text));
						List.MoveNext();
						break;
					case Type.Divi:
						AsmAdd(" lbsr _outcrlf");
						List.MoveNext();
						break;
					case Type.Keyword:
						switch (List.Current().Text.ToUpper()) {
							// The keyword is consumed here; each helper expects '(' next,
							// evaluates its argument into D and calls its output routine.
							case "CHR$": List.MoveNext(); Chr(); break;
							case "SPC$": List.MoveNext(); Spc(); break;
							case "HEX$": List.MoveNext(); Hex(); break;
							case "HEX2$": List.MoveNext(); Hex2(); break;
							case "STR$": List.MoveNext(); Str(); break;
							default:
								Operation();
								AsmAdd(" ldy #0");
								AsmAdd(" lbsr _outdec");
								break;
						}
						break;
		   			case Type.Comma:
						List.MoveNext();
						break;
					default:
						Operation();
						AsmAdd(" ldy #0");
						AsmAdd(" lbsr _outdec");
						break;
				}
			}
		}
		void Chr()
		{
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"CHR$"), 文法不正);
			List.MoveNext();
			Operation();
			AsmAdd(" lbsr _out1c");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"CHR$"), 文法不正);
			List.MoveNext();
		}
		void Spc()
		{
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"SPC$"), 文法不正);
			List.MoveNext();
			Operation();
			AsmAdd(" lbsr _outspc");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"SPC$"), 文法不正);
			List.MoveNext();
		}
		void Hex()
		{
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"HEX$"), 文法不正);
			List.MoveNext();
			Operation();
			AsmAdd(" lbsr _outhex");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"HEX$"), 文法不正);
			List.MoveNext();
		}
		void Hex2()
		{
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"HEX2$"), 文法不正);
			List.MoveNext();
			Operation();
			AsmAdd(" lbsr _outhex2");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"HEX2$"), 文法不正);
			List.MoveNext();
		}
		void Str()
		{
			if (!List.IsToken(Type.LParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"STR$"), 文法不正);
			List.MoveNext();
			Operation();
			// STR$ passes its value in X rather than D.
			AsmAdd(" tfr d,x");
			AsmAdd(" lbsr _outstr");
			if (!List.IsToken(Type.RParen))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError,"STR$"), 文法不正);
			List.MoveNext();
		}
		void If()
		{
			// Compiles IF cond [THEN] ... [ELSE ...] FI with two labels. IF c A ELSE B FI gives
			// lbeq E / A / lbra N / E: / B / N:. Each further ELSE toggles back, so sections
			// alternate between the true and false paths.
			int line = List.Current().Line;
			List.MoveNext();
			Operation();
			if (IsKeyword("THEN"))
				List.MoveNext();
			bool curif = true;
			bool elseif = false;
			string l_if_n = "_l" + labelno++.ToString("d6");
			string l_if_e = "_l" + labelno++.ToString("d6");
			AsmAdd(" lbeq " + l_if_e);
			while( !List.IsToken(Type.Null) && !List.IsToken(Type.Keyword, "FI") ) {
				if (IsKeyword("ELSE")) {
					if (!elseif)
					AsmAdd(" lbra " + (curif ? l_if_n : l_if_e));
					if (curif = !curif) {
						AsmAdd(l_if_n + " equ *");
						l_if_n = "_l" + labelno++.ToString("d6");
					} else {
						AsmAdd(l_if_e + " equ *");
						l_if_e = "_l" + labelno++.ToString("d6");
					}
					List.MoveNext();
					elseif = false;
				} else {
					// When the statement before an ELSE is RETURN or END, control cannot fall
					// through, so the skip jump is left out.
					if (List.IsToken(Type.Keyword, "RETURN") || List.IsToken(Type.Keyword, "END"))
						elseif = true;
					Statement();
				}
			}
			// A missing FI is reported at the IF's line and no closing label is emitted.
			if (List.IsToken(Type.Null)) {
				ErrAdd(line, 文法不正, ERROR, KCMsg.IfWithoutFi);
				return;
			} else
			AsmAdd((!curif ? l_if_n : l_if_e) + " equ *");
			List.MoveNext();
		}
		void Forv1()
		{
			// v1 FOR var = a TO b [STEP s] ... NEXT. The limit is evaluated once and kept on the U
			// stack, and STEP must be a nonzero constant. The loop repeats while var <= limit for
			// a positive step, or >= for a negative one.
			int step = 1;
			int line = List.Current().Line;
			string l_loop = "_l" + labelno++.ToString("d6");
			string l_skip = "_l" + labelno++.ToString("d6");
			List.MoveNext();
			if (List.IsToken(Type.Identifier))
				SetIdentifierType();
			if (!List.IsToken(Type.Variable) && !List.IsToken(Type.Argument))
				throw new KCException(string.Format(KCMsg.ForSyntaxError, List.Current().Text), 文法不正);
			if (List.NextToken().Type != Type.Equal)
				throw new KCException(string.Format(KCMsg.ForSyntaxError, List.NextToken().Text), 文法不正);
			Token var = List.Current();
			AssignVariable();
			if (!IsKeyword("TO"))
				throw new KCException(KCMsg.ForWithoutTo, 文法不正);
			List.MoveNext();
			Operation();
			AsmAdd(" pshu d");
			if (IsKeyword("STEP")) {
				List.MoveNext();
				step = Calc(List);
				if (step == 0)
					throw new KCException(string.Format(KCMsg.ForSyntaxError, "STEP=0"), 文法不正);
			}
			// D gets the variable before the jump to the test, which compares D with the limit.
			AsmAdd(" ldd " + GetVarCode(var));
			AsmAdd(" lbra " + l_skip);
			AsmAdd(l_loop + " equ *");
			while( !List.IsToken(Type.Null) && !IsKeyword("NEXT") ) {
				Statement();
			}
			if (List.IsToken(Type.Null)) {
				ErrAdd(line, 文法不正, ERROR, KCMsg.ForWithoutNext);
				return;
			}
			List.MoveNext();
			AsmAdd(" ldd " + GetVarCode(var));
			AsmAdd(" addd #$" + ((short)step).ToString("x4"));
			AsmAdd(" std " + GetVarCode(var));
			AsmAdd(l_skip + " equ *");
			// subd ,u leaves the limit on the stack for the next test; leau 2,u drops it when the
			// loop exits.
			AsmAdd(" subd ,u");
			if (step > 0)
				AsmAdd(" lble " + l_loop);
			else
				AsmAdd(" lbge " + l_loop);
			AsmAdd(" leau 2,u");
		}
		void Forv2()
		{
			// v2 FOR re-evaluates the limit on every test. Its tokens are first parsed silently to
			// skip them, and their position is saved in p. CONTINUE targets the increment and
			// BREAK the exit.
			int step = 1;
			int line = List.Current().Line;
			string l_loop = "_l" + labelno++.ToString("d6");
			string l_skip = "_l" + labelno++.ToString("d6");
			string l_skip2 = "_l" + labelno++.ToString("d6");
			string l_exit = "_l" + labelno++.ToString("d6");
			loopstack.Push(new Loop(l_skip, l_exit));
			List.MoveNext();
			if (!List.IsToken(Type.Variable) && !List.IsToken(Type.Local) && !List.IsToken(Type.Parameter) && !List.IsToken(Type.Argument))
				throw new KCException(string.Format(KCMsg.ForSyntaxError, List.Current().Text), 文法不正);
			if (List.NextToken().Type != Type.Equal)
				throw new KCException(string.Format(KCMsg.ForSyntaxError, List.NextToken().Text), 文法不正);
			Token var = List.Current();
			AssignVariable();
			if (!List.IsToken(Type.Keyword, "TO"))
				throw new KCException(KCMsg.ForWithoutTo, 文法不正);
			List.MoveNext();
			int p = List.Pos;
			asmout = false;
			Operation();
			asmout = true;
			if (List.IsToken(Type.Keyword, "STEP")) {
				List.MoveNext();
				step = Calc(List);
				if (step == 0)
					throw new KCException(string.Format(KCMsg.ForSyntaxError, "STEP=0"), 文法不正);
			}
			AsmAdd(" ldd " + GetVarCode(var));
			AsmAdd(" lbra " + l_skip2);
			AsmAdd(l_loop + " equ *");
			while( !List.IsToken(Type.Null) && !List.IsToken(Type.Keyword, "NEXT") ) {
				Statement();
			}
			loopstack.Pop();
			if (List.IsToken(Type.Null)) {
				ErrAdd(line, 文法不正, ERROR, KCMsg.ForWithoutNext);
				return;
			}
			AsmAdd(l_skip + " equ *");
			AsmAdd(" ldd " + GetVarCode(var));
			AsmAdd(" addd #$" + ((short)step).ToString("x4"));
			AsmAdd(" std " + GetVarCode(var));
			AsmAdd(l_skip2 + " equ *");
			int i = List.MoveNext();
			// Jumps back to the limit tokens to emit their code at the test, then returns past
			// NEXT.
			List.Pos = p;
			Operation();
			AsmAdd(" pshu d");
			AsmAdd(" ldd " + GetVarCode(var));
			// With the limit pushed and the variable in D, subd ,u++ computes var - limit and pops
			// the limit. FOR I=1 TO 3 loops while the difference is <= 0.
			AsmAdd(" subd ,u++");
			if (step > 0)
				AsmAdd(" lble " + l_loop);
			else
				AsmAdd(" lbge " + l_loop);
			AsmAdd(l_exit + " equ *");
			List.Pos = i;
		}
		void While()
		{
			int line = List.Current().Line;
			List.MoveNext();
			// The condition is tested at the top; CONTINUE jumps back to the test and BREAK jumps
			// past the loop.
			string l_while = "_l" + labelno++.ToString("d6");
			string l_wend = "_l" + labelno++.ToString("d6");
			loopstack.Push(new Loop(l_while, l_wend));
			AsmAdd(l_while + " equ *");
			Operation();
			AsmAdd(" lbeq " + l_wend);
			while( !List.IsToken(Type.Null) && !IsKeyword("WEND")) {
				Statement();
			}
			loopstack.Pop();
			if (List.IsToken(Type.Null)) {
				ErrAdd(line, 文法不正, ERROR, KCMsg.WhileWithoutWend);
				return;
			} else
			List.MoveNext();
			AsmAdd(" lbra " + l_while);
			AsmAdd(l_wend + " equ *");
		}
		void Repeat()
		{
			int line = List.Current().Line;
			List.MoveNext();
			// The body runs first. lbeq jumps back while the condition is 0, so UNTIL ends the
			// loop once it becomes true. CONTINUE jumps to the test.
			string l_repeat = "_l" + labelno++.ToString("d6");
			string l_until = "_l" + labelno++.ToString("d6");
			string l_exit = "_l" + labelno++.ToString("d6");
			loopstack.Push(new Loop(l_until, l_exit));
			AsmAdd(l_repeat + " equ *");
			while( !List.IsToken(Type.Null) && !IsKeyword("UNTIL")) {
				Statement();
			}
			loopstack.Pop();
			if (List.IsToken(Type.Null)) {
				ErrAdd(line, 文法不正, ERROR, KCMsg.RepeatWithoutUntil);
				return;
			} else
			List.MoveNext();
			AsmAdd(l_until + " equ *");
			Operation();
			AsmAdd(" lbeq " + l_repeat);
			AsmAdd(l_exit + " equ *");
		}
		void Switch()
		{
			int line = List.Current().Line;
			// The selector is pushed on U. The first pass emits a compare and lbeq for each CASE,
			// or an lbra for DEFAULT, and records where each body starts, skipping nested
			// SWITCHes. The second pass compiles the bodies in order, so a body without BREAK
			// falls into the next.
			int p = 0;
			List.MoveNext();
			string c = "";
			// CONTINUE inside a SWITCH must reach the enclosing loop, so its label is copied into
			// this entry.
			if (loopstack.Count > 0)
				c = loopstack.Peek().Continue;
			string l_exit = "_l" + labelno++.ToString("d6");
			string l_default = "";
			string[] l_case = new string[0];
			int[] pos = new int[0];
			loopstack.Push(new Loop(c, l_exit) { Switch = true });
			Operation();
			AsmAdd(" pshu d");
			// The selector expression must end its statement; the first CASE starts after it.
			NextStatement();
			while( !List.IsToken(Type.Null) && !List.IsToken(Type.Keyword, "SWEND")) {
				if (!List.IsToken(Type.Keyword, "CASE") && !List.IsToken(Type.Keyword, "DEFAULT"))
					throw new KCException(string.Format(KCMsg.SwitchSyntaxError, List.Current().Text), 文法不正);
				if (List.IsToken(Type.Keyword, "CASE")) {
					if (!l_default.Equals(""))
						throw new KCException(string.Format(KCMsg.CaseAfterDefault, List.Current().Text), 文法不正);
					Array.Resize(ref l_case, l_case.Length + 1);
					l_case[l_case.Length-1] = "_l" + labelno++.ToString("d6");
					List.MoveNext();
					int cond = Calc(List);
					// CASE values must be constants. const - selector is zero when they match.
					AsmAdd(" ldd #$" + ((short)cond).ToString("x4"));
					AsmAdd(" subd ,u");
					AsmAdd(" lbeq " + l_case[l_case.Length-1]);
					Array.Resize(ref pos, pos.Length+1);
					pos[pos.Length-1] = List.Pos;
				}
				if (List.IsToken(Type.Keyword, "DEFAULT")) {
					if (!l_default.Equals(""))
						throw new KCException(string.Format(KCMsg.MultiplyDefault, List.Current().Text), 文法不正);
					l_default = "_l" + labelno++.ToString("d6");
					AsmAdd(" lbra " + l_default);
					// Remembers the position after DEFAULT, where its body starts.
					p = List.Pos = List.Pos + 1;
				}
				int nest = 0;	/* 入れ子のSWITCHのCASEは読み飛ばす */
				while (!List.IsToken(Type.Null) && (nest > 0 || !List.IsToken(Type.Keyword, "CASE")
				       && !List.IsToken(Type.Keyword, "DEFAULT") && !List.IsToken(Type.Keyword, "SWEND"))) {
					if (List.IsToken(Type.Keyword, "SWITCH"))
						nest++;
					else if (List.IsToken(Type.Keyword, "SWEND"))
						nest--;
					List.MoveNext();
				}
			}
			// Without DEFAULT, a selector matching no case jumps straight to the exit.
			if (l_default.Equals(""))
				AsmAdd(" lbra " + l_exit);
			if (List.IsToken(Type.Null)) {
				loopstack.Pop();
				ErrAdd(line, 文法不正, ERROR, KCMsg.SwitchWithoutSwend);
				return;
			} else
			List.MoveNext();
			for (int ln = 0; ln < pos.Length; ln++) {
				List.Pos = pos[ln];
				AsmAdd(l_case[ln] + " equ *");
				// Each replayed body stops at the next CASE, DEFAULT or SWEND.
				while (!List.IsToken(Type.Null) && !List.IsToken(Type.Keyword, "CASE")
				       && !List.IsToken(Type.Keyword, "DEFAULT") && !List.IsToken(Type.Keyword, "SWEND"))
					Statement();
			}
			if (!l_default.Equals("")) {
				List.Pos = p;
				AsmAdd(l_default + " equ *");
				while (!List.IsToken(Type.Null) && !List.IsToken(Type.Keyword, "SWEND"))
					Statement();
			}
			AsmAdd(l_exit + " equ *");
			// Drops the selector after the exit label, so BREAK and the normal path both pop it.
			AsmAdd(" leau 2,u");
			loopstack.Pop();
			List.MoveNext();
		}
		
		/* POKE命令 */
		void Poke(bool dpoke)
		{
			// A constant address uses extended addressing. Otherwise the address stays on U and
			// the store pops it through [,u++]. POKE stores B (the low byte); DPOKE stores D.
			string t = "";
			List.MoveNext();
			if (IsConst()) {
				int n = Calc(List);
				t = "$" + ((short)n).ToString("x4");
			} else {
				Expression();
				t = "[,u++]";
			}
			if (!List.IsToken(Type.Comma))
				throw new KCException(string.Format(KCMsg.PokeSyntaxError,List.Current().Text), 文法不正);
			List.MoveNext();
			Operation();
			if (!dpoke) {
				AsmAdd(" stb " + t);
			} else {
				AsmAdd(" std " + t);
			}
		}
		
		/* CPOKE命令（旧バージョン）*/
		void CPokev1()
		{
			// CPOKE var, v1, v2#, ...: Y is loaded from the pointer variable. Each value is stored
			// as a byte, or as a word when followed by '#', and Y is written back so the variable
			// ends past the written data.
			List.MoveNext();
			if (List.IsToken(Type.Identifier))
				SetIdentifierType();
			if (!List.IsToken(Type.Variable) && !List.IsToken(Type.Argument))
				throw new KCException(string.Format(KCMsg.PokeSyntaxError, List.Current().Text), 文法不正);
			string t = " ldy " + GetVarCode(List.Current());
			List.MoveNext();
			if (!List.IsToken(Type.Comma))
				throw new KCException(string.Format(KCMsg.PokeSyntaxError,List.Current().Text), 文法不正);
			AsmAdd(t);
			List.MoveNext();
			while( !List.IsToken(Type.Null) && !(List.IsToken(Type.Eol) || List.IsToken(Type.SemiColon)) ) {
				Operation();
				if (List.IsToken(Type.Sharp)) {
		   			AsmAdd(" std ,y++");
					List.MoveNext();
				} else
					AsmAdd(" stb ,y+");
				if (List.IsToken(Type.Comma))
					List.MoveNext();
				else if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon))
		   			throw new KCException(string.Format(KCMsg.PokeSyntaxError, List.Current().Text), 文法不正);
 			}
			AsmAdd(t.Replace("ldy","sty"));
		}
		
		/* CPOKE命令 */
		void CPokev2()
		{
			// The v2 form also accepts any address expression. In that case Y is not saved back,
			// because there is no variable to update.
			string l = "";
			bool addr = true;
			List.MoveNext();
			// A variable directly followed by a comma is taken as the pointer to read and update.
			if ((List.IsToken(Type.Variable) || List.IsToken(Type.Local)
			    || List.IsToken(Type.Parameter) || List.IsToken(Type.Argument))
			    && List.NextToken().Type == Type.Comma)
			{
				l = " ldy " + GetVarCode(List.Current());
				List.MoveNext();
				List.MoveNext();
			} else {
				addr = false;
				if (IsConst()) {
					int i = Calc(List);
					l = " ldy #$" + ((short)i).ToString("x4");
				} else {
					Expression();
					l = " ldy ,u++";
				}
				if (!List.IsToken(Type.Comma))
					throw new KCException(string.Format(KCMsg.PokeSyntaxError, List.Current().Text), 文法不正);
				List.MoveNext();
			}
			AsmAdd(l);
			while( !List.IsToken(Type.Null) && !(List.IsToken(Type.Eol) || List.IsToken(Type.SemiColon)) ) {
				Operation();
				if (List.IsToken(Type.Sharp)) {
		   			AsmAdd(" std ,y++");
					List.MoveNext();
				} else
					AsmAdd(" stb ,y+");
				if (List.IsToken(Type.Comma))
					List.MoveNext();
				else if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon))
		   			throw new KCException(string.Format(KCMsg.PokeSyntaxError, List.Current().Text), 文法不正);
 			}
			if (addr)
				AsmAdd(l.Replace("ldy","sty"));
		}
		
		/* CODE命令 */
		void Code()
		{
			// Emits raw bytes. Each constant is masked to a byte, or written as two bytes high
			// first when followed by '#': CODE $12, $3456# gives fcb $12,$34,$56. An empty list or
			// trailing comma is an error.
			string l = " fcb ";
			List.MoveNext();
			while( !List.IsToken(Type.Null) && !(List.IsToken(Type.Eol) || List.IsToken(Type.SemiColon)) ) {
				int n = Calc(List);
				if (List.IsToken(Type.Sharp)) {
					l += string.Format("${0},${1}",((n >> 8) & 255).ToString("x2"), (n & 255).ToString("x2"));
					List.MoveNext();
				} else
					l += "$" + (n & 255).ToString("x2");
				if (List.IsToken(Type.Comma)) {
		   			l += ",";
					List.MoveNext();
				} else if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon))
		   			throw new KCException(string.Format(KCMsg.CodeSyntaxError, List.Current().Text), 文法不正);
			}
			if (l.Equals(" fcb ") || l.EndsWith(","))
				throw new KCException(string.Format(KCMsg.CodeSyntaxError, "コード不正"), 文法不正);
			AsmAdd(l);
		}
		
		/* 関数呼び出し */
		void CallFunction()
		{
			// Arguments end up on S with the first argument nearest the top. All but the last are
			// evaluated onto U, the last is pushed to S directly, and then the U words are moved
			// across. For f[a,b,c]: c is pushed first, then b, then a.
			if (List.IsToken(Type.Array))
				throw new KCException(string.Format(KCMsg.ArrayFunction, List.Current().Text), 文法不正);
			Token t = List.Current();
			List.MoveNext();
			List.MoveNext();
			
			int params_num = CountParams();
			if (params_num > 0) {	/* 実引数あり */
				for (int i = 0; i < params_num; i++) {
					if (i == params_num-1) {
						/* 最後の引数 */
						if (List.IsToken(Type.String)) {
							string label;
							if (!StrTable.TryGetValue(List.Current().Text, out label)) {
								label = "_l" + labelno++.ToString("d6");
								StrTable.Add(List.Current().Text, label);
							}
							AsmAdd(string.Format(" leax {0},pcr", label));
							AsmAdd(" pshs x");
							List.MoveNext();
						} else if (IsConst()) {
							int n = Calc(List);
							AsmAdd(" ldd #$" + ((short)n).ToString("x4"));
							AsmAdd(" pshs d");
						} else {
							Expression();
							AsmAdd(" pulu d");
							AsmAdd(" pshs d");
						}
					} else {
						/* 最後以外 */
						if (List.IsToken(Type.String)) {
							string label;
							if (!StrTable.TryGetValue(List.Current().Text, out label)) {
								label = "_l" + labelno++.ToString("d6");
								StrTable.Add(List.Current().Text, label);
							}
							AsmAdd(string.Format(" leax {0},pcr", label));
							AsmAdd(" pshu x");
							List.MoveNext();
						} else if (IsConst()) {
							int n = Calc(List);
							AsmAdd(" ldd #$" + ((short)n).ToString("x4"));
							AsmAdd(" pshu d");
						} else {
							Expression();
						}
		   				if (!List.IsToken(Type.Comma))
							throw new KCException(string.Format(
								KCMsg.FunctionSyntaxError, List.Current().Text), 文法不正);
						List.MoveNext();
					}
				}
				// Popping from U returns the later arguments first, so this move reverses their
				// order onto S.
				for (int i = 0; i < params_num-1; i++) {
					AsmAdd(" pulu d");
					AsmAdd(" pshs d");
				}
			}
			
			if (!List.IsToken(Type.RBracket))
				throw new KCException(string.Format(KCMsg.FunctionSyntaxError, List.Current().Text), 文法不正);
			List.MoveNext();
			
			switch (t.Type) {
				case Type.Variable:
					AsmAdd(" ldx " + GetVarCode(t));
					AsmAdd(" jsr ,x");
					break;
				case Type.Local:
					// The pushed arguments shift S, so stack-relative operands add params_num*2.
					AsmAdd(" ldx " + string.Format("{0},s",VariableTable[location + "." + t.Text]*2 + params_num*2));
					AsmAdd(" jsr ,x");
					break;
				case Type.Parameter:
					AsmAdd(" ldx " + string.Format("{0},s",VariableTable[location + "%" + t.Text]*2
						+ FunctionTable[location]*2 + 2 + params_num*2));
					AsmAdd(" jsr ,x");
					break;
				case Type.Argument:
					AsmAdd(" ldx " + string.Format("{0},s",int.Parse(t.Text.Substring(1))*2
						+ params_num*2));
					AsmAdd(" jsr ,x");
					break;
				case Type.Function:
				case Type.Label:
					AsmAdd(" lbsr " + GetLabelName(t.Text));
					break;
				case Type.Constant:
					AsmAdd(" jsr " + GetLabelName(t.Text));
					break;
			}
			/* スタック領域開放 */
			if (params_num > 0)
				AsmAdd(string.Format(" leas {0},s",params_num*2));
		}
		
		int CountParams()
		{
			// Counts the top-level commas up to the matching ']'. Nested brackets are ignored, and
			// an IIF's parenthesised group is skipped so its commas are not counted. f[a, g[b,c],
			// d] gives 3; only an empty [] gives 0.
			int num = 0;
			int pos = List.Pos;
			int brlevel = 0;
			if (List[pos].Type == Type.RBracket)
				return 0;
			do {
				Token t = List[pos++];
				if (t.Type == Type.LBracket) {
					brlevel++;
				} else if (t.Type == Type.RBracket && brlevel > 0) {
					brlevel--;
				} else if (t.Type == Type.Keyword && t.Text.ToUpper().Equals("IIF")) {
					int plevel = 0;
					do {
						if (List[pos].Type == Type.LParen)
							plevel++;
						else if (List[pos].Type == Type.RParen)
							plevel--;
						if (++pos >= List.Count())
							break;
					} while (plevel > 0);
				} else if ((brlevel == 0 && t.Type == Type.RBracket) || t.Type == Type.Eol || t.Type == Type.SemiColon)
					break;
                else if (t.Type == Type.Comma && brlevel == 0)
					num++;
            } while (pos < List.Count());
			return num+1;
		}
		
		/* 変数のポストフィックス */
		void PostAutoIncDecCode(Token op, Token var)
		{
			// Postfix form: the updated value is stored, then D is adjusted back so the expression
			// yields the old value. With A=5, A++ stores 6 and leaves 5.
			if (var.Type == Type.Array)
				throw new KCException(string.Format(KCMsg.ArrayAddress, var.Text), 変数不正);
			switch (op.Text) {
				case "++":
					AsmAdd(" ldd " + GetVarCode(var));
					AsmAdd(" addd #1");
					AsmAdd(" std " + GetVarCode(var));
					AsmAdd(" subd #1");
					break;
				case "--":
					AsmAdd(" ldd " + GetVarCode(var));
					AsmAdd(" subd #1");
					AsmAdd(" std " + GetVarCode(var));
					AsmAdd(" addd #1");
					break;
			}
		}
		
		/* 変数のプリフィックス */
		void PreAutoIncDecCode(Token op, Token var)
		{
			// Prefix form: D keeps the updated value.
			if (var.Type == Type.Array)
				throw new KCException(string.Format(KCMsg.ArrayAddress, var.Text), 変数不正);
			switch (op.Text) {
				case "++":
					AsmAdd(" ldd " + GetVarCode(var));
					AsmAdd(" addd #1");
					AsmAdd(" std " + GetVarCode(var));
					break;
				case "--":
					AsmAdd(" ldd " + GetVarCode(var));
					AsmAdd(" subd #1");
					AsmAdd(" std " + GetVarCode(var));
					break;
			}
		}
		
		/* 配列変数のポストフィックス */
		void PostAutoIncDecCode(Token op, Token var, int array)
		{
			// D holds the element's byte offset. Word elements are addressed through leax d,x;
			// byte elements are changed in memory by inc or dec on d,x, reloaded, and adjusted in
			// the register to give the old value.
			switch (op.Text) {
				case "++":
					if (array == 2) {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" leax d,x");
						AsmAdd(" ldd ,x");
						AsmAdd(" addd #1");
						AsmAdd(" std ,x");
						AsmAdd(" subd #1");
					} else {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" inc d,x");
						AsmAdd(" ldb d,x");
						AsmAdd(" decb");
						AsmAdd(" clra");
						AsmAdd(" tstb");
					}
					break;
				case "--":
					if (array == 2) {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" leax d,x");
						AsmAdd(" ldd ,x");
						AsmAdd(" subd #1");
						AsmAdd(" std ,x");
						AsmAdd(" addd #1");
					} else {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" dec d,x");
						AsmAdd(" ldb d,x");
						AsmAdd(" incb");
						AsmAdd(" clra");
						AsmAdd(" tstb");
					}
					break;
			}
		}
		
		/* 配列変数のプリフィックス */
		void PreAutoIncDecCode(Token op, Token var, int array)
		{
			// Same as the postfix form, but the new value is left in D.
			switch (op.Text) {
				case "++":
					if (array == 2) {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" leax d,x");
						AsmAdd(" ldd ,x");
						AsmAdd(" addd #1");
						AsmAdd(" std ,x");
					} else {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" inc d,x");
						AsmAdd(" ldb d,x");
						AsmAdd(" clra");
						AsmAdd(" tstb");
					}
					break;
				case "--":
					if (array == 2) {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" leax d,x");
						AsmAdd(" ldd ,x");
						AsmAdd(" subd #1");
						AsmAdd(" std ,x");
					} else {
						AsmAdd(( (var.Type != Type.Array) ? " ldx " : " leax ") + GetVarCode(var));
						AsmAdd(" dec d,x");
						AsmAdd(" ldb d,x");
						AsmAdd(" clra");
						AsmAdd(" tstb");
					}
					break;
			}
		}
		
		/* 変数代入 */
		void AssignVariable() 
		{
			// Handles var = expr, var op= expr, var++ and array elements with a constant or
			// runtime index; IsArray has already consumed the element bracket.
			Token var = List.Current();
			int i = IsArray();
			
			if (i == 0) {
				if (var.Type == Type.Array)
					throw new KCException(string.Format(KCMsg.ArrayAddress, var.Text), 文法不正);
				if (List.IsToken(Type.AutoIncDec)) {
					PreAutoIncDecCode(List.Current(), var);
					List.MoveNext();
					if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon))
						throw new KCException(string.Format(KCMsg.VariabeAssignSyntaxError, List.Current().Text), 文法不正);
					return;
				}
				if (!List.IsToken(Type.Equal) && !List.IsToken(Type.CompoundAssign))
					throw new KCException(string.Format(KCMsg.VariabeAssignSyntaxError, var.Text), 文法不正);

				Token act = List.Current();
				List.MoveNext();
				Operation();
				if (act.Type == Type.CompoundAssign) {
					switch (act.Text) {
						// After Operation, D holds the right side. For -=, subtracting the
						// variable gives rhs - var, which the negation turns into var - rhs: A=10,
						// A-=3 gives 7.
						case "+=":
							if (!(var.Type == Type.Array)) {
								AsmAdd(" addd " + GetVarCode(var));
							} else {
								AsmAdd(" leax " + GetVarCode(var));
								AsmAdd(" addd d,x");
							}
							break;
						case "-=":
							if (!(var.Type == Type.Array)) {
								AsmAdd(" subd " + GetVarCode(var));
							} else {
								AsmAdd(" leax " + GetVarCode(var));
								AsmAdd(" subd d,x");
							}
							AsmAdd(" coma");
							AsmAdd(" comb");
							AsmAdd(" addd #1");
							break;
						case "*=":
							AsmAdd(" pshu d");
							if (!(var.Type == Type.Array)) {
								AsmAdd(" ldd " + GetVarCode(var));
							} else {
								AsmAdd(" leax " + GetVarCode(var));
								AsmAdd(" tfr d,x");
							}
							AsmAdd(" lbsr _muls");
							break;
						case "/=":
							// As in MulDiv, the left operand (the variable) goes on U and the
							// right stays in D before _divs.
							string n = (var.Type != Type.Array) ? " ldx " : " leax ";
							AsmAdd(n + GetVarCode(var));
							AsmAdd(" pshu x");
							AsmAdd(" lbsr _divs");
							break;
					}
				}
				AsmAdd(" std " + GetVarCode(var));
			} else {
				// A constant index is folded into the displacement: a word A(3) stores with std
				// $0006,x.
				bool isconst = IsConst();
				int val = 0;
				if (isconst)
					val = Calc(List)*i;
				else
					ArrayOperation(i);
				if (List.Current().Type != Type.RParen)
					throw new KCException(string.Format(KCMsg.VariabeAssignSyntaxError, var.Text), 文法不正);
				List.MoveNext();
				if (List.IsToken(Type.AutoIncDec)) {
					if (isconst)
						AsmAdd(" ldd #$" + ((short)val).ToString("x4"));
					PreAutoIncDecCode(List.Current(), var, i);
					List.MoveNext();
					if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon))
						throw new KCException(string.Format(KCMsg.VariabeAssignSyntaxError, List.Current().Text), 文法不正);
					return;
				}
				Token act = List.Current();
				List.MoveNext();
				if (act.Type != Type.Equal && act.Type != Type.CompoundAssign)
					throw new KCException(string.Format(KCMsg.VariabeAssignSyntaxError, var.Text), 文法不正);
				if (isconst) {
					Operation();
					AsmAdd(((var.Type != Type.Array) ? " ldx " : " leax ")+ GetVarCode(var));
					CompoundAssignCode(act, i, val);
					AsmAdd(((i==2)?" std $":" stb $") + ((short)val).ToString("x4") + ",x");
				} else {
					AsmAdd( ((var.Type != Type.Array) ? " ldx " : " leax ")+ GetVarCode(var));
					// With a runtime index, X points at the element. If the value is not constant,
					// X is saved on U, and the store pops it through [,u++].
					AsmAdd(" leax d,x");
					if (IsConst()) {
						Operation();
						CompoundAssignCode(act, i, 0);
						AsmAdd((i == 2) ? " std ,x" : " stb ,x");
					} else {
						AsmAdd(" pshu x");
						Operation();
						CompoundAssignCode(act, i);
						AsmAdd((i == 2) ? " std [,u++]" : " stb [,u++]");
					}
				}
			}
		}
		
		/* 配列変数の代入演算子 */
		void CompoundAssignCode(Token assign, int array, int idx)
		{
			// X holds the array base and idx the folded byte offset. A byte -= negates B with
			// comb/incb. A byte *= uses mul on two 8-bit values. For /=, the element is moved to U
			// and the right side back into D, with X saved on S around _divs.
			string s = " ${0},x";
			switch (assign.Text) {
				case "+=":
					if (array == 2)
						AsmAdd(" addd" + string.Format(s,((short)idx).ToString("x4")));
					else
						AsmAdd(" addb" + string.Format(s,((short)idx).ToString("x4")));
					break;
				case "-=":
					if (array == 2) {
						AsmAdd(" subd" + string.Format(s,((short)idx).ToString("x4")));
						AsmAdd(" coma");
						AsmAdd(" comb");
						AsmAdd(" addd #1");
					} else {
						AsmAdd(" subb" + string.Format(s,((short)idx).ToString("x4")));
						AsmAdd(" comb");
						AsmAdd(" incb");
					}
					break;
				case "*=":
					if (array == 2) {
						AsmAdd(" pshu d");
						AsmAdd(" ldd" + string.Format(s,((short)idx).ToString("x4")));
						AsmAdd(" lbsr _muls");
					} else {
						AsmAdd(" lda" + string.Format(s,((short)idx).ToString("x4")));
						AsmAdd(" mul");
					}
					break;
				case "/=":
					if (array == 2) {
						AsmAdd(" pshs d");
						AsmAdd(" ldd" + string.Format(s,((short)idx).ToString("x4")));
						AsmAdd(" pshu d");
						AsmAdd(" puls d");
						AsmAdd(" pshs x");
						AsmAdd(" lbsr _divs");
						AsmAdd(" puls x");
					} else {
						AsmAdd(" pshs d");
						AsmAdd(" clra");
						AsmAdd(" ldb" + string.Format(s,((short)idx).ToString("x4")));
						AsmAdd(" pshu d");
						AsmAdd(" puls d");
						AsmAdd(" pshs x");
						AsmAdd(" lbsr _divs");
						AsmAdd(" puls x");
					}
					break;
			}			
		}
		
		/* 変数の代入演算子 */
		void CompoundAssignCode(Token assign, int array)
		{
			// The element address is on top of U, so it is reached through [,u]. For word *= it
			// becomes [2,u] after the extra push.
			switch (assign.Text) {
				case "+=":
					if (array == 2)
						AsmAdd(" addd [,u]");
					else
						AsmAdd(" addb [,u]");
					break;
				case "-=":
					if (array == 2) {
						AsmAdd(" subd [,u]");
						AsmAdd(" coma");
						AsmAdd(" comb");
						AsmAdd(" addd #1");
					} else {
						AsmAdd(" subb [,u]");
						AsmAdd(" comb");
						AsmAdd(" incb");
					}
					break;
				case "*=":
					if (array == 2) {
						AsmAdd(" pshu d");
						AsmAdd(" ldd [2,u]");
						AsmAdd(" lbsr _muls");
					} else {
						AsmAdd(" lda [,u]");
						AsmAdd(" mul");
					}
					break;
				case "/=":
					if (array == 2) {
						AsmAdd(" pshs d");
						AsmAdd(" ldd [,u]");
						AsmAdd(" pshu d");
						AsmAdd(" puls d");
						AsmAdd(" pshs x");
						AsmAdd(" lbsr _divs");
						AsmAdd(" puls x");
					} else {
						AsmAdd(" pshs d");
						AsmAdd(" clra");
						AsmAdd(" ldb [,u]");
						AsmAdd(" pshu d");
						AsmAdd(" puls d");
						AsmAdd(" pshs x");
						AsmAdd(" lbsr _divs");
						AsmAdd(" puls x");
					}
					break;
			}			
		}

		void End()
		{
			// When main took parameters, the data it used at $38 and $39 is cleared before
			// leaving.
			if (mainprm) {
				AsmAdd(" clr $38");
				AsmAdd(" clra");
				AsmAdd(" clrb");
				AsmAdd(" std $39");
			}
			// Reloads S from the slot saved by the prologue, then pulls every register including
			// PC, returning to whoever called the program.
			AsmAdd(" lds <$"+((short)(dp+254)).ToString("x4"));
			AsmAdd(" puls cc,a,b,dp,x,y,u,pc");
			// Steps past the END token.
			List.Pos++;
		}
		string SetString(string s)
		{
			string t = " fcb ";
			// Encodes the text as Shift-JIS or Windows-1252, following isKanji, and adds a 0
			// terminator: "AB" gives fcb $41,$42,0.
			foreach (byte b in Encoding.GetEncoding(isKanji?"shift-jis":"Windows-1252").GetBytes(s))
				t += "$" + b.ToString("x2") + ",";
			t += "0";
			return t;
		}
		void SetStringTable()
		{
			foreach (KeyValuePair<string, string> t in StrTable) {
				AsmAdd(t.Value + SetString(t.Key));
			}
		}
		void ConstDef()
		{
			foreach (KeyValuePair<string, int> c in ConstantTable) {
				// Constants become equates, so generated code such as jsr NAME can use them by
				// name.
				AsmAdd(string.Format("{0} equ ${1}",GetLabelName(c.Key),((short)c.Value).ToString("x4")),0);
			}
		}
		void SetArray()
		{
			foreach (KeyValuePair<string, int> v in ArrayTable) {
				// Only global arrays get a named equate relative to _work.
				if (!v.Key.Contains("."))
					AsmAdd(string.Format("{0} equ _work+{1}",v.Key,VariableTable[v.Key]),0);
			}
		}
		string GetLabelName(string label)
		{
			label = (ignoreCase ? label.ToUpper() : label);
			switch (label.ToUpper()) {
				// A, B and D are also 6809 register names, so such labels get a prefix to keep
				// them distinct in the assembly.
				case "A": case "B": case "D": return "_LABEL_" + label;
				default: return label;
			}
		}
		
		void Const2Arg()
		{
			string s = List.Current().Text.Substring(1);
			if (!ConstantTable.ContainsKey(s))
				throw new KCException(string.Format(KCMsg.LabelNotFound, List.Current().Text.Substring(1)), 式不正);
			// The token is changed in place, so later uses see an argument: with CONST N=2, %N
			// becomes %2.
			List.Current().Text = "%" + ConstantTable[s];
			List.Current().Type = Type.Argument;
		}
		
		int IsArray()
		{
			// Always moves past the name. Returns 2 after consuming '(' for word elements, 1 after
			// ':' for byte elements, and 0 otherwise, with the cursor on the token after the name.
			List.MoveNext();
			switch (List.Current().Type)
			{
				case Type.LParen: List.MoveNext(); return 2;
				case Type.Colon: List.MoveNext(); return 1;
				default: return 0;
			}
		}
		
		bool IsKeyword(string kwd, ref Tokens list)
		{
			// In v1 a keyword may be fused into an identifier, such as "TO10". The list is rebuilt
			// with the keyword as its own token and the rest lexed again, and ref lets the caller
			// see the new list at the same position.
			if (list.IsToken(Type.Keyword, kwd))
				return true;
			else if (list.IsToken(Type.Identifier) && !isv2 && list.Current().Text.ToUpper().StartsWith(kwd.ToUpper()))
			{
				Tokens tmp = new Tokens();
				Tokens l = LineAnalysis(list.Current().Text.Substring(kwd.Length), list.Current().Line);
				for (int i = 0; i < list.Count(); i++) {
					if (i == list.Pos) {
						tmp.Add(list.Current().Text.Substring(0,kwd.Length), Type.Keyword, list.Current().Line);
						tmp.Pos = list.Pos;
      					foreach (Token t in l) {
							if (t.Type != Type.Eol)
								tmp.Add(t);
						}
					} else
						tmp.Add(list[i]);
				}
				list = tmp;
				return true;
			}
			return false;
		}
		
		bool IsKeyword(string kwd)
		{
			return IsKeyword(kwd, ref List);
		}
		
		void NextStatement()
		{
			// Stops after the next Eol or ';'; at the last token it stops without moving further.
			while (List.Pos < List.Count()-1) {
				if (List.IsToken(Type.Eol) || List.IsToken(Type.SemiColon)) {
					List.MoveNext();
					break;
				}
				List.MoveNext();
			}
		}
		
		/* 変数のアセンブラ表記 */
		string GetVarCode(Token var, int offset)
		{
			// Globals give a direct-page address: dp $4c00 with offset 6 gives <$4c06. Locals and
			// parameters are S-relative like in Adr, and arrays are _work+offset relative to the
			// program counter. offset shifts the address, and a failed lookup leaves the result
			// empty.
			string result = "";
			try {
				switch (var.Type) {
					case Type.Variable:
						result = "<$" + ((short)(dp + VariableTable[var.Text]+offset)).ToString("x4");
						break;
					case Type.Local:
						result = string.Format("{0},s",VariableTable[location + "." + var.Text]*2+offset);
						break;
					case Type.Parameter:
						result = string.Format("{0},s",VariableTable[location + "%" + var.Text]*2
						                       + FunctionTable[location]*2 + 2 + offset);
						break;
					case Type.Argument:
						result = string.Format("{0},s",int.Parse(var.Text.Substring(1))*2+offset);
						break;
					case Type.Array:
						string table = (VariableTable.ContainsKey(location+"."+var.Text)) ?
							location+"."+var.Text : var.Text;
						result = string.Format("_work+{0},pcr",VariableTable[table]+offset);
						break;
				}
			} catch {}
			return result;
		}
		string GetVarCode(Token var)
		{
			return GetVarCode(var,0);
		}
		void AsmAdd(string text)
		{
			// Nothing is written while asmout is off; IsConst, Forv2 and Iif rely on this to parse
			// tokens silently.
			if (asmout) {
				// Each line is tagged with the current token's Text index, or the last token's
				// index once past the end.
				int line = (List.Count() > 0) ? (List.Pos >= List.Count() ? List[List.Count()-1].Line : List.Current().Line) : 0;
				AsmAdd(text, line);
			}
		}
		void AsmAdd(string text, int line)
		{
			if (asmout) {
				Array.Resize(ref AsmText, AsmText.Length+1);
				AsmText[AsmText.Length-1] = text + " " + ASMMSG + line.ToString("d6");
			}
		}
		int SetTables()
		{
			// Functions and labels are typed first so that variable and constant declarations can
			// be checked against them.
			SetFunction();
			SetVariable();
			return GetErrStatus();
		}
		
		/* ラベル定数定義 */
		void SetFunction()
		{
			// Types FUNCTION names as Function and statement-leading "NAME;" as Label, recording
			// each label's owning function. _work and _end are reserved so user labels with those
			// names are reported as duplicates.
			LabelTable.Clear();
			FunctionTable.Clear();
			LabelTable.Add("_work", "~");
			LabelTable.Add("_end", "~");
			location = "";
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				if (List.IsToken(Type.Character)) { 
			    	// Warns when a character literal is longer than 1 character (v1) or 2 (v2).
			    	if (List.Current().Text.Length > (!isv2?1:2))
			    		ErrAdd(List.Current().Line, 文法不正, WARNING, string.Format(KCMsg.CharacterLiteralWrongLength, List.Current().Text));
				}
				if (List.IsToken(Type.Keyword, "FUNCTION")) {
					List.MoveNext();
					if (!List.IsToken(Type.Identifier))
						ErrAdd(List.Current().Line, 文法不正, ERROR, string.Format(KCMsg.FunctionSyntaxError, List.Current().Text));
					List.Current().Type = Type.Function;
					if (CheckIdentifier(List.Current()))
						FunctionTable.Add(List.Current().Text, 0);
					location = List.Current().Text;
				}
				if (List.IsToken(Type.Identifier)
				    && List.NextToken().Type == Type.SemiColon
				    && (List.PrevToken().Type == Type.Null || List.PrevToken().Type == Type.Eol
				        || List.PrevToken().Type == Type.SemiColon)) {
					List.Current().Type = Type.Label;
					if (CheckIdentifier(List.Current()))
						LabelTable.Add(List.Current().Text, location);
				}
				if (List.IsToken(Type.Keyword, "END FUNCTION"))
					location = "";
				List.Pos++;
			}
		}
		
		/* 変数定義 */
		void SetVariable()
		{
			// v1 stops after clearing the tables, and names are resolved as they are met. v2
			// declares constants, DIM variables and parameters in one pass, stores each function's
			// local count at END FUNCTION, and types every other identifier.
			ConstantTable.Clear();
			VariableTable.Clear();
			ArrayTable.Clear();
			location = "";
			globalno = 0;
			localno = 0;
			parameterno = 0;
			arraypos = 0;
			if (!isv2)
				return;
			List.Pos = 0;
			while (List.Pos < List.Count()) {
				/* 定数（大域） */
				if (List.IsToken(Type.Keyword,"CONST") || List.IsToken(Type.Keyword,"DEF"))
					DeclareConstant();
				/* 変数（大域、配列） */
				if (List.IsToken(Type.Keyword,"DIM"))
					DeclareVariable();
				if (List.IsToken(Type.Keyword,"FUNCTION")) {
					List.MoveNext();
					location = List.Current().Text;
					localno = 0;
					parameterno = 0;
					/* 関数の仮引数 */
					if (List.IsToken(Type.Function) && HasParameter())
						DeclareParameter();
				}
				if (List.IsToken(Type.Keyword,"END FUNCTION")) {
					if (FunctionTable.ContainsKey(location))	/* ローカル変数領域確保 */
						FunctionTable[location] = localno;
					location = "";
				}
				if (List.Current().Type == Type.Identifier)
					SetIdentifierType();
				List.Pos++;
			}
		}
		/* 関数の仮引数あり */
		bool HasParameter()
		{
			List.MoveNext();
			// Called with the cursor on the function name; it advances one token. A non-empty ()
			// or [] means parameters, and the cursor is left on the bracket.
			if ((!List.IsToken(Type.LParen) && !List.IsToken(Type.LBracket)) || (List.IsToken(Type.LParen) && List.NextToken().Type == Type.RParen)
			    || (List.IsToken(Type.LBracket) && List.NextToken().Type == Type.RBracket))
				return false;
			else
				return true;
		}
		
		/* 関数定義文における引数の変数名設定 */
		void DeclareParameter()
		{
			// Each parameter is typed Parameter and numbered in order under "function%name", which
			// GetVarCode turns into a stack offset.
			Token bracket = List.Current();
			if ((bracket.Type == Type.LParen && List.NextToken().Type == Type.RParen)
				|| (bracket.Type == Type.LBracket && List.NextToken().Type == Type.RBracket))
				return;
			while (!List.IsToken(Type.Eol) && !List.IsToken(Type.RParen) && !List.IsToken(Type.RBracket)) {
		       	try {
					List.MoveNext();
					if (!List.IsToken(Type.Identifier))
						throw new KCException(string.Format(KCMsg.WrongDeclareVariable, List.Current().Text),変数不正);
					List.Current().Type = Type.Parameter;
					if (CheckIdentifier(List.Current()))
						VariableTable.Add(location + "%" + List.Current().Text, parameterno++);
					if (List.NextToken().Type != Type.Comma &&
					    ((bracket.Type == Type.LParen && List.NextToken().Type != Type.RParen)
					    || (bracket.Type == Type.LBracket && List.NextToken().Type != Type.RBracket)))
						throw new KCException(string.Format(KCMsg.FunctionSyntaxError, List.NextToken().Text), 文法不正);
				} catch( KCException e ) {
					ErrAdd(List.Current().Line, e.Code, ERROR, e.Message);
				}
				while (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma)
				       && (bracket.Type == Type.LParen && !List.IsToken(Type.RParen)
				       || (bracket.Type == Type.LBracket && !List.IsToken(Type.RBracket))))
					List.MoveNext();
			}
		}
		
		/* 定数定義文における定数名設定 */
		void DeclareConstant()
		{
			// CONST A=1, B=A*2 works because each value is computed right away with Calc and added
			// before the next. An error is recorded and scanning resumes at the next comma.
			while( !List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon)) {
				try {
					Token var = List.NextToken();
					List.MoveNext();
					int s = List.Pos;
					if (var.Type != Type.Identifier)
						throw new KCException(string.Format(KCMsg.ConstSyntaxError, var.Text), ラベル不正);
					List.MoveNext();
					if (!List.IsToken(Type.Equal))
						throw new KCException(string.Format(KCMsg.ConstSyntaxError, List.Current().Text), 文法不正);
					List.MoveNext();
					int d = Calc(List);
					List[s].Type = Type.Constant;
					if (CheckIdentifier(var))
						ConstantTable.Add(var.Text, d);
					if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma))
						throw new KCException(string.Format(KCMsg.ConstSyntaxError, List.Current().Text), 文法不正);
				} catch( KCException e ) {
					ErrAdd(List.Current().Line, e.Code, ERROR, e.Message);
				}
				while (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma))
					List.MoveNext();
			}
		}

		/* 変数定義文における変数名設定 */
		void DeclareVariable()
		{
			// Globals get 2-byte slots (globalno*2) and locals get slot numbers. Arrays get a byte
			// offset in the _work area and a size in ArrayTable: DIM A(10),B(5) puts A at 0 (20
			// bytes) and B at 20, giving arraypos 30.
			bool global = location.Equals("");
			while( !List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon)) {
				try {
					List.MoveNext();
					if (!List.IsToken(Type.Identifier))
						throw new KCException(string.Format(KCMsg.WrongDeclareVariable, List.Current().Text), 変数不正);
					if (List.NextToken().Type != Type.Colon && List.NextToken().Type != Type.LParen) {
						List.Current().Type = global ? Type.Variable : Type.Local;
						if (CheckIdentifier(List.Current())) {
							VariableTable.Add(global ? List.Current().Text : location + "." + List.Current().Text, 
							                  global ? globalno++ * 2 : localno++);
						}
						// 128 globals fill the 256 bytes addressable through the direct page.
						if (globalno >= 128)
							ErrAdd(List.Current().Line, 変数不正, ERROR, string.Format(KCMsg.TooMuchVariables, List.Current().Text));
						List.MoveNext();
						/* 変数初期化 */
						if (List.IsToken(Type.Equal)) {
							List.MoveNext();
							// The initialiser is parsed silently only to skip it; InitVariable
							// emits it later, and Parse turns asmout back on before emitting.
							asmout = false;
							Expression();
						}
					} else {	/* 配列 */
						List.Current().Type = Type.Array;
						Token var = List.Current();
						int arrayno = IsArray();
						int arraysize = Calc(List);
						if (CheckIdentifier(var)) {
							VariableTable.Add(global ? var.Text : location + "." + var.Text, arraypos);
							ArrayTable.Add(global ? var.Text : location + "." + var.Text, arraysize*arrayno);
							arraypos += arraysize*arrayno;
						}
						if (!List.IsToken(Type.RParen))
							throw new KCException(string.Format(KCMsg.WrongDeclareVariable, List.Current().Text), 文法不正);
						List.MoveNext();
						if (List.IsToken(Type.Equal))
							throw new KCException(string.Format(KCMsg.ArrayInit, var.Text), 変数不正);
						if (!List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma))
							throw new KCException(string.Format(KCMsg.WrongDeclareVariable, List.Current().Text), 文法不正);
					}
				} catch (KCException e) {
					ErrAdd(List.Current().Line, e.Code, ERROR, e.Message);
				}
				while( !List.IsToken(Type.Eol) && !List.IsToken(Type.SemiColon) && !List.IsToken(Type.Comma))
					List.MoveNext();
			}
		}

		/// <summary>
		/// Returns false, after recording an error, when the name clashes. Functions, constants and
		/// labels must not clash with globals or with each other. Globals are checked against those
		/// and against other globals. Locals and parameters are checked only within their own
		/// function, so they may shadow globals.
		/// </summary>
		bool CheckIdentifier(Token token)
		{
			if (token.Type == Type.Function || token.Type == Type.Constant || token.Type == Type.Label) {
				if (VariableTable.ContainsKey(token.Text)) {
					ErrAdd(token.Line, 変数重複定義, ERROR, string.Format(KCMsg.SameNameVariableExists, token.Text));
					return false;
				}
				if (LabelTable.ContainsKey(token.Text)
				    || ConstantTable.ContainsKey(token.Text)
				    || FunctionTable.ContainsKey(token.Text))
				{
					ErrAdd(token.Line, ラベル重複定義, ERROR, string.Format(KCMsg.MultiplyDefinedLabel, token.Text));
					return false;
				}
			} else if (token.Type == Type.Variable || (token.Type == Type.Array && location.Equals(""))) {
				if (LabelTable.ContainsKey(token.Text)
				    || ConstantTable.ContainsKey(token.Text)
				    || FunctionTable.ContainsKey(token.Text))
				{
					ErrAdd(token.Line, ラベル重複定義, ERROR, string.Format(KCMsg.MultiplyDefinedLabel, token.Text));
					return false;
				}
				if (VariableTable.ContainsKey(token.Text)) {
					ErrAdd(token.Line, 変数重複定義, ERROR, string.Format(KCMsg.SameNameVariableExists, token.Text));
					return false;
				}
			} else {
				if (VariableTable.ContainsKey(location + "." + token.Text)
				    || VariableTable.ContainsKey(location + "%" + token.Text))
				{
					ErrAdd(token.Line, 変数重複定義, ERROR, string.Format(KCMsg.SameNameVariableExists, token.Text));
					return false;
				}
			}
			return true;
		}
			
		void SetIdentifierType()
		{
			// Resolution order: local (array or scalar), parameter, constant, label, function,
			// then global. An unknown name followed by '[' is taken as a label; any other unknown
			// name becomes a new global, with a warning in v2.
			if (VariableTable.ContainsKey(location + "." + List.Current().Text)) {
				if (!ArrayTable.ContainsKey(location + "." + List.Current().Text))
					List.Current().Type = Type.Local;
				else
					List.Current().Type = Type.Array;
			} else if (VariableTable.ContainsKey(location + "%" + List.Current().Text)) {
				List.Current().Type = Type.Parameter;
			} else if (ConstantTable.ContainsKey(List.Current().Text)) {
				List.Current().Type = Type.Constant;
			} else if (LabelTable.ContainsKey(List.Current().Text)) {
				List.Current().Type = Type.Label;
			} else if (FunctionTable.ContainsKey(List.Current().Text)) {
				List.Current().Type = Type.Function;
			} else if (VariableTable.ContainsKey(List.Current().Text)) {
				if (!ArrayTable.ContainsKey(List.Current().Text))
					List.Current().Type = Type.Variable;
				else
					List.Current().Type = Type.Array;
			} else if (List.NextToken().Type == Type.LBracket) {
				List.Current().Type = Type.Label;
			} else {
				if (isv2)
					ErrAdd(List.Current().Line, 変数不正, WARNING, string.Format(KCMsg.UndeclaredVariable, List.Current().Text));
				VariableTable.Add(List.Current().Text, globalno++ * 2);
				List.Current().Type = Type.Variable;
				if (globalno >= 128)
					ErrAdd(List.Current().Line, 変数不正, ERROR, string.Format(KCMsg.TooMuchVariables, List.Current().Text));
			}
		}

		int PreProcess(string[] ktext, string filename, int nest)
		{
	    	// Processes one file's lines. Each line is tokenised, macros are expanded, directives
	    	// update ifstack, and lines in active branches are appended to Text with their file
	    	// name and line number. #if blocks opened in this file must close here.
	    	string s = "";
	    	int lineno = 0;
			int ifdepth = ifstack.Count;
			if (nest > MAX_INCLUDE_NEST)
				throw new Exception(KCMsg.IncludeNestingOverflow);
	    	for (int i = 0; i < ktext.Length; i++) {
	    		lineno++;
	    		s += ktext[i].TrimEnd(new char[] {' ','\t'});
	    		Tokens stat = LineAnalysis(s, 0);
				/* マクロ展開 */
				try {
					// Expansion happens before the #if state is checked, so a faulty macro use is
					// reported even inside an inactive block.
					if (!stat.IsToken(Type.Define) && !stat.IsToken(Type.If, "#ifdef") && !stat.IsToken(Type.If, "#ifndef"))
						stat = Define(stat);
				} catch (KCException e) {
					TextAdd(s, filename, lineno);
					ErrAdd(Text.Length-1, e.Code, ERROR, e.Message);
					s = "";
					continue;
				}
				/* 条件コンパイル */
				if (stat.IsToken(Type.If, "#if")) {
					int cond = 0;
					IfCondition f = new IfCondition();
					stat.MoveNext();
					try {
						// isCond makes Calc treat unknown names as 0 and recognise keywords.
						isCond = true;
						cond = Calc(stat);
						isCond = false;
						if (!stat.IsToken(Type.Eol))
							throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, stat.Current().Text), 条件コンパイル不正);
					} catch (Exception e) {
						isCond = false;
						TextAdd(s, filename, lineno);
						ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, e.Message);
						cond = 0;
					}
					// A nested #if inside an inactive block stays off whatever its value. Elif
					// marks that a branch has been taken.
					if (ifstack.Count == 0 || ifstack.Peek().Status) {
						f.Status = (cond != 0);
						if (cond != 0)
							f.Elif = true;
					} else
						f.Status = false;
					ifstack.Push(f);
					s = "";
				} else if (stat.IsToken(Type.If, "#ifdef") || stat.IsToken(Type.If, "#ifndef")) {
					IfCondition f = new IfCondition();
					Token key = stat.Current();
					stat.MoveNext();
					Token id = stat.Current();
					if (id.Type != Type.Identifier) {
						TextAdd(s, filename, lineno);
						ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, string.Format(KCMsg.ConditionalIfSyntaxError, id.Text));
						s = "";
						continue;
					}
					if (stat.NextToken().Type != Type.Eol) {
						TextAdd(s, filename, lineno);
						ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, string.Format(KCMsg.ConditionalIfSyntaxError, stat.NextToken().Text));
						s = "";
						continue;
					}
					if (ifstack.Count == 0 || ifstack.Peek().Status) {
						if (key.Text.ToLower().Equals("#ifdef")) {
							f.Status = DefineTable.ContainsKey(id.Text);
							if (DefineTable.ContainsKey(id.Text))
								f.Elif = true;
						} else {
							f.Status = !DefineTable.ContainsKey(id.Text);
							if (!DefineTable.ContainsKey(id.Text))
								f.Elif = true;
						}
					} else
						f.Status = false;
					ifstack.Push(f);
					s = "";
				} else if (stat.IsToken(Type.If, "#elif")) {
					// An #elif with no open #if, or after #else, is an error.
					if (ifstack.Count == 0 || ifstack.Peek().Else) {
						TextAdd(s, filename, lineno);
						ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, KCMsg.ElifWithoutConditionalIf);
						s = "";
					} else {
						int cond = 0;
						stat.MoveNext();
						try {
							isCond = true;
							cond = Calc(stat);
							isCond = false;
							if (!stat.IsToken(Type.Eol))
								throw new KCException(string.Format(KCMsg.ExpressionSyntaxError, stat.Current().Text), 条件コンパイル不正);
						} catch (Exception e) {
							isCond = false;
							TextAdd(s, filename, lineno);
							ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, e.Message);
							cond = 0;
						}
						// At the outermost level there is no parent to check; in nested blocks the
						// parent's Status must also be on.
						if (ifstack.Count == 1) {
							if (!ifstack.Peek().Elif) {
								ifstack.Peek().Status = (cond != 0);
								if (cond != 0)
									ifstack.Peek().Elif = true;
							} else
								ifstack.Peek().Status = false;
						} else {
							IfCondition f = ifstack.Pop();
							if (!f.Elif && ifstack.Peek().Status) {
								f.Status = (cond != 0);
								if (cond != 0)
									f.Elif = true;
							} else
								f.Status = false;
							ifstack.Push(f);
						}
						s = "";
					}
				} else if (stat.IsToken(Type.If, "#else")) {
					if (ifstack.Count == 0 || ifstack.Peek().Else) {
						TextAdd(s, filename, lineno);
						ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, KCMsg.ElseWithoutConditionalIf);
						s = "";
					} else {
						if (ifstack.Count == 1) {
							// #else turns on only when no earlier branch was taken.
							ifstack.Peek().Status = !ifstack.Peek().Elif;
							ifstack.Peek().Else = true;
						} else {
							IfCondition f = ifstack.Pop();
							if (ifstack.Peek().Status) {
								f.Status = !f.Elif;
								f.Else = true;
							}
							ifstack.Push(f);
						}
						s = "";
					}
				} else if (stat.IsToken(Type.If, "#endif")) {
					if (ifstack.Count == 0) {
						TextAdd(s, filename, lineno);
						ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, KCMsg.EndWithoutConditionalIf);
						s = "";
					} else {
						// Closes the innermost block; a stray #endif is reported.
						ifstack.Pop();
						s = "";
					}
				} else {
					if (ifstack.Count == 0 || ifstack.Peek().Status) {
						/* マクロ定義 */
						if (stat.IsToken(Type.Define, "#define")) {
							string macro = "";
							stat.MoveNext();
							if (!stat.IsToken(Type.Identifier)) {
								TextAdd(s, filename, lineno);
								ErrAdd(Text.Length-1, 文法不正, ERROR, KCMsg.DefineSyntaxError);
								s = "";
								continue;
							}
							macro = stat.Current().Text;
							// Redefining a name replaces the old definition.
							DeleteDefine(macro);
							int param_no = 0;
							Table<string,int> param = new Table<string,int>();
							bool err = false;
							// The indexer does not skip blanks, so a parameter list must touch the
							// name: "#define F (x)" defines an object-like macro whose body starts
							// with "(x)".
							if (stat[++stat.Pos].Type == Type.LParen) {
								stat.MoveNext();
								while (stat.IsToken(Type.Identifier)) {
									if (param.ContainsKey(stat.Current().Text)) {
										TextAdd(s, filename, lineno);
										ErrAdd(Text.Length-1, 文法不正, ERROR, string.Format(KCMsg.MultiplyDefineParams, stat.Current().Text));
										err = true;
										break;
									} else {
										param.Add(stat.Current().Text, param_no);
										param_no++;
										stat.MoveNext();
										if (stat.IsToken(Type.Comma))
											stat.MoveNext();
									}
								}
								if (err) {
									s = "";
									continue;
								}
								if (!stat.IsToken(Type.RParen)) {
									TextAdd(s, filename, lineno);
									ErrAdd(Text.Length-1, 文法不正, ERROR, KCMsg.DefineSyntaxError);
									s = "";
									continue;
								}
								stat.MoveNext();
							}
							MacroTable.Add(macro, param_no);
							Tokens def = new Tokens();
							stat.Current();
							// The body excludes the trailing Eol. Parameter tokens become
							// MacroParameter with their index in Value, so #define SQ(x) x*x
							// stores both x tokens as parameter 0.
							for (int j = stat.Pos; j < stat.Count()-1; j++) {
								def.Add(stat[j]);
								if (def[def.Count()-1].Type == Type.Identifier && param.ContainsKey(def[def.Count()-1].Text)) {
									def[def.Count()-1].Type = Type.MacroParameter;
									def[def.Count()-1].Value = param[def[def.Count()-1].Text];
								}
							}
							/* ##が置換対象の前後か */
							for (int j = 0; j < def.Count(); j++) {
								def.Pos = j;
								if (def.IsToken(Type.Sharp, "##")) {
									// After trimming, "##" at the start or the end of the body is
									// rejected because it has nothing to join.
									def.Trim();
									def.Pos = 0;
									if (def.IsToken(Type.Sharp, "##")
									    || (def[def.Count()-1].Type == Type.Sharp && def[def.Count()-1].Text.Equals("##"))) {
										TextAdd(s, filename, lineno);
										ErrAdd(Text.Length-1, マクロ不正, ERROR, KCMsg.DefineSharp2Error);
										break;
									}
								}
							}
							/* #が#の次が引数でないとき */
							for (int j = 0; j < def.Count(); j++) {
								def.Pos = j;
								// A single '#' must be followed by a parameter, which it turns
								// into a string.
								if (def.IsToken(Type.Sharp, "#")
								    && def.NextToken().Type != Type.MacroParameter)
								{
									TextAdd(s, filename, lineno);
									ErrAdd(Text.Length-1, マクロ不正, ERROR, KCMsg.DefineSharpError);
									break;
								}
							}
							DefineTable.Add(macro, def);
							s = "";
							continue;
						} else if (stat.IsToken(Type.Define, "#undef")) {
							stat.MoveNext();
							if (!stat.IsToken(Type.Identifier)) {
								TextAdd(s, filename, lineno);
								ErrAdd(Text.Length-1, 文法不正, ERROR, KCMsg.DefineSyntaxError);
								s = "";
								continue;
							}
							DeleteDefine(stat.Current().Text);
							s = "";
							continue;
						} else if (stat.IsToken(Type.Option)) {
							stat.MoveNext();
							// #OPTION name=value, ... sets start, work, stack or input unless
							// IgnoreOption is set. Unknown names are accepted and ignored.
							while (stat.Current().Type == Type.Identifier) {
								try {
									Token var = stat.Current();
									stat.MoveNext();
									if (var.Type != Type.Identifier || !stat.IsToken(Type.Equal))
										throw new KCException( string.Format(KCMsg.SyntaxError, var.Text), 文法不正);
									stat.MoveNext();
									int val = Calc(stat);
									if (!ignoreOption) {
										switch (var.Text.ToLower()) {
											case "start": start = val; break;
											case "work": dp = (short)(val & 0xff00); break;
											case "stack": stack = val; break;
											case "input": inpbuf = val; break;
										}
									}
									if (stat.IsToken(Type.Comma))
										stat.MoveNext();
								} catch (KCException e) {
									TextAdd(s, filename, lineno);
									ErrAdd(Text.Length-1, e.Code, ERROR, e.Message);
									break;
								}
							}
							s = "";
							continue;
						} else if (stat.IsToken(Type.Include)) {
							// The first comma-separated item is the path. The included file shares
							// ifstack and the macro tables. A missing or unreadable file, or an
							// include nested too deeply, stops this file with ERROR.
							string[] param = Split(stat.Current().Text, new char[] {','});
							if (param.Length > 0) {
								try {
									string path = GetFilePath(param[0]);
									string[] ntext = File.ReadAllLines(path, Encoding.GetEncoding(isKanji?"shift_jis":"Windows-1252"));
									PreProcess(ntext, path, nest + 1);
								} catch (Exception e) {
									TextAdd(s, filename, lineno);
									ErrAdd(Text.Length-1, ファイル不正, ERROR, e.Message);
									return ERROR;
								}
								s = "";
								continue;
							}
						}
						// A kept line is rebuilt from its expanded tokens.
						string l = string.Join("", stat.RebuildText());
		    			TextAdd(l, filename, lineno);
					}
					s = "";
				}
    		}
			if (ifstack.Count > ifdepth) {	/* このファイルで閉じていない#if */
				// Blocks left open by this file are reported against its last line and popped, so
				// the including file continues with a balanced stack.
				TextAdd(ktext[ktext.Length-1], filename, lineno);
				ErrAdd(Text.Length-1, 条件コンパイル不正, ERROR, KCMsg.ConditionalIfWithoutEnd);
				while (ifstack.Count > ifdepth)
					ifstack.Pop();
			}
			return GetErrStatus();
		}
		
		/* マクロ定義行の展開 */
		Tokens Define(Tokens list)
		{
			// Expands in three passes: macros whose bodies contain "##", then those containing
			// "#", then all others.
			List<string> applylist = CreateApplyList();
			List<string> applyIdlist = CreateApplyList(Type.Sharp, "##");
			List<string> applyStrlist = CreateApplyList(Type.Sharp, "#");
			
			applylist.RemoveAll(key => applyIdlist.Contains(key));
			applylist.RemoveAll(key => applyStrlist.Contains(key));
			list = DeployDefine(list, applyIdlist);
			list = DeployDefine(list, applyStrlist);
			list = DeployDefine(list, applylist);
			return list;
		}

		/* 引数適用リスト作成 */
		List<string> CreateApplyList(Type type, string text)
		{
			List<string> applylist = new List<string>();
			foreach (KeyValuePair<string, Tokens> p in DefineTable) {
				bool found = false;
				foreach (Token t in p.Value) {
					if (t.Type == type && t.Text.Equals(text)) {
						found = true;
						break;
					}
				}
				if (found) {
					applylist.Add(p.Key);
				}
			}
			return applylist;
		}

		/* 引数なしリスト作成 */
		List<string> CreateApplyList()
		{
			List<string> applylist = new List<string>();
			foreach (KeyValuePair<string, Tokens> p in DefineTable) {
				applylist.Add(p.Key);
			}
			return applylist;
		}
		
		/* マクロ定義行の再帰的な展開 */
	    Tokens DeployDefine(Tokens list, List<string> applylist)
		{
			// A macro with parameters needs '(' after its name and is left unchanged otherwise;
			// the argument count must match. The substituted text is lexed again and expanded with
			// this macro left out of the list, so a self-reference stops after one level.
			Tokens  result = new Tokens();
			for(int i = 0; i < list.Count(); i++) {
				// With ignoreCase the table keys are uppercase, so the name is compared
				// uppercased.
				if (list[i].Type != Type.Identifier || !applylist.Contains(ignoreCase ? list[i].Text.ToUpper() : list[i].Text)) {	/* 適用対象外 */
					result.Add(list[i]);
				} else {
					Dictionary<int, string> paramtable = new Dictionary<int, string>();

					list.Pos = i;
					if (MacroTable[list[i].Text] > 0) {	/* 引数あり */
						int paramno = 0;
						list.MoveNext();
						if (!list.IsToken(Type.LParen)) {
							result.Add(list[i]);
							continue;
						}
						list.Pos++;
						while( list[list.Pos].Type != Type.RParen && list[list.Pos].Type != Type.Eol ) {
							string param = GetMacroParam(ref list);
							paramtable.Add(paramno, param);
							paramno++;
							if (list.Pos < list.Count() && list[list.Pos].Type == Type.Comma)
								list.Pos++;
						}
						if (!list.IsToken(Type.RParen)) {
							result.Add(list[i]);
							continue;
						}
						if (paramno != MacroTable[list[i].Text])
							throw new KCException(string.Format(KCMsg.DefineParamsUnmatch, list[i].Text), マクロ不正);
					}
					// Substitution is textual: SQ(a+1) with body x*x gives a+1*a+1.
					Tokens l = LineAnalysis(RebuildDefine(list[i].Text, paramtable), 0);
					l.Remove();
					List<string> subapplylist = applylist.ToList();
					subapplylist.Remove(ignoreCase ? list[i].Text.ToUpper() : list[i].Text);
					l = DeployDefine(l, subapplylist);
					foreach (Token t in l)
						result.Add(t);
					// Resumes after the consumed tokens: the ')' for calls, or the name itself for
					// object-like macros.
					i = list.Pos;
				}
			}
			return result;
		}
		
		/* マクロ引数分離 */
		string GetMacroParam( ref Tokens list )
		{
			// Collects text up to a top-level ',' or ')', keeping nested parentheses: f((a,b),c)
			// gives "(a,b)" and "c". Blanks become single spaces and the result is trimmed.
			string s = "";
	    	int brlevel = 0;
			while( list[list.Pos].Type != Type.Eol
			       && (brlevel > 0 || (list[list.Pos].Type != Type.Comma && list[list.Pos].Type != Type.RParen)) ) {
				s += list[list.Pos].Type == Type.Blank ? " " : list[list.Pos].Text;
		   		if (list[list.Pos].Type == Type.LParen)
		   			brlevel++;
		   		if (list[list.Pos].Type == Type.RParen)
		   			brlevel--;
				list.Pos++;
			}
			return s.Trim();
		}
		
		/* マクロ定義行の置換 */
		string RebuildDefine(string macro, Dictionary<int,string> paramtable)
		{
			// Substitutes argument text for parameters, then joins tokens around "##", then turns
			// "#" plus a parameter into a string. CAT(X,1) with a##b gives X1, and S(abc) with #x
			// gives "abc".
			string result = "";
			Tokens paramToken = new Tokens();
			Tokens sharpToken = new Tokens();
			Tokens sharp2Token = new Tokens();
			for (int i = 0; i < DefineTable[macro].Count(); i++) {
				if (DefineTable[macro][i].Type == Type.MacroParameter)
					paramToken.Add(paramtable[DefineTable[macro][i].Value], Type.MacroParameter, DefineTable[macro][i].Value);
				else
					paramToken.Add(DefineTable[macro][i]);
			}
			/* ## */
			for (int i = 0; i < paramToken.Count(); i++) {
				paramToken.Pos = i;
				if (paramToken.IsToken(Type.Sharp, "##")) {
					// MoveNext skips blanks, and Trim drops the blanks before "##", so "a ## b"
					// joins the same as "a##b".
					paramToken.MoveNext();
					sharp2Token.Trim();
					sharp2Token[sharp2Token.Count()-1].Text += paramToken.Current().Text;
					i = paramToken.Pos;
				} else
					sharp2Token.Add(paramToken[i]);
			}
			/* # */
			for (int i = 0; i < sharp2Token.Count(); i++) {
				sharp2Token.Pos = i;
				if (sharp2Token.IsToken(Type.Sharp, "#")) {
					sharp2Token.MoveNext();
					sharpToken.Add(sharp2Token.Current().Text, Type.String, 0);
					i = sharp2Token.Pos;
				} else
					sharpToken.Add(sharp2Token[i]);
			}
			foreach (Token t in sharpToken) {
				switch (t.Type) {
					case Type.String:
						result += "\""+t.Text+"\"";
						break;
					case Type.Character:
						result += "'"+t.Text+"'";
						break;
					case Type.Eol:
					case Type.Comment:
						break;
					default:
						result += t.Text;
						break;
				}
			}
			return result;
		}
		
		/* マクロ定義の削除 */
		void DeleteDefine(string macro)
		{
			// Removes both the body and the parameter count so the name is free for a new
			// definition.
			if (DefineTable.ContainsKey(macro))
				DefineTable.Remove(macro);
			if (MacroTable.ContainsKey(macro))
				MacroTable.Remove(macro);
		}
		
		/* ソースコード読み込み */
		void TextAdd(string text, string fname, int line)
		{
			// The new entry's index is the line value that tokens and errors use; FileName and
			// Line keep the original position.
			Array.Resize(ref Text, Text.Length + 1);
			Text[Text.Length-1] = new KText();
			Text[Text.Length-1].Text = text;
			Text[Text.Length-1].FileName = fname;
			Text[Text.Length-1].Line = line;
		}
	}
}
