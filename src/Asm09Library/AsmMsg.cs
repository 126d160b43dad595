#pragma warning disable 1591

namespace Asm09Library {
    /// <summary>
    ///   指定されたカルチャに厳密に型指定されたローカライズ文字列などを検索するための、
    ///   厳密に型指定されたリソース クラス。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスを介して自動的に生成
    // されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // StronglyTypedResourceBuilder を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AsmMsg {
        
        /// <summary>
        /// The manager is created on the first message lookup and cached here, so the assembly
        /// manifest is read only once per process in the usual case.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null means "not overridden". GetString then resolves against the calling thread's
        /// CurrentUICulture, so different threads can get messages in different languages.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Nothing in this class creates an instance, because all members are static. The attribute
        /// keeps the analyzer from reporting the constructor as unused.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AsmMsg() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // No lock is taken here. Two threads making their first call at the same time may
                // each build a manager. Whichever assignment lands last is kept, and both
                // instances read the same embedded resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the manifest name of the embedded .resources file,
                    // which is the root namespace plus the .resx file name. If the class,
                    // namespace or .resx is renamed without the others, every GetString call below
                    // throws MissingManifestResourceException instead of returning text.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Asm09Library.AsmMsg", typeof(AsmMsg).Assembly);
                    // Building into a local and then storing it means the field is only ever null
                    // or a finished manager. Other readers never see a half-set value.
                    resourceMan = temp;
                }
                // After the first call this returns the cached instance without further checks.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resource lookup の
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // A culture set here applies to every property below, since each one passes
                // resourceCulture to GetString.
                return resourceCulture;
            }
            // The field is static, so setting this changes the lookup culture for every caller on
            // every thread. Assigning null again restores per-thread CurrentUICulture resolution.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Argument number of 'ARG' parameter does not match the macro definition. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ArgumentMismatch {
            // The returned text holds the literal token 'ARG'. It comes back unchanged, as it does
            // for the 'SYM ' messages.
            get {
                // Each key string must match the entry name in the .resx exactly. A missing key
                // falls back through parent cultures to the neutral resources and yields null, not
                // an exception. The English text in the summary is the neutral-culture value.
                return ResourceManager.GetString("ArgumentMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Detected bad check sum. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string BadCheckSum {
            get {
                return ResourceManager.GetString("BadCheckSum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   File format is not supported. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string BadFileFormat {
            get {
                return ResourceManager.GetString("BadFileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Data length is longer than the size specified by data element. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string DataLengthUnmatch {
            get {
                return ResourceManager.GetString("DataLengthUnmatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ELSE or ENDIF has been encountered without IF. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ElseOrEndifWithoutIf {
            get {
                return ResourceManager.GetString("ElseOrEndifWithoutIf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ENDM has been encountered without MACRO. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EndmWithoutMacro {
            get {
                return ResourceManager.GetString("EndmWithoutMacro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ENDP has been encountered without PROC. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EndpWithoutProc {
            get {
                return ResourceManager.GetString("EndpWithoutProc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Illegal addressing mode. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalAddressingMode {
            get {
                return ResourceManager.GetString("IllegalAddressingMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A wrong symbol has been selected as index register. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalIndexRegister {
            get {
                return ResourceManager.GetString("IllegalIndexRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Auto-increment/Auto-decrement is not supported in indirect operands. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalIndirectAutoIncDec {
            get {
                return ResourceManager.GetString("IllegalIndirectAutoIncDec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Illegal label name 'SYM ' has been encountered. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalLabelName {
            // The returned text holds the literal token 'SYM ' with a trailing space. This
            // property does no substitution, so any replacement must match that exact token,
            // including the space.
            get {
                return ResourceManager.GetString("IllegalLabelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Illegal macro call. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalMacroName {
            get {
                return ResourceManager.GetString("IllegalMacroName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Illegal operand or operator. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalOperand {
            get {
                return ResourceManager.GetString("IllegalOperand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Label name which has been specified to displacement operands must start from letters. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalTopOfLabelName {
            get {
                return ResourceManager.GetString("IllegalTopOfLabelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Macro name must start with a period symbol. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IllegalTopOfMacroName {
            get {
                return ResourceManager.GetString("IllegalTopOfMacroName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Incorrect formula has been encountered. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IncorrectFormula {
            get {
                return ResourceManager.GetString("IncorrectFormula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Incorrect parentheses has been encountered. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IncorrectParentheses {
            get {
                return ResourceManager.GetString("IncorrectParentheses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Incorrect register name. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IncorrectRegister {
            get {
                return ResourceManager.GetString("IncorrectRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Label name 'SYM ' is invalid. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string InvalidLabelName {
            get {
                return ResourceManager.GetString("InvalidLabelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Macro name 'SYM ' is invalid. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string InvalidMacroName {
            get {
                return ResourceManager.GetString("InvalidMacroName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Label name has been greater than 65535 bytes long. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LabelNameTooLong {
            // 65535 in this text is the largest value an unsigned 16-bit count can hold. The text
            // is fixed in the resources and is not computed from any limit in the code.
            get {
                return ResourceManager.GetString("LabelNameTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Lack of operand, label name, ENDM or ENDP. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LackOfLabel {
            get {
                return ResourceManager.GetString("LackOfLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Multiply defined label 'SYM ' has been encountered. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MultiplyDefinedLabel {
            get {
                return ResourceManager.GetString("MultiplyDefinedLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   اMacro 'SYM ' has already defined. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MultiplyDefinedMacro {
            get {
                return ResourceManager.GetString("MultiplyDefinedMacro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Local variable 'SYM ' has been encountered redundantly. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MultiplyDefinedParameter {
            get {
                return ResourceManager.GetString("MultiplyDefinedParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Library or external file have been nested too deeply. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string NestingOverflowInLib {
            get {
                return ResourceManager.GetString("NestingOverflowInLib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Nesting macro call has been too deeply. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string NestingOverflowMacro {
            get {
                return ResourceManager.GetString("NestingOverflowMacro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Specified direct page and ORG address do not match. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string NotMatchDP {
            get {
                return ResourceManager.GetString("NotMatchDP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Formula is not specified. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string NullFormula {
            get {
                return ResourceManager.GetString("NullFormula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Assembly pass aborted. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string PassAborted {
            get {
                return ResourceManager.GetString("PassAborted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Operation width unmatch to register length。Prepending 0 to value. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegisterLengthUnmatch {
            get {
                return ResourceManager.GetString("RegisterLengthUnmatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Out of the displacement range of the short branch。LONG option is applied automatically。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ReplacedLongBranch {
            get {
                // This text and the one from ReplacedShortBranch use a full-width ideographic full
                // stop as a separator. The resource returns them unchanged.
                return ResourceManager.GetString("ReplacedLongBranch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   It is possible to replace the long branch present in the source with a short branch. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ReplacedShortBranch {
            get {
                return ResourceManager.GetString("ReplacedShortBranch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ORG address value is too small. It causes to assemble the source in the reverse direction. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ReverseAddress {
            get {
                return ResourceManager.GetString("ReverseAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A long branch may be converted to a short branch. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ShortBranchReachable {
            get {
                return ResourceManager.GetString("ShortBranchReachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Specified the short branch is too far from the destination. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ShortBranchTooFar {
            get {
                return ResourceManager.GetString("ShortBranchTooFar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Operand type mismatch. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string TypeUnmatch {
            get {
                return ResourceManager.GetString("TypeUnmatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Undecided label value has been encountered. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string UndecidedLavelValue {
            get {
                // The key keeps the same spelling as its .resx entry. Changing the spelling here
                // but not in the .resx makes this property return null.
                return ResourceManager.GetString("UndecidedLavelValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Undefined label 'SYM ' has been referred. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string UndefinedLabel {
            get {
                return ResourceManager.GetString("UndefinedLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opecode which is specified has not yet supported. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string UnimplementedOpecode {
            get {
                return ResourceManager.GetString("UnimplementedOpecode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unrecognizable mnemonic has been specified. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string UnrecognizableMnemonic {
            get {
                return ResourceManager.GetString("UnrecognizableMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unsupported operand has been encountered. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string UnsupportableFormat {
            get {
                return ResourceManager.GetString("UnsupportableFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Value is greater than 65535. It is truncated 2 lowest bytes of the value. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ValueOutOfRange {
            get {
                // The text says the value keeps only its 2 lowest bytes. For example, 0x12345
                // would be reported as 0x2345. This property only returns the message and applies
                // no truncation itself.
                return ResourceManager.GetString("ValueOutOfRange", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
