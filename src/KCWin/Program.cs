/*
 * Compiles a K source file for the 6809 from the command line and writes either the generated
 * assembler text or, with /O, a Motorola S-record object file. Options come first from the
 * DefaultOptions application setting, then from the command line. The BrimeDor compiler then runs
 * twice. The first pass yields the start, work, stack and input-buffer addresses it reports. The
 * command line is parsed again so its address switches take precedence, and the second pass
 * produces the real output. Diagnostics, variable and cross-reference lists and an optional
 * Asm09Lib assembly listing go to the console, and the process exit code is the compiler or
 * assembler result.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using EvdaNia;
using Asm09Library;

namespace KCWin
{
    class Program
    {
        /// <summary>
        /// IsV, IsX, IsC, IsRJ, IsY, IsO and IsV2 are set by /V, /X, /C, /-J, /Y, /O and /V2 in
        /// GetParameters; none of them is reset to false once set.
        /// </summary>
        static bool IsV = false;
        static bool IsX = false;
        static bool IsC = false;
        static bool IsY = false;
        static bool IsRJ = false;
        static bool IsO = false;
        static bool IsV2 = false;
        static bool IsRO = false;
        /// <summary>
        /// Filled from the first and second non-option command-line arguments; an empty outFile
        /// means the output name is derived from inFile.
        /// </summary>
        static string inFile = "";
        static string outFile = "";
        static string options = "";
        static string[] source;
        static string[] asmtxt;
        /// <summary>
        /// Read once when the type is initialised; AppSettings yields null when the key is absent.
        /// </summary>
        static string path = ConfigurationManager.AppSettings["LibraryPath"];
        /// <summary>
        /// Built-in address defaults, which may be overwritten by the configuration defaults, by
        /// the command line and by the values the compiler reports after its first pass.
        /// </summary>
        static int start = 0x4D00;
        static int work = 0x4C00;
        static int stack = 0x4C00;
        static int inpbuf = 0x043D;

        static int Main(string[] args)
        {
            // 0 means success, -1 means warnings only, and -2 means the run cannot continue; any
            // exception caught below also ends as -2.
            int res = 0;
            try
            {
                BrimeDor kc = new BrimeDor();
                Asm09Lib asm = new Asm09Lib();
                byte[] object_code = new byte[0];
                // Registering the code-pages provider lets Encoding.GetEncoding resolve 932,
                // Shift-jis and Windows-1252 below.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Console.OutputEncoding = Encoding.GetEncoding(932);
                Console.WriteLine();
                Console.WriteLine("6809 Cross K Compiler  Version 2.1");
                Console.WriteLine("Copyright (c) 2018 by soldatro");
                Console.WriteLine();
                if (args.Length == 0 || args.Contains("/?"))
                {
                    Console.WriteLine("KCWIN Kソースファイル名 [アセンブラファイル名|オブジェクトファイル名]");
                    Console.WriteLine("      [/V] [/X] [/C] [/-J] [/Y] [/O] [/V2] [/S:xxxx] [/W:xxxx] [/U:xxxx]");
                    Console.WriteLine("      [/I:xxxx]");
                    Console.WriteLine();
                    Console.WriteLine("  /V   変数リストを表示します。");
                    Console.WriteLine("  /X   変数のクロスリファレンスリストを表示します。");
                    Console.WriteLine("  /C   変数、ラベルの英大文字と小文字を区別します。");
                    Console.WriteLine("  /-J  グラフィック文字を含むソースをコンパイルします。");
                    Console.WriteLine("  /Y   アセンブラファイル|オブジェクトファイルの上書き確認を省略します。");
                    Console.WriteLine("  /O   オブジェクトファイルを出力します。");
                    Console.WriteLine("  /V2  拡張言語仕様モードを有効にします。");
                    Console.WriteLine("  /S   プログラムの開始アドレスを指定します。");
                    Console.WriteLine("  /W   変数ワークアドレスを指定します。");
                    Console.WriteLine("  /U   ユーザスタックアドレスを指定します。");
                    Console.WriteLine("  /I   INPUTコマンドのバッファアドレスを指定します。");
                    Console.WriteLine();
                    Console.WriteLine("アドレスは16進数（0000～FFFF）で指定します。");
                    Console.WriteLine("アプリケーション構成ファイルにオプションの既定値を設定できます。");
                    return 0;
                }
                // The configuration defaults are parsed first so that command-line switches,
                // parsed second, override them; only the command line may name files.
                SetDefaultOptions();
                GetParameters(args, true);
                // With /-J the source is read as Windows-1252 instead of Shift-JIS, and the same
                // choice is passed as the last argument of both Execute calls.
                source = File.ReadAllLines(inFile, Encoding.GetEncoding(IsRJ ? "Windows-1252" : "Shift-jis"));
                kc.LibraryPath = path;
                kc.IgnoreCase = !IsC;
                kc.SkipOptimize = IsRO;
                kc.IsV2 = IsV2;
                kc.IgnoreOption = false;
                kc.SkipOptimize = true;
                // The first pass runs with no file name, with IgnoreOption false and optimisation
                // skipped; afterwards the four address fields are replaced by what kc reports, so
                // earlier configuration or command-line values survive only if kc hands them back.
                kc.Execute(source, "", out asmtxt, !IsRJ);
                start = kc.StartAddress;
                work = kc.WorkAddress;
                stack = kc.UserStack;
                inpbuf = kc.InputBuffer;
                //優先指定による再コンパイル
                GetParameters(args, false);
                // The preceding GetParameters call reapplies just the command-line switches (no
                // file names) so their addresses win, and the second pass then runs with
                // IgnoreOption true, optimisation enabled and the real file name.
                kc.IgnoreOption = true;
                kc.SkipOptimize = false;
                kc.StartAddress = start;
                kc.WorkAddress = work;
                kc.UserStack = stack;
                kc.InputBuffer = inpbuf;
                res = kc.Execute(source, inFile, out asmtxt, !IsRJ);
                if (res != 0)
                {
                    ErrorList(kc);
                }
                if (IsV)
                {
                    VariableList(kc.VariableList);
                }
                if (IsX)
                {
                    XrefList(kc.XrefList);
                }
                Console.WriteLine();
                if (res != 0) //コンパイルエラーの件数
                {
                    // A diagnostic of Type -1 counts as a warning and Type -2 as an error; any
                    // other Type is counted in neither total.
                    int ecnt = 0;
                    int wcnt = 0;
                    foreach (BrimeDor.ErrorInfo er in kc.ErrorInformation)
                    {
                        if (er.Type == -1) { wcnt++; }
                        else if (er.Type == -2) { ecnt++; }
                    }
                    if (ecnt != 0)
                    {
                        Console.WriteLine($"{ecnt}件のエラーが発生しました。");
                    }
                    if (wcnt != 0)
                    {
                        Console.WriteLine($"{wcnt}件の警告が存在します。");
                    }
                }
                // A -2 result stops here, so nothing is assembled or written.
                if (res == -2) //続行不可
                {
                    return res;
                }
                if (IsO) //オブジェクトファイルの生成
                {
                    Console.WriteLine("アセンブルを開始します。");
                    // The compiler output is assembled in memory into object_code, and
                    // AssembleList prints only the listing lines that carry diagnostics.
                    int ares = asm.Execute(asmtxt, out object_code, true);
                    AssembleList(asm);
                    Console.WriteLine();
                    if (ares != 0) //アセンブルエラーの件数
                    {
                        int ecnt = 0;
                        int wcnt = 0;
                        foreach (Asm09Lib.ErrorInfo er in asm.ErrorInformation)
                        {
                            if (er.Type == -1) { wcnt++; }
                            else if (er.Type == -2) { ecnt++; }
                        }
                        if (ecnt != 0)
                        {
                            Console.WriteLine($"{ecnt}件のエラーが発生しました。");
                        }
                        if (wcnt != 0)
                        {
                            Console.WriteLine($"{wcnt}件の警告が存在します。");
                        }
                    }
                    // When assembly fails, the generated assembler text is saved instead of an
                    // S-record, either to the named output file or to a derived .asm name, without
                    // the overwrite prompt, and -2 is returned.
                    if (ares == -2) //Sレコードの生成を中止
                    {
                        if (outFile == "")
                        {
                            if (inFile.LastIndexOf(".") > 0)
                            {
                                outFile = inFile.Substring(0, inFile.LastIndexOf(".")) + ".asm";
                            }
                            else
                            {
                                outFile = inFile + ".asm";
                            }
                        }
                        File.WriteAllLines(outFile, asmtxt, Encoding.GetEncoding("Windows-1252"));
                        return ares;
                    }
                }
                // The success message appears only for 0; a warnings-only result of -1 still goes
                // on to write output and is returned as the exit code.
                if (res == 0)
                {
                    Console.WriteLine("すべて正常に終了しました。");
                }
                // The extension is cut only at a dot after the first character, so "prog.k"
                // becomes "prog.mot" with /O or "prog.asm" without, and "prog" becomes "prog.asm".
                if (outFile == "")
                {
                    if (inFile.LastIndexOf(".") > 0)
                    {
                        outFile = inFile.Substring(0, inFile.LastIndexOf(".")) + (IsO ? ".mot" : ".asm");
                    }
                    else
                    {
                        outFile = inFile + (IsO ? ".mot" : ".asm");
                    }
                }
                if (!IsY && File.Exists(outFile))
                {
                    Console.WriteLine();
                    Console.WriteLine("出力ファイルが存在します。上書きしますか?");
                    // Any reply other than Y (case-insensitive) leaves the existing file as it is
                    // and returns the compile result.
                    if (!Console.ReadLine().ToUpper().Equals("Y")) { return res; }
                }
                if (IsO) //オブジェクトファイルの出力
                {
                    // The object file is written as Motorola S-records using the start and entry
                    // addresses taken from the assembler.
                    asm.WriteMotorolaS(outFile, object_code, asm.StartAddress, asm.EntryAddress, "");
                }
                else //アセンブラファイルの出力
                {
                    // Assembler text is always written as Windows-1252, whatever encoding was used
                    // to read the source.
                    File.WriteAllLines(outFile, asmtxt, Encoding.GetEncoding("Windows-1252"));
                }
            }
            catch(Exception e)
            {
                Console.WriteLine();
                // Any failure, including bad options, an unreadable input or write errors, is
                // reduced to its message and exit code -2.
                Console.WriteLine(e.Message);
                res = -2;
            }
            return res;
        }
        /// <summary>
        /// 既定のオプションを設定する
        /// </summary>
        static void SetDefaultOptions()
        {
            // A missing or empty DefaultOptions setting leaves the built-in defaults untouched.
            options = ConfigurationManager.AppSettings["DefaultOptions"];
            if (!string.IsNullOrEmpty(options))
            {
                char[] delimiterChars = { ' ' };
                // The whole setting is uppercased and split on spaces, and IsSetFile is false, so
                // any file names written there are ignored.
                GetParameters(options.ToUpper().Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries), false);
            }
        }
        /// <summary>
        /// オプションの分析
        /// </summary>
        /// <param name="args">オプション引数</param>
        /// <param name="IsSetFile">ファイル指定を有効にする</param>
        private static void GetParameters(string[] args, bool IsSetFile)
        {
            // Switches match case-insensitively, and a repeated address switch overwrites the
            // earlier value, so the last one wins.
            foreach (string s in args)
            {
                switch (s.ToUpper())
                {
                    case "/V":
                        IsV = true;
                        break;
                    case "/X":
                        IsX = true;
                        break;
                    case "/C":
                        IsC = true;
                        break;
                    case "/-J":
                        IsRJ = true;
                        break;
                    case "/Y":
                        IsY = true;
                        break;
                    case "/O":
                        IsO = true;
                        break;
                    case "/V2":
                        IsV2 = true;
                        break;
                    default:
                        if (s.ToUpper().StartsWith("/S:"))
                        {
                            // Substring(3) drops the three-character prefix such as "/S:" and
                            // passes the rest, in its original case, to GetAddress.
                            start = GetAddress(s.Substring(3));
                        }
                        else if (s.ToUpper().StartsWith("/W:"))
                        {
                             work = GetAddress(s.Substring(3));
                        }
                        else if (s.ToUpper().StartsWith("/U:"))
                        {
                            stack = GetAddress(s.Substring(3));
                        }
                        else if (s.ToUpper().StartsWith("/I:"))
                        {
                            inpbuf = GetAddress(s.Substring(3));
                        }
                        else if (IsSetFile)
                        {
                            if (inFile.Equals(""))
                            {
                                inFile = s;
                            }
                            else if (outFile.Equals(""))
                            {
                                outFile = s;
                            }
                            else
                            {
                                throw new Exception("コマンドの構文が誤っています。");
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// アドレスの取得
        /// </summary>
        /// <param name="adrs">変換する文字列</param>
        static int GetAddress(string adrs)
        {
            int res = 0;
            try
            {
                // An optional "$", "&H" or "0x" prefix, in either case, is removed before the
                // hexadecimal parse.
                if (adrs.StartsWith("$")) { adrs = adrs.Substring(1); }
                else if (adrs.ToUpper().StartsWith("&H") || adrs.ToUpper().StartsWith("0X")) { adrs = adrs.Substring(2); }
                // Convert.ToInt16 in base 16 treats four hex digits as a signed 16-bit value, so
                // "4D00" gives 19712 while "FFFF" gives -1, and more than four digits overflows.
                res = Convert.ToInt16(adrs, 16);
            }
            catch
            {
                // Every parse failure, including an empty value or an overflow, is reported with
                // the value after its prefix was removed.
                throw new Exception($"アドレスの指定が誤っています。({adrs})");
            }
            return res;
        }
        /// <summary>
        /// エラーリストの表示
        /// </summary>
        /// <param name="kc">Kコンパイラオブジェクト</param>
        static void ErrorList(BrimeDor kc)
        {
            // l and f hold the line and file of the previous diagnostic, so a source line or file
            // header is printed once for a run of entries that share it.
            int l = -1;
            string f = "";
            // OrderBy is stable, so several diagnostics on the same Line keep the order in which
            // the compiler recorded them.
            foreach (BrimeDor.ErrorInfo e in kc.ErrorInformation.OrderBy((ei) => { return ei.Line; }).ToArray())
            {
                if (!e.FileName.Equals(f))
                {
                    Console.WriteLine();
                    Console.WriteLine(e.FileName);
                    f = e.FileName;
                }
                if (e.Line != l)
                {
                    // e.Line indexes kc.SourceText, while e.FileLine is the number shown, padded
                    // to six digits, for example "000042".
                    Console.WriteLine(e.FileLine.ToString("d6") + " " + kc.SourceText[e.Line]);
                }
                // Type -2 prints as E and every other type as W, for example "***E12  message".
                Console.WriteLine($"***{(e.Type == -2 ? "E" : "W")}{e.Code}  {e.Message}");
                l = e.Line;
            }
        }
        /// <summary>
        /// 変数リストの表示
        /// </summary>
        /// <param name="vartable">変数リストテーブル</param>
        static void VariableList(Dictionary<string, int> vartable)
        {
            Console.WriteLine();
            Console.WriteLine(vartable.Count().ToString() + "個の変数を使用しています。");
            // Copying into a SortedDictionary lists variables alphabetically by name.
            var vl = new SortedDictionary<string, int>(vartable);
            int cnt = 0;
            string outstr = "";
            foreach (KeyValuePair<string, int> v in vl)
            {
                // The stored value is an offset from the work area; with work 0x4C00, offset 0x10
                // prints "4C10", and the mask wraps any sum above FFFF back into 16 bits.
                outstr = outstr + $"{v.Key.PadRight(8)}  {((v.Value + work) & 0xFFFF).ToString("X4")}" + "    ";
                // cnt is pre-incremented, so a row is flushed after every fourth variable.
                if (++cnt > 3)
                {
                    Console.WriteLine(outstr);
                    outstr = "";
                    cnt = 0;
                }
            }
            // Prints the last partial row, or an empty line when the count is a multiple of four.
            Console.WriteLine(outstr);
        }
        /// <summary>
        /// 変数のクロスリファレンスリストの表示
        /// </summary>
        /// <param name="xlist">変数のクロスリファレンスリストテーブル</param>
        static void XrefList(Dictionary<string, Dictionary<string, int[]>> xlist)
        {
            // Both the outer keys and each inner dictionary are copied into sorted dictionaries so
            // headings and names appear alphabetically.
            var fl = new SortedDictionary<string, Dictionary<string, int[]>>(xlist);
            foreach (KeyValuePair<string, Dictionary<string, int[]>> v in fl)
            {
                var xl = new SortedDictionary<string, int[]>(v.Value);
                Console.WriteLine();
                Console.WriteLine(v.Key);
                foreach (KeyValuePair<string, int[]> x in xl)
                {
                    string outstr = x.Key.PadRight(8) + "  ";
                    foreach (int n in x.Value)
                    {
                        // Each number is zero-padded to five digits and followed by a space.
                        outstr = outstr + n.ToString("d5") + " ";
                    }
                    Console.WriteLine(outstr);
                }
            }
        }
        /// <summary>
        /// アセンブルリストの表示
        /// </summary>
        /// <param name="asm">アセンブラオブジェクト</param>
        static void AssembleList(Asm09Lib asm)
        {
            int l = 0;
            foreach (string s in asm.AssembleList)
            {
                // Only listing lines whose first five characters parse as an integer are matched
                // against diagnostics; all other lines are skipped.
                if (Int32.TryParse(s.Substring(0, 5), out l))
                {
                    bool IsErrorLine = false;
                    foreach (Asm09Lib.ErrorInfo e in asm.ErrorInformation)
                    {
                        // The listing numbers lines from 1, while e.Line counts from 0, hence the
                        // l - 1 comparison.
                        if (e.Line == l - 1)
                        {
                            if (e.Type == -2)
                            {
                                // IsErrorLine ensures the listing line is printed once, above the
                                // first of its diagnostics.
                                if (!IsErrorLine)
                                {
                                    Console.WriteLine("  " + s);
                                    IsErrorLine = true;
                                }
                                Console.WriteLine($"***E{e.Code}  {e.Message}");
                            }
                            else if (e.Type == -1)
                            {
                                if (!IsErrorLine)
                                {
                                    Console.WriteLine("  " + s);
                                    IsErrorLine = true;
                                }
                                Console.WriteLine($"***W{e.Code}  {e.Message}");
                            }
                        }
                    }
                }
            }
            // Errors recorded with Line -1 belong to no listing line and are printed at the end;
            // warnings with Line -1 are not shown.
            foreach (Asm09Lib.ErrorInfo e in asm.ErrorInformation)
            {
                if (e.Line == -1 && e.Type == -2)
                {
                    Console.WriteLine($"***E{e.Code}  {e.Message}");
                }
            }
        }
    }
}
