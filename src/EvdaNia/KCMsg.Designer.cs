namespace EvdaNia {
    using System;
    
    
    /// <summary>
    ///   Classe de recurso fortemente tipado, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para acrescentar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente,
    // ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class KCMsg {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal KCMsg() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache utilizada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvdaNia.KCMsg", typeof(KCMsg).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam essa classe de recurso fortemente tipada.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Address definition error.
        /// </summary>
        internal static string ArrayAddress {
            get {
                return ResourceManager.GetString("ArrayAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Array has fewer dimensions than specified..
        /// </summary>
        internal static string ArrayFunction {
            get {
                return ResourceManager.GetString("ArrayFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Array initialization length is too large..
        /// </summary>
        internal static string ArrayInit {
            get {
                return ResourceManager.GetString("ArrayInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a CASE statement found after DEFAULT..
        /// </summary>
        internal static string CaseAfterDefault {
            get {
                return ResourceManager.GetString("CaseAfterDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Character string length must be 1..
        /// </summary>
        internal static string CharacterLiteralWrongLength {
            get {
                return ResourceManager.GetString("CharacterLiteralWrongLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Code syntax error at line {0}(position {1}) near &apos;{2}&apos;.
        /// </summary>
        internal static string CodeSyntaxError {
            get {
                return ResourceManager.GetString("CodeSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a definition of #IF directive is not normal..
        /// </summary>
        internal static string ConditionalIfSyntaxError {
            get {
                return ResourceManager.GetString("ConditionalIfSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #IF has appeared without #ENDIF..
        /// </summary>
        internal static string ConditionalIfWithoutEnd {
            get {
                return ResourceManager.GetString("ConditionalIfWithoutEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Constant definition lvalue must be variable or array element..
        /// </summary>
        internal static string ConstSyntaxError {
            get {
                return ResourceManager.GetString("ConstSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a CONTINUE must be only in the FOR block..
        /// </summary>
        internal static string ContinueOutOfLoop {
            get {
                return ResourceManager.GetString("ContinueOutOfLoop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Too many #DEFINE  nest..
        /// </summary>
        internal static string DefineNestingOverflow {
            get {
                return ResourceManager.GetString("DefineNestingOverflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Different number of parameters in #DEFINE replacement..
        /// </summary>
        internal static string DefineParamsUnmatch {
            get {
                return ResourceManager.GetString("DefineParamsUnmatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #DEFINE is incorrect..
        /// </summary>
        internal static string DefineSharp2Error {
            get {
                return ResourceManager.GetString("DefineSharp2Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Definition of #DEFINE is wrong..
        /// </summary>
        internal static string DefineSharpError {
            get {
                return ResourceManager.GetString("DefineSharpError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #DEFINE definition is not normal..
        /// </summary>
        internal static string DefineSyntaxError {
            get {
                return ResourceManager.GetString("DefineSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #ELIF has appeared without #IF..
        /// </summary>
        internal static string ElifWithoutConditionalIf {
            get {
                return ResourceManager.GetString("ElifWithoutConditionalIf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #ELSE has appeared without #IF..
        /// </summary>
        internal static string ElseWithoutConditionalIf {
            get {
                return ResourceManager.GetString("ElseWithoutConditionalIf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;{0}&apos; has appeared without &apos;if&apos;..
        /// </summary>
        internal static string ElseWithoutIf {
            get {
                return ResourceManager.GetString("ElseWithoutIf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #ENDIF has appeared without #IF..
        /// </summary>
        internal static string EndWithoutConditionalIf {
            get {
                return ResourceManager.GetString("EndWithoutConditionalIf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;{0}&apos; appeared out of function..
        /// </summary>
        internal static string EndWithoutFunction {
            get {
                return ResourceManager.GetString("EndWithoutFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Expression syntax error at line {0}(position {1}) near &apos;{2}&apos;.
        /// </summary>
        internal static string ExpressionSyntaxError {
            get {
                return ResourceManager.GetString("ExpressionSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;{0}&apos; has appeared without &apos;if&apos;..
        /// </summary>
        internal static string FiWithoutIf {
            get {
                return ResourceManager.GetString("FiWithoutIf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a FOR syntax error at line {0}(position {1}) near &apos;{2}&apos;.
        /// </summary>
        internal static string ForSyntaxError {
            get {
                return ResourceManager.GetString("ForSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;FOR&apos; has appeared without &apos;NEXT&apos;..
        /// </summary>
        internal static string ForWithoutNext {
            get {
                return ResourceManager.GetString("ForWithoutNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;FOR&apos; has appeared without &apos;TO&apos;..
        /// </summary>
        internal static string ForWithoutTo {
            get {
                return ResourceManager.GetString("ForWithoutTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Syntax error in FUNCTION statement..
        /// </summary>
        internal static string FunctionSyntaxError {
            get {
                return ResourceManager.GetString("FunctionSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a FUNCTION has appeared without &apos;END&apos;..
        /// </summary>
        internal static string FunctionWithoutEnd {
            get {
                return ResourceManager.GetString("FunctionWithoutEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;{0}&apos; destination is out of function..
        /// </summary>
        internal static string GotoOutLocation {
            get {
                return ResourceManager.GetString("GotoOutLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Label definition is not found after &apos;{0}&apos;..
        /// </summary>
        internal static string GotoSyntaxError {
            get {
                return ResourceManager.GetString("GotoSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;IF&apos; has appeared without &apos;FI&apos;..
        /// </summary>
        internal static string IfWithoutFi {
            get {
                return ResourceManager.GetString("IfWithoutFi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;IF&apos; has appeared without &apos;THEN&apos;..
        /// </summary>
        internal static string IfWithoutThen {
            get {
                return ResourceManager.GetString("IfWithoutThen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a FUNCTION appeared in non-default code..
        /// </summary>
        internal static string IllegalFunctionLocation {
            get {
                return ResourceManager.GetString("IllegalFunctionLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Illegal label name &apos;{0}&apos;.
        /// </summary>
        internal static string IllegalLabelName {
            get {
                return ResourceManager.GetString("IllegalLabelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Too many #INCLUDE nest..
        /// </summary>
        internal static string IncludeNestingOverflow {
            get {
                return ResourceManager.GetString("IncludeNestingOverflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Syntax error in statement near &apos;{0}&apos;.
        /// </summary>
        internal static string KeywordSyntaxError {
            get {
                return ResourceManager.GetString("KeywordSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Incorrect use of &apos;{0}&apos;.
        /// </summary>
        internal static string LabelIncorrectUse {
            get {
                return ResourceManager.GetString("LabelIncorrectUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Label &apos;{0}&apos; is not found.
        /// </summary>
        internal static string LabelNotFound {
            get {
                return ResourceManager.GetString("LabelNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a DEFAULT has appeared more than once in CASE..
        /// </summary>
        internal static string MultiplyDefault {
            get {
                return ResourceManager.GetString("MultiplyDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Multiply defined label &apos;{0}&apos;.
        /// </summary>
        internal static string MultiplyDefinedLabel {
            get {
                return ResourceManager.GetString("MultiplyDefinedLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Multiply defined parameter &apos;{0}&apos;.
        /// </summary>
        internal static string MultiplyDefineParams {
            get {
                return ResourceManager.GetString("MultiplyDefineParams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;NEXT&apos; has appeared without &apos;FOR&apos;..
        /// </summary>
        internal static string NextWithoutFor {
            get {
                return ResourceManager.GetString("NextWithoutFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Not array &apos;{0}&apos;.
        /// </summary>
        internal static string NotArray {
            get {
                return ResourceManager.GetString("NotArray", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Not constant expression is specified in constant definition..
        /// </summary>
        internal static string NotConstExpression {
            get {
                return ResourceManager.GetString("NotConstExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a #DEFINE is not defined..
        /// </summary>
        internal static string NotExistsDefine {
            get {
                return ResourceManager.GetString("NotExistsDefine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Specified expression is not a label.
        /// </summary>
        internal static string NotLabelExpression {
            get {
                return ResourceManager.GetString("NotLabelExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Not variable &apos;{0}&apos;..
        /// </summary>
        internal static string NotVariable {
            get {
                return ResourceManager.GetString("NotVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Syntax error in POKE at line {0}.
        /// </summary>
        internal static string PokeSyntaxError {
            get {
                return ResourceManager.GetString("PokeSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Syntax error in print at line {0}..
        /// </summary>
        internal static string PrintSyntaxError {
            get {
                return ResourceManager.GetString("PrintSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a [Syntax error]. It&apos;s missing KCScript&apos;s bug..
        /// </summary>
        internal static string ProgramError {
            get {
                return ResourceManager.GetString("ProgramError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;REPEAT&apos; has appeared without &apos;UNTIL&apos;..
        /// </summary>
        internal static string RepeatWithoutUntil {
            get {
                return ResourceManager.GetString("RepeatWithoutUntil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a RETURN is used in FOR clause..
        /// </summary>
        internal static string ReturnInsideFor {
            get {
                return ResourceManager.GetString("ReturnInsideFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Variable &apos;{0}&apos; already exists..
        /// </summary>
        internal static string SameNameVariableExists {
            get {
                return ResourceManager.GetString("SameNameVariableExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Just after #define(No-parameter macro) must be &apos;=&apos;..
        /// </summary>
        internal static string SetSyntaxError {
            get {
                return ResourceManager.GetString("SetSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;SWEND&apos; has appeared without &apos;SWITCH&apos;..
        /// </summary>
        internal static string SwendWithoutSwitch {
            get {
                return ResourceManager.GetString("SwendWithoutSwitch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a SWITCH syntax error. &apos;CASE&apos; is right after &apos;SWITCH&apos;?.
        /// </summary>
        internal static string SwitchSyntaxError {
            get {
                return ResourceManager.GetString("SwitchSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;SWITCH&apos; has appeared without &apos;SWEND&apos;..
        /// </summary>
        internal static string SwitchWithoutSwend {
            get {
                return ResourceManager.GetString("SwitchWithoutSwend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Syntax error near &apos;{0}&apos;.
        /// </summary>
        internal static string SyntaxError {
            get {
                return ResourceManager.GetString("SyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Too many variables declared..
        /// </summary>
        internal static string TooMuchVariables {
            get {
                return ResourceManager.GetString("TooMuchVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Type unmatch..
        /// </summary>
        internal static string TypeUnmatch {
            get {
                return ResourceManager.GetString("TypeUnmatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Undeclared variable &apos;{0}&apos; is used..
        /// </summary>
        internal static string UndeclaredVariable {
            get {
                return ResourceManager.GetString("UndeclaredVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;UNTIL&apos; has appeared without &apos;REPEAT&apos;..
        /// </summary>
        internal static string UntilWithoutRepeat {
            get {
                return ResourceManager.GetString("UntilWithoutRepeat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Variable assignment syntax error at line {0}(position {1}) near &apos;{2}&apos;.
        /// </summary>
        internal static string VariabeAssignSyntaxError {
            get {
                return ResourceManager.GetString("VariabeAssignSyntaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;WEND&apos; has appeared without &apos;WHILE&apos;..
        /// </summary>
        internal static string WEndWithoutWhile {
            get {
                return ResourceManager.GetString("WEndWithoutWhile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a &apos;WHILE&apos; has appeared without &apos;WEND&apos;..
        /// </summary>
        internal static string WhileWithoutWend {
            get {
                return ResourceManager.GetString("WhileWithoutWend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Wrong &apos;{0}&apos; is used with variable &apos;{1}&apos; declaration. Specify correct type(DIM, INT or STR) or delete.
        /// </summary>
        internal static string WrongDeclareVariable {
            get {
                return ResourceManager.GetString("WrongDeclareVariable", resourceCulture);
            }
        }
    }
}
