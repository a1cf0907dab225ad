/*
 * Evaluates formula strings to a value. GetResult has RPNUtils split the text into tokens, stacks
 * them and hands them to CalcRPNFormula, which pops one token at a time and keeps operands on a
 * second stack. The level reported for each token picks the handler: operands, arithmetic and
 * comparison, one-argument math functions, if, and/or/not, an inline dictionary, or a lookup in an
 * Excel sheet. Handlers call GetResult again for nested sub-expressions with the same variables
 * and table file, so evaluation recurses, and numeric or boolean text becomes double or bool on
 * the way out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalroLio.Client;
using MiniExcelLibs;

namespace GalroLio.Controls.Utils
{
    /// <summary>
    /// 表达式工具
    /// </summary>
    public static class ExpressionUtils
    {
        /// <summary>
        /// 从表达式中获得结果
        /// </summary>
        /// <param name="expression">表达式</param>
        /// <param name="variables">变量集合</param>
        /// <param name="tableFile">数据表</param>
        public static object GetResult(string expression, IReadOnlyDictionary<string, object> variables, string? tableFile = null)
        {
            // Every failure is rethrown as GalroLioException naming this expression, including a
            // malformed sequence that empties a stack. Handlers call GetResult for
            // sub-expressions, so a nested failure carries each enclosing expression's text,
            // outermost first.
            try
            {
                //将表达式转换为逆波兰式 rpn （运算符在操作数的后面，基础算法原理是将中缀式转换为后缀式，弹栈压栈计算后缀表达式，适用于计算机计算）

                var rpn = RPNUtils.ConvertToRPN(expression);

                // A Stack built from a sequence pushes the items in enumeration order, so the item
                // enumerated last is popped first.
                var rpnStack = new Stack<string>(rpn.rpnFormula);
                // Text results such as "12.5" or "true" come back as double 12.5 or bool true;
                // other types pass through unchanged.
                return ConvertToSpecType(CalcRPNFormula(rpnStack, variables, tableFile));
            }
            catch (Exception ex)
            {
                throw new GalroLioException("表达式(" + expression + ")计算错误: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs until the token stack is empty. Operands are pushed onto resultStack, and each
        /// operator or function pops its inputs there and pushes its result. Only the top value is
        /// returned; an empty resultStack throws on Pop, which GetResult wraps.
        /// </summary>
        private static object CalcRPNFormula(Stack<string> rpnFormula, IReadOnlyDictionary<string, object> variables, string? tableFile = null)
        {
            Stack<object> resultStack = new Stack<object>();
            while (rpnFormula.Count > 0)
            {
                var rpnStr = rpnFormula.Pop();
                var opLevel = RPNUtils.GetOperationLevel(rpnStr);
                //1.如果是数字或者是变量，则存放在栈里面
                if (opLevel == 0)
                {
                    // Variables are checked before the boolean literals, so a variable named true
                    // or 是 wins over the literal meaning.
                    if (variables.TryGetValue(rpnStr, out var variable))
                    {
                        resultStack.Push(variable);
                    }
                    else if (string.Equals(rpnStr, "true", StringComparison.OrdinalIgnoreCase) || rpnStr == "是" || rpnStr == "\"是\"")
                    {
                        resultStack.Push(true);
                    }
                    else if (string.Equals(rpnStr, "false", StringComparison.OrdinalIgnoreCase) || rpnStr == "否" || rpnStr == "\"否\"")
                    {
                        resultStack.Push(false);
                    }

                    else if (IsStringValue(rpnStr))
                    {
                        // The token with quotes around abc becomes abc. IsStringValue needs more
                        // than two characters, so an empty pair of quotes falls through and is
                        // pushed as the constant "" with its quotes.
                        resultStack.Push(rpnStr.Substring(1, rpnStr.Length - 2)); //去掉字符串中的引号
                    }
                    else
                    {
                        // Numbers stay strings here. CalcResult and SpecialCalc parse them when
                        // used, and = or != between two non-double operands compares them as text.
                        resultStack.Push(rpnStr); //常量
                    }
                }
                else if (opLevel == 10)
                {
                    //特殊计算式
                    var calValue = resultStack.Pop();
                    SpecialCalc(resultStack, rpnStr, calValue);
                }
                //if(x,y,z)
                else if (opLevel == 11)
                {
                    // These handlers pop their own arguments from resultStack and receive
                    // variables and tableFile so they can evaluate nested sub-expressions.
                    IfCalc(resultStack, rpnStr, variables, tableFile);
                }
                else if (opLevel == 12)
                {
                    TableCalc(resultStack, rpnStr, variables, tableFile);
                }
                else if (opLevel == 13)
                {
                    DicCalc(resultStack, rpnStr, variables, tableFile);
                }
                //!(x,y,z)
                else if (opLevel == 14)
                {
                    NotCalc(resultStack, rpnStr, variables, tableFile);
                }
                else if (opLevel == 15)
                {
                    OrCalc(resultStack, rpnStr, variables, tableFile);
                }
                else if (opLevel == 16)
                {
                    AndCalc(resultStack, rpnStr, variables, tableFile);
                }
                else
                {
                    //2.否则把接下来的两个数从栈里面拿出来做 + - * / 运算
                    CalcResult(resultStack, rpnStr); //普通计算式
                }
            }

            return resultStack.Pop();
        }


        //&(x=a,y=b)  所有条件都成立时为真
        private static void AndCalc(Stack<object> resultStack, string rpnStr, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            // With an empty stack nothing is popped or pushed. The popped item's text is the whole
            // call, such as &(x=a,y=b); ParseLogicExpression splits out the arguments.
            if (resultStack.Count > 0)
            {
                var condition = resultStack.Pop().ToString()!;
                var expressions = ParseLogicExpression(condition);
                if (expressions.Count < 2)
                {
                    throw new GalroLioException($"AND表达式至少需要两个输入，当前表达式{condition}只要{expressions.Count}个输入！");
                }

                // Arguments are evaluated left to right and the loop stops at the first false, so
                // later arguments are neither evaluated nor type-checked. A non-bool result
                // throws.
                foreach (var expression in expressions)
                {
                    var subResult = GetResult(expression, variables, tableFile);
                    bool bValue;
                    if (subResult is bool boolResult)
                    {
                        bValue = boolResult;
                    }
                    else
                    {
                        throw new GalroLioException($@"表达式{condition}中{expression}计算的类型不是bool值，而是{subResult},无法计算！");
                    }

                    if (!bValue)
                    {
                        resultStack.Push(false);
                        return;
                    }
                }

                resultStack.Push(true);
            }
        }

        /// <summary>
        /// Drops the first two characters, such as "&amp;(", and the closing one, then splits on
        /// commas at parenthesis depth zero and trims each part. For example, &amp;(a=1,|(b=2,c=3))
        /// gives "a=1" and "|(b=2,c=3)". Text shorter than four characters, such as &amp;(),
        /// throws.
        /// </summary>
        private static List<string> ParseLogicExpression(string condition)
        {
            List<string> result = new List<string>();
            int brackCount = 0;
            int start = 0;

            if (condition.Length < 4)
            {
                throw new GalroLioException("逻辑表达式非法：" + condition);
            }

            condition = condition.Substring(2, condition.Length - 3);

            for (int i = 0; i < condition.Length; i++)
            {
                if (condition[i] == ',' && brackCount == 0)
                {
                    result.Add(condition.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (condition[i] == '(')
                {
                    brackCount += 1;
                }
                else if (condition[i] == ')')
                {
                    brackCount -= 1;
                }

                // The last character always closes the final part, so text without a top-level
                // comma yields one item.
                if (i == condition.Length - 1)
                {
                    result.Add(condition.Substring(start, i - start + 1).Trim());
                }
            }

            return result;
        }

        //|(x=a,y=b)  任一条件成立时为真
        private static void OrCalc(Stack<object> resultStack, string rpnStr, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            if (resultStack.Count > 0)
            {
                var condition = resultStack.Pop().ToString()!;
                var expressions = ParseLogicExpression(condition);
                if (expressions.Count < 2)
                {
                    throw new GalroLioException($"OR表达式需要至少两个输入，当前表达式{condition}只要{expressions.Count}个输入！");
                }

                // Mirrors AndCalc: it stops at the first true without evaluating the rest, and
                // pushes false only when every argument is false.
                foreach (var expression in expressions)
                {
                    var subResult = GetResult(expression, variables, tableFile);
                    bool bValue;
                    if (subResult is bool boolResult)
                    {
                        bValue = boolResult;
                    }
                    else
                    {
                        throw new GalroLioException($@"表达式{condition}中{expression}计算的类型不是bool值，而是{subResult},无法计算！");
                    }

                    if (bValue)
                    {
                        resultStack.Push(true);
                        return;
                    }
                }

                resultStack.Push(false);
            }
        }

        private static void NotCalc(Stack<object> resultStack, string rpnStr, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            if (resultStack.Count > 0)
            {
                var condition = resultStack.Pop().ToString()!;
                var expressions = ParseLogicExpression(condition);
                // Exactly one argument is accepted, so !(a,b) throws. The loop body runs once and
                // pushes the negated bool.
                if (expressions.Count != 1)
                {
                    throw new GalroLioException($"NOT表达式只能有一个输入，当前表达式{condition}只要{expressions.Count}个输入！");
                }

                foreach (var expression in expressions)
                {
                    var subResult = GetResult(expression, variables, tableFile);
                    bool bValue;
                    if (subResult is bool boolResult)
                    {
                        bValue = boolResult;
                    }
                    else
                    {
                        throw new GalroLioException($@"表达式{condition}中{expression}计算的类型不是bool值，而是{subResult},无法计算！");
                    }

                    resultStack.Push(!bValue);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads one cell from a sheet of tableFile. The popped text gives the sheet name, the
        /// result column and {variable,column} pairs. The first row where each listed column equals
        /// its variable's current value supplies the result cell, which is typed and, if still
        /// text, evaluated.
        /// </summary>
        private static void TableCalc(Stack<object> resultStack, string rpnStr, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            if (string.IsNullOrEmpty(tableFile))
            {
                throw new GalroLioException("数据表表达式需要数据表参数！");
            }

            if (!File.Exists(tableFile))
            {
                throw new GalroLioException("未找到数据表：" + tableFile);
            }

            if (resultStack.Count < 1)
            {
                throw new GalroLioException("数据表表达式不完整:" + rpnStr);
            }

            var dicRPN = ConvertToOpStack(resultStack.Pop().ToString()!);
            // Enumerating a stack yields top first, so this copy reverses it. The {…} groups come
            // off in written order, then the second text segment (the result column), then the
            // first (the sheet name).
            dicRPN = new Stack<string>(dicRPN);
            List<string> inputs = [];
            while (dicRPN.Count != 2)
            {
                inputs.Add(dicRPN.Pop());
            }

            var columnName = dicRPN.Pop();
            var tableName = dicRPN.Pop();
            // Sheet names are compared after trimming both sides; without a match the name is used
            // as written.
            var trueTableName = MiniExcel.GetSheetNames(tableFile).FirstOrDefault(p => p.Trim() == tableName.Trim()) ?? tableName;

            // Parses Sheet1,Price,{k1,c1},{k2,c2} as follows. The first comma ends columnName
            // (Sheet1) and the second ends sheetName (Price). Each group from '{' through '}' is
            // pushed whole: {k1,c1}, then {k2,c2}. The two names are pushed last, with the first
            // segment on top. Commas inside braces don't split because configLeftBrace is set.
            static Stack<string> ConvertToOpStack(string dictionary)
            {
                Stack<string> result = new Stack<string>();
                int start = 0;
                bool configLeftBrace = false;   //配置隔离符号状态标识
                bool configRightBrace = false;
                string columnName = null!;
                string sheetName = null!;
                for (int i = 0; i < dictionary.Length; i++)
                {
                    if (dictionary[i] == ',')
                    {
                        if (start == 0)
                        {
                            columnName = dictionary.Substring(start, i - start);
                            start = i + 1;
                        }
                        else if (sheetName == null)
                        {
                            sheetName = dictionary.Substring(start, i - start);
                            start = i + 1;
                        }
                        else if (!configLeftBrace)
                        {
                            // Outside braces a later comma only moves start. The next '{' resets
                            // start, so separators between groups are never captured.
                            start++;
                        }
                    }

                    if (dictionary[i] == '{')
                    {
                        configLeftBrace = true;
                        start = i;
                    }

                    if (dictionary[i] == '}')
                    {
                        configRightBrace = !configRightBrace;
                        configLeftBrace = false;
                    }

                    if (start > 0 && configRightBrace)
                    {
                        result.Push(dictionary.Substring(start, i - start + 1).Trim());
                        start = i;
                        configRightBrace = false;
                    }
                }
                // Text with fewer than two commas leaves a name null, and a blank or missing name
                // throws.
                if(string.IsNullOrEmpty(columnName?.Trim()))
                {
                    throw new GalroLioException("数据表查询表达式，表名不能为null");
                }

                if (string.IsNullOrEmpty(sheetName?.Trim()))
                {
                    throw new GalroLioException("数据表查询表达式，内部名不能为null");
                }

                result.Push(sheetName.Trim());
                result.Push(columnName.Trim());
                return result;
            }

            // Query treats the first row it reads as headers, so starting at A2 makes row 2 the
            // header row and skips row 1. Each row is read as a dictionary keyed by header text.
            var sheets = MiniExcel.Query(tableFile, true, sheetName: trueTableName, excelType: ExcelType.UNKNOWN, startCell: "A2").Cast<IDictionary<string, object>>();

            HashSet<string> inputSet = [];
            List<(string queryName, string value)> keyValues = [];
            foreach (var input in inputs)
            {
                // The braces are removed and the text is split on commas; a pair must contain
                // exactly one comma. The key names a variable and the value names the sheet column
                // to compare.
                var keyValue = input.Substring(1, input.Length - 2)
                    .Split(',');
                if (keyValue.Length != 2)
                {
                    throw new GalroLioException("字典配置错误：" + rpnStr);
                }

                var key = keyValue[0]
                    .Trim();
                // A variable may appear in only one pair, even with a different column.
                if (inputSet.Contains(key))
                {
                    throw new GalroLioException("数据表表达式中字典对key重复：" + key);
                }

                inputSet.Add(key);
                // Both sides are trimmed text, so the match is a plain string compare: a variable
                // holding 5 matches cell text 5 but not 5.0.
                if (variables.TryGetValue(key, out var variable))
                {
                    string tableValue = keyValue[1].Trim();
                    string thisVariable = variable.ToString()!.Trim();
                    keyValues.Add((tableValue, thisVariable));
                }
                else
                {
                    throw new GalroLioException("数据表中key:" + keyValue[0] + "未找到合适的值！");
                }
            }

            object? result = null;
            bool queryAny = false;
            // Rows are scanned in order and the first row matching every pair wins. A pair's
            // column missing from a row throws at once. With no pairs allMatch stays false, so no
            // row can match and the lookup throws below.
            foreach (var kv in sheets)
            {
                bool allMatch = false;
                foreach (var (queryName, value) in keyValues)
                {
                    if (kv.TryGetValue(queryName, out var v))
                    {
                        if (v?.ToString()?.Trim() == value)
                        {
                            allMatch = true;
                            continue;
                        }

                        allMatch = false;
                        break;
                    }
                    else
                    {
                        throw new GalroLioException("数据表中没找到需要的列：" + queryName);
                    }
                }

                if (allMatch)
                {
                    queryAny = true;
                    if (kv.TryGetValue(columnName, out var value))
                    {
                        result = value;
                        break;
                    }

                    throw new GalroLioException("数据表中无法找到列：" + columnName);
                }
            }

            if (!queryAny)
            {
                throw new GalroLioException("数据表表达式没查询到需要的值！");
            }

            // Cell text that parses as a number or bool becomes a double or bool. Remaining text
            // goes to SubExpression, so a quoted cell yields its inner text and a cell such as
            // width*2 is evaluated with the same variables.
            var newValue = SubExpression(ConvertToSpecType(result!), variables, tableFile);
            resultStack.Push(newValue);
        }

        /// <summary>
        /// True for text of at least three characters that starts and ends with a double quote.
        /// </summary>
        private static bool IsStringValue(string rpnStr)
        {
            return rpnStr.Length > 2 && rpnStr[0] == '"' && rpnStr[rpnStr.Length - 1] == '"';
        }

        /// <summary>
        /// The stack holds condition, then-value, else-value, with the else-value on top, hence the
        /// pop order. The condition may be a bool or text that GetResult must turn into a bool;
        /// anything else throws NotSupportedException. With fewer than three items nothing changes.
        /// </summary>
        private static void IfCalc(Stack<object> resultStack, string rpnStr, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            if (resultStack.Count >= 3)
            {
                var value1 = resultStack.Pop();
                var value2 = resultStack.Pop();
                var condition = resultStack.Pop(); //条件可以是bool 可以是表达式
                var btrueCondition = condition switch
                {
                    bool con => con,
                    string conExpression => GetResult(conExpression, variables, tableFile) is bool value
                        ? value
                        : throw new NotSupportedException($"从 {conExpression} 中无法计算出bool值！"),
                    _ => throw new NotSupportedException($"条件表达式类型错误：{condition}")
                };
                // Only the chosen branch is evaluated, so errors in the other branch never
                // surface. For example, a false condition with the quoted else-value "none" yields
                // none without quotes.
                var newValue = btrueCondition
                    ? SubExpression(value2, variables, tableFile)
                    : SubExpression(value1, variables, tableFile);
                resultStack.Push(newValue);
            }
        }

        /// <summary>
        /// Quoted text loses its quotes, other text is evaluated recursively with GetResult, and
        /// non-string values such as doubles and bools are returned as they are.
        /// </summary>
        private static object SubExpression(object expressionItem, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            if (expressionItem is string expression)
            {
                return IsStringValue(expression) ? expression.Substring(1, expression.Length - 2) : GetResult(expression, variables, tableFile);
            }

            return expressionItem;
        }

        /// <summary>
        /// 字典计算表达式，第一个输入的结果匹配ExcelDictionary，然后返回字典中结果值
        /// </summary>
        /// <exception cref="GalroLioException"></exception>
        private static void DicCalc(Stack<object> resultStack, string rpnStr, IReadOnlyDictionary<string, object> variables, string? tableFile)
        {
            // Parses x,{1,a},{2,b}: the part before the first comma is the variable name, and each
            // {…} group is pushed whole. The name is pushed last, on top. Text without a comma
            // leaves the name empty.
            Stack<string> ConvertToOpStack(string dictionary)
            {
                int start = 0;
                bool configLeftBrace = false; //字典配置开始
                bool configRightBrace = false;
                Stack<string> result = new Stack<string>();
                string input = string.Empty;
                for (int i = 0; i < dictionary.Length; i++)
                {
                    if (dictionary[i] == ',')
                    {
                        if (start == 0)
                        {
                            input = dictionary.Substring(start, i - start);
                            start = i + 1;
                        }
                        else if (!configLeftBrace)
                        {
                            start++;
                        }
                    }

                    if (dictionary[i] == '{')
                    {
                        configLeftBrace = true;
                        start = i;
                    }

                    if (dictionary[i] == '}')
                    {
                        configRightBrace = !configRightBrace;
                        configLeftBrace = false;
                    }

                    if (start > 0 && configRightBrace)
                    {
                        result.Push(dictionary.Substring(start, i - start + 1).Trim());
                        start = i;
                        configRightBrace = false;
                    }
                }

                result.Push(input.Trim());
                return result;
            }

            if (resultStack.Count < 1)
            {
                throw new GalroLioException("字典表达式不完整:" + rpnStr);
            }

            var dicRPN = ConvertToOpStack(resultStack.Pop().ToString()!);
            // Reversing brings {1,a} then {2,b} off first, so the loop collects the groups and
            // stops with the name as the last entry.
            dicRPN = new Stack<string>(dicRPN);
            List<string> dic = [];
            while (dicRPN.Count != 1)
            {
                dic.Add(dicRPN.Pop());
            }

            string variableKey = dicRPN.Pop().Trim();
            object? variableValue = null;
            if (variables.TryGetValue(variableKey, out var variable))
            {
                variableValue = variable;
            }
            else
            {
                throw new GalroLioException($"字典表达式中的输入参数{variableKey}未找到值！");
            }

            object? matchValue = null;
            bool match = false;
            foreach (var kv in dic)
            {
                var keyValue = kv.Substring(1, kv.Length - 2)
                    .Split(',');
                if (keyValue.Length != 2)
                {
                    throw new GalroLioException("字典配置错误：" + rpnStr);
                }

                // A key matches when the trimmed texts are equal or both parse as doubles within
                // 1e-7, so the value 123 matches the key 123.00. Every group is checked, and a
                // second match throws even if it gives the same value.
                if (variableValue.ToString()!.Trim() == keyValue[0].Trim() ||
                    (double.TryParse(variableValue.ToString(), out var m) && double.TryParse(keyValue[0], out var n) && Math.Abs(n - m) < 0.0000001)) //处理比较数值和字符串的情况 123==123.00会匹配上
                {
                    if (match)
                    {
                        throw new GalroLioException("表达式中字典key重复！");
                    }

                    matchValue = keyValue[1].Trim();
                    match = true;
                }
            }

            // Null here means no key matched; a matched empty value is an empty string.
            if (matchValue == null)
            {
                throw new GalroLioException($@"未匹配到值：{variableValue}");
            }

            // The matched text is typed like a table cell. Numeric or bool text becomes double or
            // bool; other text is unquoted or evaluated, so with the variable equal to 1,
            // {1,price*2} pushes price*2 evaluated.
            matchValue = ConvertToSpecType(matchValue);
            var newValue = SubExpression(matchValue, variables, tableFile);
            resultStack.Push(newValue);
        }

        /// <summary>
        /// Only strings change, and double parsing is tried before bool: "2.50" becomes 2.5 and
        /// "True" becomes true. Text that parses as neither is returned unchanged. double.TryParse
        /// follows the current culture.
        /// </summary>
        private static object ConvertToSpecType(object value)
        {
            if (value is string stringValue)
            {
                if (double.TryParse(stringValue, out var dValue))
                {
                    value = dValue;
                }
                else if (bool.TryParse(stringValue, out var bValue))
                {
                    value = bValue;
                }
            }

            return value;
        }

        /// <summary>
        /// 从栈中取出2个数字进行运算，再将结果压栈
        /// </summary>
        private static void CalcResult(Stack<object> resultStack, string operatorStr)
        {
            // With fewer than two operands nothing is popped or pushed. value2 is popped first and
            // is the right operand.
            if (resultStack.Count >= 2)
            {
                //后弹出的在左边 展开式为 value1 operatorStr value2
                var value2 = resultStack.Pop();
                var value1 = resultStack.Pop();
                // When neither side is a double, = and != compare ToString texts ignoring case. So
                // bool true equals the quoted "true", while an int 3 against the token 3.0
                // compares "3" with "3.0" and is unequal.
                if (operatorStr == "!=" && value1 is not double && value2 is not double)
                {
                    resultStack.Push(!string.Equals(value1.ToString(), value2.ToString(), StringComparison.OrdinalIgnoreCase));
                    return;
                }

                if (operatorStr == "=" && value1 is not double && value2 is not double)
                {
                    resultStack.Push(string.Equals(value1.ToString(), value2.ToString(), StringComparison.OrdinalIgnoreCase));
                    return;
                }

                // All other operators need both operands to parse as doubles, so a bool operand
                // throws NotSupportedException.
                if (!double.TryParse(value1.ToString(), out var op1) || !double.TryParse(value2.ToString(), out var op2))
                {
                    throw new NotSupportedException($"$无法计算：{value1} {operatorStr} {value2}");
                }

                // Arithmetic pushes doubles and comparisons push bools. Division by zero gives
                // infinity or NaN rather than throwing.
                if (operatorStr == "+")
                {
                    resultStack.Push(op1 + op2);
                }
                else if (operatorStr == "-")
                {
                    resultStack.Push(op1 - op2);
                }
                else if (operatorStr == "*")
                {
                    resultStack.Push(op1 * op2);
                }
                else if (operatorStr == "/")
                {
                    resultStack.Push(op1 / op2);
                }
                else if (operatorStr == "^")
                {
                    //求幂
                    resultStack.Push(Math.Pow(op1, op2));
                }
                else if (operatorStr == "=")
                {
                    resultStack.Push(op1 == op2);
                }
                else if (operatorStr == "!=")
                {
                    resultStack.Push(op1 != op2);
                }
                else if (operatorStr == ">")
                {
                    resultStack.Push(op1 > op2);
                }
                else if (operatorStr == "<")
                {
                    resultStack.Push(op1 < op2);
                }
                else if (operatorStr == ">=")
                {
                    resultStack.Push(op1 >= op2);
                }
                else if (operatorStr == "<=")
                {
                    resultStack.Push(op1 <= op2);
                }
            }
        }

        /// <summary>
        /// Names of the one-argument functions SpecialCalc evaluates.
        /// </summary>
        private static readonly HashSet<string> _specialOp = ["arctan", "sqrt", "sin", "cos", "tan", "arcsin", "arccos"];

        private static void SpecialCalc(Stack<object> resultStack, string operatorStr, object calcValue)
        {
            //sqrt(bank1_matrix_3-2*bank2_matrix_2_clamps_count)
            if (_specialOp.Contains(operatorStr))
            {
                double op2 = Convert.ToDouble(calcValue);
                if (operatorStr == "sqrt")
                {
                    resultStack.Push(Math.Sqrt(op2)
                        .ToString("#0.000"));
                }
                else if (operatorStr == "sin")
                {
                    resultStack.Push(Math.Sin(op2)
                        .ToString("#0.000"));
                }
                else if (operatorStr == "cos")
                {
                    resultStack.Push(Math.Cos(op2)
                        .ToString("#0.000"));
                }
                else if (operatorStr == "tan")
                {
                    resultStack.Push(Math.Tan(op2)
                        .ToString("#0.000"));
                }
                else if (operatorStr == "arcsin")
                {
                    resultStack.Push(Math.Asin(op2)
                        .ToString("#0.000"));
                }
                else if (operatorStr == "arccos")
                {
                    resultStack.Push(Math.Acos(op2)
                        .ToString("#0.000"));
                }
                else if (operatorStr == "arctan")
                {
                    resultStack.Push(Math.Atan(op2)
                        .ToString("#0.000"));
                }
            }
        }
    }
}
